// Part of the stand-in for the game (see Game.cs): the game's half of the key exchange. ECDH on
// the curve that the app's key names, SHA-256 of the salt and the shared secret, and AES-256-CFB8
// whose IV for each message is the last block of the previous one's ciphertext.
using System;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace GameServer
{
    public class GameCrypto
    {
        private Aes mAes;
        private byte[] mEncryptIV = new byte[16];
        private byte[] mDecryptIV = new byte[16];

        /// <summary>Takes the app's public key and salt; gives this side's public key.</summary>
        public string Complete(string appPublicKey, string salt)
        {
            var appKey = (ECPublicKeyParameters)PublicKeyFactory.CreateKey(Convert.FromBase64String(appPublicKey));
            var generator = new ECKeyPairGenerator("ECDH");
            generator.Init(new ECKeyGenerationParameters(appKey.PublicKeyParamSet, new SecureRandom()));
            var pair = generator.GenerateKeyPair();

            var agreement = new ECDHBasicAgreement();
            agreement.Init(pair.Private);
            byte[] secret = agreement.CalculateAgreement(appKey).ToByteArrayUnsigned();
            byte[] nonce = Convert.FromBase64String(salt);
            var data = new byte[nonce.Length + secret.Length];
            nonce.CopyTo(data, 0);
            secret.CopyTo(data, nonce.Length);
            byte[] hash;
            using (var sha = SHA256.Create())
                hash = sha.ComputeHash(data);

            mAes = Aes.Create();
            mAes.Key = hash;
            Array.Copy(hash, mEncryptIV, 16);
            Array.Copy(hash, mDecryptIV, 16);

            return Convert.ToBase64String(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(pair.Public).GetDerEncoded());
        }

        public byte[] Encrypt(string text)
        {
            byte[] cipher = mAes.EncryptCfb(Encoding.UTF8.GetBytes(text), mEncryptIV, PaddingMode.None, 8);
            Array.Copy(cipher, cipher.Length - 16, mEncryptIV, 0, 16);
            return cipher;
        }

        public string Decrypt(byte[] cipher)
        {
            byte[] plain = mAes.DecryptCfb(cipher, mDecryptIV, PaddingMode.None, 8);
            Array.Copy(cipher, cipher.Length - 16, mDecryptIV, 0, 16);
            return Encoding.UTF8.GetString(plain);
        }
    }
}
