using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Math;

namespace CompanionApp
{
  /// <summary>
  /// Encapsulates encryption of a byte[] using 256-bit AES CFB
  /// </summary>
  class Encryption
  {
    /// <summary>
    /// Bit length of the DH prime made in GenerateKeyPair. Certainty 30 lets a composite slip
    /// through with probability at most 2^-30.
    /// </summary>
    private const int DHKeySize = 384;

    /// <summary>
    /// Probability that the parameters are prime
    /// </summary>
    private const int Certainty = 30;

    /// <summary>
    /// Key and IV are both cut from one 32-byte SHA-256 output in CreateProvider.
    /// </summary>
    private const int CipherKeySize    = 32; // 256 bit
    private const int CipherBlockSize  = 16; // 128 bit
    private const CipherMode CipherAESMode = CipherMode.CFB;
    private const PaddingMode CipherPadding = PaddingMode.None; // We pad/clip manually to the block size for cross platform compatibility

    AsymmetricCipherKeyPair mKeyPair;
    AesCryptoServiceProvider mProvider;
    public bool Enabled
    {
      get { return mProvider != null; }
    }

    /// <summary>
    /// Separate chaining state per direction. Each holds the last 16 ciphertext bytes of the
    /// previous message, so both ends must handle messages in the same order.
    /// </summary>
    private byte[] mEncryptIV = new byte[CipherBlockSize];
    private byte[] mDecryptIV = new byte[CipherBlockSize];

    public Encryption()
    {
      mKeyPair = GenerateKeyPair();
    }

    #region Encrypt/decrypt

    /// <summary> Transforms a string of text to AES encrypted data </summary>
    public byte[] Encrypt( string plainText )
    {
      byte[] ret = new byte[0];
      // Requires Enabled, that is, CompleteDHExchange has returned true.
      using ( ICryptoTransform transform = mProvider.CreateEncryptor( mProvider.Key, mEncryptIV ) )
      {
        ret = Transform( this.StrToBytesUTF8(plainText), transform );
        // Like Decrypt, a text shorter than a block leaves the IV as it is.
        if( ret.Length >= CipherBlockSize )
          CopyLastBlock( ret, mEncryptIV ); // needed so that mEncryptIV isn't always the initial value making similiar blocks of text decrypt to the same result
      }
      return ret;
    }

    /// <summary> Transforms encrypted data to plain text </summary>
    public string Decrypt( byte[] encryptedText )
    {
      // It has to be at least a block size because we're not using padding.
      if( encryptedText.Length < CipherBlockSize )
        return "";

      string ret = "";
      using ( ICryptoTransform transform = mProvider.CreateDecryptor( mProvider.Key, mDecryptIV ) )
      {
        byte[] decrypted = Transform( encryptedText, transform );
        // The chain uses ciphertext here, the input, to match Encrypt, which copies its output.
        CopyLastBlock( encryptedText, mDecryptIV );
        ret = BytesToStrUTF8( decrypted );
      }
      return ret;
    }

    #endregion

    #region Base64 <-> Bytes
    private byte[] StrToBytes64( string str )
    {
      return Convert.FromBase64String( str );
    }

    private string BytesToStr64( byte[] bytes )
    {
      return Convert.ToBase64String( bytes );
    }

    private byte[] StrToBytesUTF8( string str )
    {
      return Encoding.UTF8.GetBytes( str );
    }

    private string BytesToStrUTF8( byte[] bytes )
    {
      return Encoding.UTF8.GetString( bytes );
    }
    #endregion

    #region DH Exchange 

    /// <summary>
    /// Initiates the DH Exchange, creating the public/private key
    ///   The private key is stored in the Encryption object, 
    ///   and the public key is returned to send to the server.
    ///   CompleteDHExchange will be called when the server responds
    ///   and will finish the exchange based on the server response.
    /// </summary>
    public void BeginDHExchange(out string publicKey, out string salt)
    {
      // The peer must hash with the same salt that CompleteDHExchange later receives.
      publicKey = this.PublicKeyDER;
      salt = GenerateSalt();
    }

    /// <summary>
    /// Finished a DH Exchange based on the network response from the
    /// initial BeginDHExchange.
    /// </summary>
    public bool CompleteDHExchange(string publicKey, string salt)
    {
      // Any parse or agreement failure is logged and reported as false rather than thrown.
      try
      {
        ECPublicKeyParameters pubKey = this.ReadDERPublicKey(publicKey);
        string sharedSecret = this.ComputeSharedSecret(mKeyPair.Private, pubKey);
        string symmetricKey = this.ComputeSymmetricKey(sharedSecret, salt);
        mProvider = CreateProvider(symmetricKey);

        // We must initialize the IV of the encryptor and the decryptor with the same _initial value_
        // and then separately copy the last block before encrypting a message.
        mProvider.IV.CopyTo( mEncryptIV, 0 );
        mProvider.IV.CopyTo( mDecryptIV, 0 );
      }
      catch (Exception e)
      {
        CompanionApp.Get().Platform.DebugLog( e.Message );
        return false;
      }
      return true;
    }

    /// <summary>
    /// Disables the current encryption
    /// </summary>
    public void Disable()
    {
      // After this, Enabled is false until another CompleteDHExchange succeeds.
      if( mProvider != null )
        mProvider.Dispose();
      mProvider = null;
    }

    /// <summary>
    /// Clipping works because in CFB each output byte depends only on the IV and the input bytes up
    /// to it, so the zero padding never changes the kept bytes.
    /// </summary>
    private byte[] Transform( byte[] rawData, ICryptoTransform transform )
    {
      int rawDataLength = rawData.Length;

      // The AesCryptoServiceProvider is using FIPS stuff to guarantee standardized cross-platform cryptography
      // The Transform method doesn't allow us to specify a padding, and does PKCS padding by default.
      // Instead of doing that, and putting a bunch of garbage at the end of our text, we pad it just enough 
      // to make the AesCryptoServiceProvider happy:
      int blockMod = rawDataLength % CipherBlockSize;
      // Example: 20 bytes gives blockMod 4, padding 12, 32 processed, 20 returned. 32 bytes gives
      // padding 0.
      int paddingNeeded = (CipherBlockSize - blockMod) % CipherBlockSize;  // The second modulo is to avoid padding with an extra block when we don't need padding
      int totalBytesToProcess = rawDataLength + paddingNeeded;

      byte[] padded = new byte[totalBytesToProcess];
      rawData.CopyTo(padded, 0);

      padded = transform.TransformFinalBlock(padded, 0, totalBytesToProcess);

      // Now that we've encrypted (or decrypted) it,
      // we clip the encrypted text back to size so that no garbage is added to the return message:
      byte[] ret = new byte[rawDataLength];
      Buffer.BlockCopy(padded, 0, ret, 0, rawDataLength);
      
      return ret;
    }

    /// <summary>
    /// key is the first 32 bytes and iv the first 16 bytes of the same hash, so iv equals the key's
    /// first half. The decoded value must be at least 32 bytes long.
    /// </summary>
    private AesCryptoServiceProvider CreateProvider( string symmetricKey )
    {
      byte[] sharedSecret = StrToBytes64( symmetricKey );
      byte[] key = new byte[CipherKeySize];
      byte[] iv  = new byte[CipherBlockSize];

      Array.Copy( sharedSecret, 0, key, 0, CipherKeySize );
      Array.Copy( sharedSecret, 0, iv, 0,  CipherBlockSize );

      AesCryptoServiceProvider provider = new AesCryptoServiceProvider();
      provider.BlockSize = BytesToBits( CipherBlockSize );
      provider.KeySize = BytesToBits( CipherKeySize );
      provider.Mode = CipherMode.CFB;
      provider.Padding = PaddingMode.None;
      provider.Key = key;
      provider.IV  = iv;
      return provider;
    }
    
    /// <summary>
    /// src must hold at least 16 bytes; the last 16 are copied.
    /// </summary>
    private void CopyLastBlock( byte[] src, byte[] dst )
    {
      int start = src.Length - CipherBlockSize;
      for( int i = 0; i < CipherBlockSize; ++i )
      {
        dst[i] = src[i+start];
      }
    }

    private int BytesToBits( int byteVal )
    {
      return byteVal*8;
    }

    /// <summary>
    /// The salt bytes come first and the secret follows. The peer must concatenate in the same
    /// order.
    /// </summary>
    private string ComputeSymmetricKey(string sharedSecret, string salt)
    {
      // Concatenate the shared secret with the random number
      // then take a SHA256 hash of the concatenated strings.
      SHA256 hashMachine = SHA256.Create();
      byte[] secret = StrToBytes64(sharedSecret);
      byte[] nonce = StrToBytes64(salt);
      byte[] dataToHash = new byte[secret.Length + nonce.Length];
      nonce.CopyTo(dataToHash, 0);
      secret.CopyTo(dataToHash, nonce.Length);
      return BytesToStr64(hashMachine.ComputeHash(dataToHash));
    }

    #region BouncyCastle

    private string ComputeSharedSecret(AsymmetricKeyParameter privateKey, AsymmetricKeyParameter publicKey)
    {
      IBasicAgreement keyAgreement = AgreementUtilities.GetBasicAgreement("ECDH");
      keyAgreement.Init(privateKey);
      BigInteger sec = keyAgreement.CalculateAgreement(publicKey);
      // ToByteArrayUnsigned drops leading zero bytes, so the secret's length can vary between
      // exchanges.
      return BytesToStr64(sec.ToByteArrayUnsigned());
    }

    private ECPublicKeyParameters ReadDERPublicKey(string key)
    {
      return (PublicKeyFactory.CreateKey(StrToBytes64(key)) as ECPublicKeyParameters);
    }

    /// <summary>
    /// Runs in the constructor, so every new Encryption generates fresh parameters before it
    /// returns.
    /// </summary>
    private AsymmetricCipherKeyPair GenerateKeyPair()
    {
      IAsymmetricCipherKeyPairGenerator keyGen = GeneratorUtilities.GetKeyPairGenerator("ECDH");
      DHParametersGenerator paramGen = new DHParametersGenerator();
      paramGen.Init(DHKeySize, Certainty, new SecureRandom());
      DHParameters p = paramGen.GenerateParameters();
      DHKeyGenerationParameters keyGenParam = new DHKeyGenerationParameters(new SecureRandom(), p);
      keyGen.Init(keyGenParam);
      return keyGen.GenerateKeyPair();
    }
    
    /// <summary>
    /// 16 random bytes, encoded as 24 Base64 characters.
    /// </summary>
    private string GenerateSalt()
    {
      SecureRandom sr = new SecureRandom();
      byte[] salt = new byte[CipherBlockSize];
      sr.NextBytes(salt);
      return BytesToStr64(salt);
    }

    private string PublicKeyDER
    {
      get
      {
        return WriteDERPublicKey(mKeyPair.Public as ECPublicKeyParameters);
      }
    }

    private string WriteDERPublicKey(ECPublicKeyParameters key)
    {
      // This does not include the curve parameters, you must know those to read this key
      byte[] publicKeyBytes = SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(key).ToAsn1Object().GetDerEncoded();
      return BytesToStr64(publicKeyBytes);
    }
    #endregion

    #endregion
  }
}
