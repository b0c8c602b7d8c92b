/*
 * Stores small secrets in the plain preferences store in wrapped form. The UTF-8 bytes of a value
 * are treated as AES key material and wrapped with an RSA public key kept in the Android Keystore.
 * The wrapped bytes are hex-encoded and saved under "DroidKeyChain_" plus the name. Reading
 * reverses this: decode the hex, unwrap with the private key, and read back the raw bytes. Only
 * the keystore can unwrap, so the stored hex is useless without the device's key pair.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Linq;
using Android.Security;
using Java.Math;
using Java.Security;
using Java.Security.Spec;
using Java.Util;
using Javax.Crypto;
using Javax.Crypto.Spec;
using Javax.Security.Auth.X500;
using Math = System.Math;

namespace com.brilavan.utils
{
    class DroidKeyChainService
    {
        /// <summary>
        /// Each service instance opens the keystore, and generates the key pair if it is absent,
        /// when it is constructed.
        /// </summary>
        SecretKeyWrapper wrapper = new SecretKeyWrapper();

        private string HexEncode(byte[] bytes)
        {
            var hex = new System.Text.StringBuilder(bytes.Length * 2);
            // Each byte becomes two lowercase hex digits, so {0x0A, 0xFF} gives "0aff".
            for (var i = 0; i < bytes.Length; i++) hex.AppendFormat("{0:x2}", bytes[i]);
            return hex.ToString();
        }

        private byte[] HexDecode(string hex)
        {
            // Pairs are read from even offsets, so "0aff" gives {0x0A, 0xFF}. A string of odd
            // length makes Substring throw on the last character.
            return Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
        }

        public byte[] GetBytes(string name)
        {
            var ss = new DroidSettingService();
            var hex = ss.GetSetting<string>("DroidKeyChain_" + name, false);
            // A missing or empty entry means no value, so the method returns null without touching
            // the keystore.
            if (string.IsNullOrEmpty(hex)) return null;
            var bytes = HexDecode(hex);
            var secretKey = wrapper.Unwrap(bytes);
            // The encoded form of the unwrapped key is the original byte array that was stored.
            return secretKey.GetEncoded();
        }

        public void SetBytes(string name, byte[] bytes)
        {
            // The value bytes are wrapped as if they were an AES key; they are not used to encrypt
            // anything.
            var secretKey = new SecretKeySpec(bytes, "AES");
            var alias = wrapper.Wrap(secretKey);
            var ss = new DroidSettingService();
            ss.SetSetting<string>("DroidKeyChain_" + name, HexEncode(alias), false);
        }

        public void RemoveKey(string name)
        {
            var ss = new DroidSettingService();
            ss.RemoveSetting("DroidKeyChain_" + name, false);
        }

        public string GetString(string name)
        {
            var bytes = GetBytes(name);
            // Null passes through, so callers can tell a missing value from a stored one.
            return bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }

        public void SetString(string name, string value)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(value);
            SetBytes(name, bytes);
        }

        class SecretKeyWrapper
        {
            /// <summary>
            /// This fixed alias ties the app to a single key pair in the keystore across runs.
            /// </summary>
            private const string KeyAlias = "DiggersMap.Android.Services.DroidKeyChainService.SecretKeyWrapper";

            private Cipher cipher;
            private KeyPair keyPair;

            public SecretKeyWrapper()
            {
                // PKCS#1 v1.5 padding limits how many bytes one wrap can hold, which is why
                // DroidSettingService splits long values.
                cipher = Cipher.GetInstance("RSA/ECB/PKCS1Padding");

                var keyStore = KeyStore.GetInstance("AndroidKeyStore");
                keyStore.Load(null);

                // An existing entry is reused, so values wrapped in earlier runs stay readable. A
                // key pair is only generated on first use.
                var entry = keyStore.GetEntry(KeyAlias, null) as KeyStore.PrivateKeyEntry;
                if (entry == null)
                {
                    GenerateKeyPair();
                }
                else
                {
                    keyPair = new KeyPair(entry.Certificate.PublicKey, entry.PrivateKey);
                }
            }

            private void GenerateKeyPair()
            {
                var start = Calendar.Instance;
                var startDate = start.Time;

                var end = Calendar.Instance;
                // The self-signed certificate is valid for 100 years from now, so the key does not
                // expire in practice.
                end.Add(CalendarField.Year, 100);
                var endDate = end.Time;

                var generator = KeyPairGenerator.GetInstance("RSA", "AndroidKeyStore");
                var builder = new KeyPairGeneratorSpec.Builder(MyApplication.AppContext);

                // Generating with this alias also stores the pair in the Android Keystore under
                // the alias, so the constructor finds it next time.
                generator.Initialize(builder.SetAlias(KeyAlias)
                    .SetStartDate(startDate)
                    .SetEndDate(endDate)
                    .SetSerialNumber(BigInteger.One)
                    .SetSubject(new X500Principal("CN=" + KeyAlias))
                    .Build());

                keyPair = generator.GenerateKeyPair();
            }

            public byte[] Wrap(ISecretKey key)
            {
                // The shared cipher is re-initialised on every call because wrapping and
                // unwrapping need different modes and keys.
                cipher.Init(CipherMode.WrapMode, keyPair.Public);
                return cipher.Wrap(key);
            }


            public ISecretKey Unwrap(byte[] bytes)
            {
                cipher.Init(CipherMode.UnwrapMode, keyPair.Private);
                return (ISecretKey) cipher.Unwrap(bytes, "AES", KeyType.SecretKey);
            }
        }

    }
}
