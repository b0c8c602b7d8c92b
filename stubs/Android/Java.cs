// Stand-in for the Java/Javax security and util classes (and Android.Security) that the app calls:
// an "AndroidKeyStore" keeping real RSA-2048 key pairs by alias (one PKCS#8 file each under
// <DataDir>/keystore), the RSA/ECB/PKCS1Padding cipher that wraps secret keys, Calendar, Date,
// BigInteger, X500Principal, and a Locale backed by CultureInfo.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Java.Math
{
    /// <summary>
    /// GenerateKeyPair needs Initialize first, because the alias comes from the spec; it writes the
    /// private key and returns both halves, and KeyStore.GetEntry later rebuilds the same pair from
    /// that file. Cipher.Wrap reads the public key's DER and encrypts another key's encoded bytes;
    /// Unwrap needs the private key's DER, which RsaKey keeps even though GetEncoded hides it.
    /// </summary>
    public class BigInteger : Java.Lang.Object
    {
        public static readonly BigInteger One = new BigInteger();
    }
}

namespace Java.Util
{
    public class Date : Java.Lang.Object { }

    public enum CalendarField { Year }

    public class Calendar : Java.Lang.Object
    {
        public static Calendar Instance => new Calendar();
        public Date Time => new Date();
        /// <summary>
        /// Add does nothing and Date holds no time here, unlike Java, where Calendar.add moves the
        /// date.
        /// </summary>
        public void Add(CalendarField field, int amount) { }
    }

    public class Locale : Java.Lang.Object
    {
        public Locale(string language, string country) { Language = language.ToLowerInvariant(); }

        public string Language { get; }
        public string ISO3Language => CultureInfo.GetCultureInfo(Language).ThreeLetterISOLanguageName;

        // The invariant culture (LANG=C) names no language, and Java then falls back to English.
        public static Locale Default => new Locale(CultureInfo.CurrentCulture.TwoLetterISOLanguageName is var l && l != "iv" ? l : "en", "");

        public static string[] GetISOLanguages() => CultureInfo.GetCultures(CultureTypes.NeutralCultures)
            .Select(c => c.TwoLetterISOLanguageName).Where(n => n.Length == 2 && n != "iv").Distinct().ToArray();
    }
}

namespace Javax.Security.Auth.X500
{
    public class X500Principal : Java.Lang.Object
    {
        public X500Principal(string name) { }
    }
}

namespace Java.Security.Spec
{
    public interface IAlgorithmParameterSpec { }
}

namespace Java.Security.Cert
{
    public class Certificate : Java.Lang.Object
    {
        internal Certificate(IPublicKey publicKey) { PublicKey = publicKey; }
        public IPublicKey PublicKey { get; }
    }
}

namespace Java.Security
{
    public interface IKey
    {
        byte[] GetEncoded();
    }

    public interface IPublicKey : IKey { }
    public interface IPrivateKey : IKey { }

    // The public key encodes as SubjectPublicKeyInfo; the private key, as in a device's keystore, not at all.
    class RsaKey : Java.Lang.Object, IPublicKey, IPrivateKey
    {
        internal RsaKey(byte[] der, bool isPrivate) { Der = der; IsPrivate = isPrivate; }
        internal byte[] Der { get; }
        internal bool IsPrivate { get; }
        public byte[] GetEncoded() => IsPrivate ? null : Der;
    }

    public class KeyPair : Java.Lang.Object
    {
        public KeyPair(IPublicKey publicKey, IPrivateKey privateKey) { Public = publicKey; Private = privateKey; }
        public IPublicKey Public { get; }
        public IPrivateKey Private { get; }
    }

    public class KeyStore : Java.Lang.Object
    {
        public interface ILoadStoreParameter { }
        public interface IProtectionParameter { }
        public interface IEntry { }

        public class PrivateKeyEntry : Java.Lang.Object, IEntry
        {
            internal PrivateKeyEntry(IPrivateKey privateKey, Cert.Certificate certificate) { PrivateKey = privateKey; Certificate = certificate; }
            public IPrivateKey PrivateKey { get; }
            public Cert.Certificate Certificate { get; }
        }

        public static KeyStore GetInstance(string type) => new KeyStore();

        public void Load(ILoadStoreParameter param) { }

        /// <summary>The key pair kept under that alias, null when there is none.</summary>
        public IEntry GetEntry(string alias, IProtectionParameter protParam)
        {
            if (!File.Exists(PathOf(alias))) return null;
            using var rsa = RSA.Create();
            rsa.ImportPkcs8PrivateKey(File.ReadAllBytes(PathOf(alias)), out _);
            var pair = KeyPairGenerator.Pair(rsa);
            return new PrivateKeyEntry(pair.Private, new Cert.Certificate(pair.Public));
        }

        internal static string PathOf(string alias) => Path.Combine(StandIn.Host.DataDir, "keystore", alias);
    }

    public class KeyPairGenerator : Java.Lang.Object
    {
        Android.Security.KeyPairGeneratorSpec spec;

        public static KeyPairGenerator GetInstance(string algorithm, string provider) => new KeyPairGenerator();

        public void Initialize(Spec.IAlgorithmParameterSpec @params) => spec = (Android.Security.KeyPairGeneratorSpec)@params;

        /// <summary>Makes an RSA-2048 key pair and keeps it under the spec's alias.</summary>
        public KeyPair GenerateKeyPair()
        {
            using var rsa = RSA.Create(2048);
            Directory.CreateDirectory(Path.GetDirectoryName(KeyStore.PathOf(spec.Alias)));
            File.WriteAllBytes(KeyStore.PathOf(spec.Alias), rsa.ExportPkcs8PrivateKey());
            return Pair(rsa);
        }

        internal static KeyPair Pair(RSA rsa) =>
            new KeyPair(new RsaKey(rsa.ExportSubjectPublicKeyInfo(), false), new RsaKey(rsa.ExportPkcs8PrivateKey(), true));
    }
}

namespace Javax.Crypto
{
    using Java.Security;

    public enum CipherMode { WrapMode, UnwrapMode }
    public enum KeyType { SecretKey }

    public interface ISecretKey : IKey { }

    /// <summary>RSA/ECB/PKCS1Padding: wraps a key's bytes with the public key, unwraps with the private one.</summary>
    public class Cipher : Java.Lang.Object
    {
        RsaKey key;

        public static Cipher GetInstance(string transformation) => new Cipher();

        public void Init(CipherMode opmode, IKey key) => this.key = (RsaKey)key;

        public byte[] Wrap(IKey key)
        {
            using var rsa = RSA.Create();
            rsa.ImportSubjectPublicKeyInfo(this.key.Der, out _);
            return rsa.Encrypt(key.GetEncoded(), RSAEncryptionPadding.Pkcs1);
        }

        public IKey Unwrap(byte[] wrappedKey, string wrappedKeyAlgorithm, KeyType wrappedKeyType)
        {
            using var rsa = RSA.Create();
            rsa.ImportPkcs8PrivateKey(key.Der, out _);
            return new Spec.SecretKeySpec(rsa.Decrypt(wrappedKey, RSAEncryptionPadding.Pkcs1), wrappedKeyAlgorithm);
        }
    }
}

namespace Javax.Crypto.Spec
{
    public class SecretKeySpec : Java.Lang.Object, ISecretKey
    {
        readonly byte[] key;

        public SecretKeySpec(byte[] key, string algorithm) { this.key = key; }

        public byte[] GetEncoded() => key;
    }
}

namespace Android.Security
{
    public class KeyPairGeneratorSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
    {
        internal string Alias;

        public class Builder : Java.Lang.Object
        {
            readonly KeyPairGeneratorSpec spec = new KeyPairGeneratorSpec();

            public Builder(Android.Content.Context context) { }

            public Builder SetAlias(string alias) { spec.Alias = alias; return this; }
            /// <summary>
            /// The start and end dates, serial number and subject are dropped here, while Android
            /// puts them into the key's certificate.
            /// </summary>
            public Builder SetStartDate(Java.Util.Date startDate) => this;
            public Builder SetEndDate(Java.Util.Date endDate) => this;
            public Builder SetSerialNumber(Java.Math.BigInteger serialNumber) => this;
            public Builder SetSubject(Javax.Security.Auth.X500.X500Principal subject) => this;
            public KeyPairGeneratorSpec Build() => spec;
        }
    }
}
