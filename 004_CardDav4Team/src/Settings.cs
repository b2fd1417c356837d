/*
 * Server addresses the code uses and the encrypted registry values of stored sign-in details.
 * An address is read where it is used: HKCU\Software\CardDav4Team\<name>, else appSettings
 * "CardDav4Team.<name>", else the public service address.
 */
using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace CardDav4Team
{
	public static class Settings
	{
		public const string GoogleAuthURL = "GoogleAuthURL";
		public const string GoogleTokenURL = "GoogleTokenURL";
		public const string GoogleCardDavURL = "GoogleCardDavURL";
		public const string CloudURL = "CloudURL";

		public static string Get(string name)
		{
			try
			{
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\CardDav4Team"))
				{
					string value = key == null ? null : key.GetValue(name) as string;
					if (!string.IsNullOrEmpty(value)) return value;
				}
			}
			catch (Exception) { }
			string setting = ConfigurationManager.AppSettings["CardDav4Team." + name];
			if (!string.IsNullOrEmpty(setting)) return setting;
			switch (name)
			{
				case GoogleAuthURL: return "https://accounts.google.com/o/oauth2/v2/auth";
				case GoogleTokenURL: return "https://oauth2.googleapis.com/token";
				case CloudURL: return "https://contacts.icloud.com";
				default: return "https://www.googleapis.com/.well-known/carddav";
			}
		}

		private static RegistryKey OpenKey(string regPath, bool write)
		{
			RegistryKey root = Registry.CurrentUser;
			foreach (string prefix in new[] { "HKEY_LOCAL_MACHINE\\", "HKLM\\" })
				if (regPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) { root = Registry.LocalMachine; regPath = regPath.Substring(prefix.Length); }
			foreach (string prefix in new[] { "HKEY_CURRENT_USER\\", "HKCU\\" })
				if (regPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) regPath = regPath.Substring(prefix.Length);
			return write ? root.CreateSubKey(regPath) : root.OpenSubKey(regPath);
		}

		/// <summary>AES key from Init's EncryptedKey, EncryptKeySize bits long (128, 192 or 256).</summary>
		private static byte[] Key(SessionClass session)
		{
			byte[] hash;
			using (SHA256 sha = SHA256.Create()) hash = sha.ComputeHash(Encoding.UTF8.GetBytes(session == null ? "" : session.m_sKey ?? ""));
			int size = session != null && (session.m_cKeySize == 128 || session.m_cKeySize == 192) ? session.m_cKeySize / 8 : 32;
			Array.Resize(ref hash, size);
			return hash;
		}

		internal static void Save(SessionClass session, string regPath, string regName, string[] fields)
		{
			using (Aes aes = Aes.Create())
			using (MemoryStream ms = new MemoryStream())
			{
				aes.Key = Key(session);
				ms.Write(aes.IV, 0, aes.IV.Length);
				using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
				{
					byte[] plain = Encoding.UTF8.GetBytes(string.Join("\n", fields));
					cs.Write(plain, 0, plain.Length);
				}
				using (RegistryKey key = OpenKey(regPath, true)) key.SetValue(regName, Convert.ToBase64String(ms.ToArray()));
			}
		}

		/// <summary>The stored fields, or null when nothing (readable with this key) is stored.</summary>
		internal static string[] Load(SessionClass session, string regPath, string regName)
		{
			try
			{
				string value;
				using (RegistryKey key = OpenKey(regPath, false)) value = key == null ? null : key.GetValue(regName) as string;
				if (string.IsNullOrEmpty(value)) return null;
				byte[] data = Convert.FromBase64String(value);
				using (Aes aes = Aes.Create())
				{
					aes.Key = Key(session);
					byte[] iv = new byte[16];
					Array.Copy(data, iv, 16);
					aes.IV = iv;
					byte[] plain = aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16);
					return Encoding.UTF8.GetString(plain).Split('\n');
				}
			}
			catch (CryptographicException) { return null; }
			catch (FormatException) { return null; }
		}
	}
}
