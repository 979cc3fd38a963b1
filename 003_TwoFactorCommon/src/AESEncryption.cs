/*
 * Encrypts and decrypts UTF-8 text with AES in CBC mode, passing ciphertext around as Base64. Both
 * directions derive a 256-bit key from the caller's password with Rfc2898DeriveBytes over a fixed
 * salt, and both use one fixed IV. The same plain text and password therefore give the same
 * ciphertext, and Decrypt recovers only text that Encrypt produced with the same password.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TwoFactor.Common
{
	internal static class AESEncryption
	{
		private const string SALT = "SALT_PLACEHOLDER";

		private const string INITVECTOR = "IV_PLACEHOLDER16";

		private static byte[] saltBytes;
		private static byte[] initVectorBytes;

		/// <summary>
		/// The IV string must encode to 16 bytes, the AES block size, or CreateEncryptor and
		/// CreateDecryptor reject it.
		/// </summary>
		static AESEncryption()
		{
			saltBytes = Encoding.UTF8.GetBytes(SALT);
			initVectorBytes = Encoding.UTF8.GetBytes(INITVECTOR);
		}

		internal static string Encrypt(string plainText, string password)
		{
			return Convert.ToBase64String(EncryptToBytes(plainText, password));
		}

		private static byte[] EncryptToBytes(string plainText, string password)
		{
			return EncryptToBytes(Encoding.UTF8.GetBytes(plainText), password);
		}

		/// <summary>
		/// The provider's default PKCS7 padding rounds up to whole 16-byte blocks, so 5 input bytes
		/// give 16 output bytes and 16 give 32. FlushFinalBlock emits that padded last block before
		/// the buffer is copied out.
		/// </summary>
		private static byte[] EncryptToBytes(byte[] plainTextBytes, string password)
		{
			int keySize = 256;

			byte[] iv = AESEncryption.initVectorBytes;
			byte[] salt = AESEncryption.saltBytes;
			byte[] key = new Rfc2898DeriveBytes(password, salt).GetBytes(keySize / 8);
			using (AesCryptoServiceProvider symmetricKey = new AesCryptoServiceProvider())
			{
				symmetricKey.Mode = CipherMode.CBC;
				using (ICryptoTransform encryptor = symmetricKey.CreateEncryptor(key, iv))
				{
					using (var memoryStream = new MemoryStream())
					{
						using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
						{
							cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
							cryptoStream.FlushFinalBlock();
							return memoryStream.ToArray();
						}
					}
				}
			}
		}

		/// <summary>
		/// Spaces become '+' before Base64 decoding, so input whose plus signs turned into spaces
		/// still decodes. Trailing NUL characters are stripped from the result.
		/// </summary>
		internal static string Decrypt(string cipherText, string password)
		{
			string clear = Decrypt(Convert.FromBase64String(cipherText.Replace(' ', '+')), password);
			clear = clear.TrimEnd('\0');
			return clear;
		}

		private static string Decrypt(byte[] cipherTextBytes, string password)
		{
			int keySize = 256;
			byte[] iv = initVectorBytes;
			byte[] salt = saltBytes;
			byte[] key = new Rfc2898DeriveBytes(password, salt).GetBytes(keySize / 8);
			// Padded ciphertext is never shorter than its plain text, so this buffer is big
			// enough, and only the count that Read returns is decoded.
			byte[] decryptedData = new byte[cipherTextBytes.Length];
			using (AesCryptoServiceProvider symmetricKey = new AesCryptoServiceProvider())
			{
				symmetricKey.Mode = CipherMode.CBC;

				using (ICryptoTransform decryptor = symmetricKey.CreateDecryptor(key, iv))
				{
					using (var memoryStream = new MemoryStream(cipherTextBytes))
					{
						using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
						{
							int decryptedByteCount = cryptoStream.Read(decryptedData, 0, decryptedData.Length);
							return Encoding.UTF8.GetString(decryptedData, 0, decryptedByteCount);
						}
					}
				}
			}
		}
	}
}
