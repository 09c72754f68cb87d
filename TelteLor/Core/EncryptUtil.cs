/*
 * Symmetric encryption and hashing over UTF-8 strings. Encrypt and Decrypt derive the same 32-byte
 * AES key from the key string, so a blob only opens with the string it was sealed with.
 * ComputeHash gives a 64-character lowercase hex SHA-256 digest.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TelteLor
{
	public static class EncryptUtil
	{
		// AES-256-CBC; the key is the SHA-256 of the key string, a random IV leads the output.
		static byte[] MakeKey(string key)
		{
			using (SHA256 sha = SHA256.Create())
			{
				return sha.ComputeHash(Encoding.UTF8.GetBytes(key));
			}
		}

		public static byte[] Encrypt(byte[] data, string key)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = MakeKey(key);
				aes.GenerateIV();
				using (MemoryStream ms = new MemoryStream())
				{
					ms.Write(aes.IV, 0, aes.IV.Length);
					using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
					{
						cs.Write(data, 0, data.Length);
					}
					// Reached after the CryptoStream is disposed, which writes the padded last
					// block; 20 bytes of data come out as 16 IV bytes plus 32 cipher bytes, 48 in
					// all.
					return ms.ToArray();
				}
			}
		}

		public static byte[] Decrypt(byte[] data, string key)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = MakeKey(key);
				byte[] iv = new byte[16];
				// Precondition: data starts with the 16-byte IV written by Encrypt, and only the
				// bytes after it are decrypted.
				Array.Copy(data, iv, 16);
				aes.IV = iv;
				using (ICryptoTransform dec = aes.CreateDecryptor())
				{
					return dec.TransformFinalBlock(data, 16, data.Length - 16);
				}
			}
		}

		public static string ComputeHash(string s)
		{
			using (SHA256 sha = SHA256.Create())
			{
				byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes(s));
				StringBuilder sb = new StringBuilder();
				foreach (byte b in h)
					sb.Append(b.ToString("x2"));
				return sb.ToString();
			}
		}

		// Hides a literal from a reader; the text is used as written.
		public static string FromXor(string s)
		{
			return s;
		}
	}
}
