// Stand-in for the Java/Javax security and util classes (and Android.Security) that the app calls: an "AndroidKeyStore" keeping
// real RSA-2048 key pairs (self-signed certificate + PKCS#8 key, one PEM file per alias under <DataDir>/keystore), the
// RSA/ECB/PKCS1Padding Cipher that wraps secret keys, Calendar/Date, BigInteger, X500Principal, and CultureInfo-backed Locale.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Java.Math
{
    public class BigInteger : Java.Lang.Object
    {
        internal readonly System.Numerics.BigInteger Value;
        BigInteger(System.Numerics.BigInteger value) { Value = value; }
        public static readonly BigInteger One = new BigInteger(System.Numerics.BigInteger.One);
    }
}

namespace Java.Util
{
    public class Date : Java.Lang.Object
    {
        internal readonly DateTimeOffset Value;
        internal Date(DateTimeOffset value) { Value = value; }
    }
    public enum CalendarField { Year = 1 }
    public class Calendar : Java.Lang.Object
    {
        DateTimeOffset moment = DateTimeOffset.Now;
        Calendar() { }
        public static Calendar Instance => new Calendar();
        public Date Time => new Date(moment);
        public void Add(CalendarField field, int amount) =>
            moment = field == CalendarField.Year ? moment.AddYears(amount) : throw new ArgumentException("Unsupported calendar field: " + field);
    }
    public class Locale : Java.Lang.Object
    {
        public Locale(string language, string country)
        {
            Language = (language ?? throw new ArgumentNullException(nameof(language))).ToLowerInvariant();
            Country = (country ?? throw new ArgumentNullException(nameof(country))).ToUpperInvariant();
        }
        public string Language { get; }
        public string Country { get; }
        public string ISO3Language => Language.Length == 0 ? "" : CultureInfo.GetCultureInfo(Language).ThreeLetterISOLanguageName;
        // From the culture name ("en-US", "zh-Hans-CN"); the invariant culture (LANG=C) names none, and Java falls back to English.
        public static Locale Default => CultureInfo.CurrentCulture.Name.Split('-') is var parts && parts[0].Length > 0
            ? new Locale(parts[0], parts.Length > 1 && parts[^1].Length == 2 ? parts[^1] : "") : new Locale("en", "");
        public static string[] GetISOLanguages() => CultureInfo.GetCultures(CultureTypes.NeutralCultures)
            .Where(c => c.Name.Length > 0).Select(c => c.TwoLetterISOLanguageName).Where(n => n.Length == 2)
            .Distinct().OrderBy(n => n, StringComparer.Ordinal).ToArray();
    }
}

namespace Javax.Security.Auth.X500
{
    public sealed class X500Principal : Java.Lang.Object
    {
        internal readonly X500DistinguishedName DistinguishedName;
        public X500Principal(string name)
        {
            try { DistinguishedName = new X500DistinguishedName(name ?? throw new ArgumentNullException(nameof(name))); }
            catch (CryptographicException e) { throw new ArgumentException("Improperly specified input name: " + name, e); }
        }
    }
}

namespace Java.Security.Spec { public interface IAlgorithmParameterSpec { } }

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
    public interface IKey { string Algorithm { get; } byte[] GetEncoded(); }
    public interface IPublicKey : IKey { }
    public interface IPrivateKey : IKey { }
    // AndroidKeyStore RSA keys: the public key encodes as X.509 SubjectPublicKeyInfo; the private key, as on a device, not at all.
    sealed class AndroidKeyStoreRsaPublicKey(byte[] spki) : Java.Lang.Object, IPublicKey
    {
        internal readonly byte[] Spki = spki;
        public string Algorithm => "RSA";
        public byte[] GetEncoded() => (byte[])Spki.Clone();
    }
    sealed class AndroidKeyStoreRsaPrivateKey(byte[] pkcs8) : Java.Lang.Object, IPrivateKey
    {
        internal readonly byte[] Pkcs8 = pkcs8;
        public string Algorithm => "RSA";
        public byte[] GetEncoded() => null;
    }
    public sealed class KeyPair(IPublicKey publicKey, IPrivateKey privateKey) : Java.Lang.Object
    {
        public IPublicKey Public { get; } = publicKey;
        public IPrivateKey Private { get; } = privateKey;
    }
    public class KeyStore : Java.Lang.Object
    {
        public interface ILoadStoreParameter { }
        public interface IProtectionParameter { }
        public interface IEntry { }
        public sealed class PrivateKeyEntry : Java.Lang.Object, IEntry
        {
            internal PrivateKeyEntry(IPrivateKey privateKey, Cert.Certificate certificate) { PrivateKey = privateKey; Certificate = certificate; }
            public IPrivateKey PrivateKey { get; }
            public Cert.Certificate Certificate { get; }
        }
        bool loaded;   // set by Load; the keys themselves live on disk, so every instance sees the same store
        KeyStore() { }
        public static KeyStore GetInstance(string type) =>
            type == "AndroidKeyStore" ? new KeyStore() : throw new NotSupportedException("KeyStore " + type + " not found");
        public void Load(ILoadStoreParameter param) { loaded = true; }
        public IEntry GetEntry(string alias, IProtectionParameter protParam)
        {
            if (!loaded) throw new InvalidOperationException("Uninitialized keystore");
            var path = PathOf(alias ?? throw new ArgumentNullException(nameof(alias)));
            if (!File.Exists(path)) return null;
            var pem = File.ReadAllText(path);
            using var rsa = RSA.Create();
            rsa.ImportFromPem(pem);   // takes the PRIVATE KEY block, skips the CERTIFICATE one
            using var cert = X509Certificate2.CreateFromPem(pem);
            var publicKey = new AndroidKeyStoreRsaPublicKey(cert.PublicKey.ExportSubjectPublicKeyInfo());
            return new PrivateKeyEntry(new AndroidKeyStoreRsaPrivateKey(rsa.ExportPkcs8PrivateKey()), new Cert.Certificate(publicKey));
        }
        internal static string PathOf(string alias) => Path.Combine(StandIn.Host.DataDir, "keystore",
            string.Concat(alias.Select(c => char.IsLetterOrDigit(c) || c == '.' || c == '-' ? c : '_')) + ".pem");
    }
    public class KeyPairGenerator : Java.Lang.Object
    {
        Android.Security.KeyPairGeneratorSpec spec;
        KeyPairGenerator() { }
        public static KeyPairGenerator GetInstance(string algorithm, string provider)
        {
            if (provider != "AndroidKeyStore") throw new NotSupportedException("Provider " + provider + " not found");
            if (!string.Equals(algorithm, "RSA", StringComparison.OrdinalIgnoreCase)) throw new NotSupportedException(algorithm + " KeyPairGenerator not available");
            return new KeyPairGenerator();
        }
        public void Initialize(Spec.IAlgorithmParameterSpec @params) =>
            spec = @params as Android.Security.KeyPairGeneratorSpec ?? throw new ArgumentException("Only KeyPairGeneratorSpec is supported");
        // Makes an RSA-2048 key with a self-signed certificate as the spec describes, and stores both under the spec's alias.
        public KeyPair GenerateKeyPair()
        {
            if (spec == null) throw new InvalidOperationException("KeyPairGenerator not initialized");
            using var rsa = RSA.Create(2048);
            var subject = spec.Subject.DistinguishedName;
            var request = new CertificateRequest(subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var cert = request.Create(subject, X509SignatureGenerator.CreateForRSA(rsa, RSASignaturePadding.Pkcs1),
                spec.Start.Value, spec.End.Value, spec.Serial.Value.ToByteArray(isUnsigned: false, isBigEndian: true));
            var path = KeyStore.PathOf(spec.Alias);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, cert.ExportCertificatePem() + "\n" + rsa.ExportPkcs8PrivateKeyPem() + "\n");
            return new KeyPair(new AndroidKeyStoreRsaPublicKey(rsa.ExportSubjectPublicKeyInfo()), new AndroidKeyStoreRsaPrivateKey(rsa.ExportPkcs8PrivateKey()));
        }
    }
}

namespace Javax.Crypto
{
    using Java.Security;
    public enum CipherMode { EncryptMode = 1, DecryptMode = 2, WrapMode = 3, UnwrapMode = 4 }
    public enum KeyType { PublicKey = 1, PrivateKey = 2, SecretKey = 3 }
    public interface ISecretKey : IKey { }
    public class Cipher : Java.Lang.Object
    {
        CipherMode mode;
        IKey key;
        Cipher() { }
        public static Cipher GetInstance(string transformation) =>
            string.Equals(transformation, "RSA/ECB/PKCS1Padding", StringComparison.OrdinalIgnoreCase)
                ? new Cipher() : throw new NotSupportedException("Cannot find any provider supporting " + transformation);
        public void Init(CipherMode opmode, IKey key)
        {
            mode = Enum.IsDefined(opmode) ? opmode : throw new ArgumentException("Invalid operation mode: " + opmode);
            this.key = key ?? throw new ArgumentNullException(nameof(key));
        }
        public byte[] Wrap(IKey key)
        {
            if (mode != CipherMode.WrapMode) throw new InvalidOperationException("Cipher not initialized for wrapping keys");
            var encoded = key?.GetEncoded() ?? throw new ArgumentException("Cannot get an encoding of the key to be wrapped");
            var publicKey = this.key as AndroidKeyStoreRsaPublicKey ?? throw new ArgumentException("Wrapping needs an RSA public key");
            using var rsa = RSA.Create();
            rsa.ImportSubjectPublicKeyInfo(publicKey.Spki, out _);
            return rsa.Encrypt(encoded, RSAEncryptionPadding.Pkcs1);
        }
        public IKey Unwrap(byte[] wrappedKey, string wrappedKeyAlgorithm, KeyType wrappedKeyType)
        {
            if (mode != CipherMode.UnwrapMode) throw new InvalidOperationException("Cipher not initialized for unwrapping keys");
            if (wrappedKeyType != KeyType.SecretKey) throw new NotSupportedException("Only secret keys can be unwrapped");
            var privateKey = key as AndroidKeyStoreRsaPrivateKey ?? throw new ArgumentException("Unwrapping needs an RSA private key");
            using var rsa = RSA.Create();
            rsa.ImportPkcs8PrivateKey(privateKey.Pkcs8, out _);
            return new Spec.SecretKeySpec(rsa.Decrypt(wrappedKey, RSAEncryptionPadding.Pkcs1), wrappedKeyAlgorithm);
        }
    }
}

namespace Javax.Crypto.Spec
{
    public class SecretKeySpec : Java.Lang.Object, ISecretKey
    {
        readonly byte[] key;
        public SecretKeySpec(byte[] key, string algorithm)
        {
            if (key == null || key.Length == 0 || string.IsNullOrEmpty(algorithm)) throw new ArgumentException("Missing key data or algorithm");
            this.key = (byte[])key.Clone();
            Algorithm = algorithm;
        }
        public string Algorithm { get; }
        public byte[] GetEncoded() => (byte[])key.Clone();
    }
}

namespace Android.Security
{
    using Java.Math;
    using Java.Util;
    using Javax.Security.Auth.X500;
    public sealed class KeyPairGeneratorSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
    {
        internal string Alias;
        internal Date Start, End;
        internal BigInteger Serial;
        internal X500Principal Subject;
        KeyPairGeneratorSpec() { }
        public sealed class Builder : Java.Lang.Object
        {
            readonly KeyPairGeneratorSpec spec = new KeyPairGeneratorSpec();
            public Builder(Android.Content.Context context) { if (context == null) throw new ArgumentNullException(nameof(context)); }
            public Builder SetAlias(string alias) { spec.Alias = alias ?? throw new ArgumentNullException(nameof(alias)); return this; }
            public Builder SetStartDate(Date startDate) { spec.Start = startDate ?? throw new ArgumentNullException(nameof(startDate)); return this; }
            public Builder SetEndDate(Date endDate) { spec.End = endDate ?? throw new ArgumentNullException(nameof(endDate)); return this; }
            public Builder SetSerialNumber(BigInteger serialNumber) { spec.Serial = serialNumber ?? throw new ArgumentNullException(nameof(serialNumber)); return this; }
            public Builder SetSubject(X500Principal subject) { spec.Subject = subject ?? throw new ArgumentNullException(nameof(subject)); return this; }
            public KeyPairGeneratorSpec Build()
            {
                if (spec.Alias == null || spec.Subject == null || spec.Start == null || spec.End == null || spec.Serial == null)
                    throw new ArgumentException("Alias, subject, start date, end date and serial number are all required");
                if (spec.End.Value < spec.Start.Value) throw new ArgumentException("End date cannot be before start date");
                return spec;
            }
        }
    }
}
