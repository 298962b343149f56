/*
 * Turns a string into Base64 AES-CBC ciphertext and back. Both directions build the same cipher
 * from the salt pair, so a value decrypts only with the salts it was encrypted with, passed in the
 * same order.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Playground
{
	/// <summary>
	/// Obfuscates the guest credentials kept in PlayerPrefs: AES with a key and IV derived from the two salts.
	/// </summary>
	public static class Crypto
	{
		private const string SaltChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

		public static string SaltGen(int length)
		{
			char[] salt = new char[length];
			for (int i = 0; i < length; i++)
				salt[i] = SaltChars[RandomNumberGenerator.GetInt32(SaltChars.Length)];
			return new string(salt);
		}

		public static string Encrypt(string plain, string saltB, string saltA)
		{
			using (Aes aes = Create(saltB, saltA)) {
				byte[] data = Encoding.UTF8.GetBytes(plain ?? string.Empty);
				return System.Convert.ToBase64String(aes.EncryptCbc(data, aes.IV));
			}
		}

		public static string Decrypt(string cipher, string saltB, string saltA)
		{
			// Null or empty input returns empty without building a cipher.
			if (string.IsNullOrEmpty(cipher))
				return string.Empty;
			using (Aes aes = Create(saltB, saltA)) {
				return Encoding.UTF8.GetString(aes.DecryptCbc(System.Convert.FromBase64String(cipher), aes.IV));
			}
		}

		private static Aes Create(string saltB, string saltA)
		{
			// PBKDF2 runs over saltA, with saltB's bytes as the salt, for 1000 SHA-256 rounds and
			// yields 48 bytes; the first 32 become the key and the last 16 the IV.
			byte[] key = Rfc2898DeriveBytes.Pbkdf2(saltA, Encoding.UTF8.GetBytes(saltB), 1000, HashAlgorithmName.SHA256, 48);
			Aes aes = Aes.Create();
			aes.Key = key.AsSpan(0, 32).ToArray();
			aes.IV = key.AsSpan(32, 16).ToArray();
			return aes;
		}
	}
}
