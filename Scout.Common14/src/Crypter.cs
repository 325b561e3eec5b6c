/*
 * Encrypts and decrypts strings with Rijndael in CBC mode and carries ciphertext as Base64. Both
 * methods derive the same 256-bit key from Passphrase and use the UTF-8 bytes of InitVector as the
 * IV. Text therefore round-trips only between instances built with the same pair. IsEncrypted
 * simply tries Decrypt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Scout.Common14 {

	public class Crypter {

		/// <summary>
		/// Key length in bits, so Keysize / 8 asks the derivation for 32 bytes.
		/// </summary>
		private const Int32 Keysize = 256;

		private String InitVector { get; set; }

		private String Passphrase { get; set; }

		public Crypter(String initVector, String passphrase) {

			InitVector = initVector;

			Passphrase = passphrase;

		}

		public String Encrypt(String plainText) {

			// The IV must encode to exactly one block, which is 16 UTF-8 bytes for
			// RijndaelManaged's default 128-bit block, or CreateEncryptor throws.
			var initVectorBytes = Encoding.UTF8.GetBytes(InitVector);

			var plainTextBytes = Encoding.UTF8.GetBytes(plainText);

			var passwordBytes = new PasswordDeriveBytes(Passphrase, null);

			var keyBytes = passwordBytes.GetBytes((Keysize / 8));

			var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC };

			var encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

			var memoryStream = new MemoryStream();

			var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

			cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

			// Writes the final padded block. For example, 5 plaintext bytes become one 16-byte
			// block, which Base64 encodes to 24 characters.
			cryptoStream.FlushFinalBlock();

			var cipherTextBytes = memoryStream.ToArray();

			memoryStream.Close();

			cryptoStream.Close();

			return Convert.ToBase64String(cipherTextBytes);

		}

		public String Decrypt(String cipherText) {

			var initVectorBytes = Encoding.UTF8.GetBytes(InitVector);

			var cipherTextBytes = Convert.FromBase64String(cipherText);

			var passwordBytes = new PasswordDeriveBytes(Passphrase, null);

			var keyBytes = passwordBytes.GetBytes((Keysize / 8));

			var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC };

			var decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

			var memoryStream = new MemoryStream(cipherTextBytes);

			var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

			// Padding makes the ciphertext at least as long as the plaintext, so this buffer fits,
			// and the returned count trims the unused tail.
			var plainTextBytes = new Byte[cipherTextBytes.Length];

			var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

			memoryStream.Close();

			cryptoStream.Close();

			return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);

		}

		public Boolean IsEncrypted(String text) {

			// Bad Base64, bad padding or any other exception from Decrypt gives false; true means
			// only that decryption threw nothing.
			try {

				Decrypt(text);

				return true;

			} catch {

				return false;

			}

		}

	}

}
