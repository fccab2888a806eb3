// Small working replacement for Easy Save 2, written from its callers in src/: each file in
// Application.persistentDataPath holds one value per tag; with encrypt=true a value is stored AES
// encrypted under a key derived from the path's password, so the file holds no plain values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class ES2
{
	static readonly byte[] Salt = Encoding.UTF8.GetBytes ("ES2 replacement salt");
	static Dictionary<string, byte[]> s_keys;

	class Settings
	{
		public string file;
		public string tag;
		public string password;
	}

	static Settings Parse (string path)
	{
		Settings settings = new Settings ();
		int query = path.IndexOf ('?');
		settings.file = Path.Combine (Application.persistentDataPath, query < 0 ? path : path.Substring (0, query));
		if (query < 0) return settings;
		bool encrypt = false;
		foreach (string part in path.Substring (query + 1).Split ('&')) {
			int eq = part.IndexOf ('=');
			string name = eq < 0 ? part : part.Substring (0, eq), value = eq < 0 ? "" : part.Substring (eq + 1);
			if (name == "tag") settings.tag = value;
			else if (name == "encrypt") encrypt = value == "true";
			else if (name == "encryptionpassword") settings.password = value;
		}
		if (!encrypt) settings.password = null;
		return settings;
	}

	static Dictionary<string, string> Read (string file)
	{
		Dictionary<string, string> values = new Dictionary<string, string> ();
		if (!File.Exists (file)) return values;
		foreach (string line in File.ReadAllLines (file)) {
			int eq = line.IndexOf ('=');
			if (eq > 0) values[line.Substring (0, eq)] = line.Substring (eq + 1);
		}
		return values;
	}

	static byte[] Key (string password)
	{
		if (s_keys == null) s_keys = new Dictionary<string, byte[]> ();
		byte[] key;
		if (!s_keys.TryGetValue (password, out key)) s_keys[password] = key = Rfc2898DeriveBytes.Pbkdf2 (password, Salt, 10000, HashAlgorithmName.SHA256, 32);
		return key;
	}

	public static void Save<T> (T value, string path)
	{
		Settings settings = Parse (path);
		// Values are stored as invariant-culture text, so only types that Convert can turn into a
		// string and back load here, unlike Easy Save 2, which also saves Unity and collection
		// types.
		string text = Convert.ToString (value, CultureInfo.InvariantCulture);
		if (settings.password != null) {
			using (Aes aes = Aes.Create ()) {
				aes.Key = Key (settings.password);
				byte[] cipher = aes.EncryptCbc (Encoding.UTF8.GetBytes (text), aes.IV);
				byte[] stored = new byte[aes.IV.Length + cipher.Length];
				aes.IV.CopyTo (stored, 0);
				cipher.CopyTo (stored, aes.IV.Length);
				text = Convert.ToBase64String (stored);
			}
		}
		Dictionary<string, string> values = Read (settings.file);
		values[settings.tag ?? ""] = text;
		List<string> lines = new List<string> ();
		foreach (KeyValuePair<string, string> pair in values) lines.Add (pair.Key + "=" + pair.Value);
		File.WriteAllLines (settings.file, lines);
	}

	public static T Load<T> (string path)
	{
		Settings settings = Parse (path);
		string text;
		if (!Read (settings.file).TryGetValue (settings.tag ?? "", out text)) throw new IOException ("ES2: no data with tag '" + settings.tag + "' in " + settings.file);
		if (settings.password != null) {
			byte[] stored = Convert.FromBase64String (text);
			using (Aes aes = Aes.Create ()) {
				aes.Key = Key (settings.password);
				byte[] iv = new byte[16];
				Array.Copy (stored, iv, 16);
				text = Encoding.UTF8.GetString (aes.DecryptCbc (new ArraySegment<byte> (stored, 16, stored.Length - 16).ToArray (), iv));
			}
		}
		return (T)Convert.ChangeType (text, typeof(T), CultureInfo.InvariantCulture);
	}

	public static bool Exists (string path)
	{
		Settings settings = Parse (path);
		if (settings.tag == null) return File.Exists (settings.file);
		return Read (settings.file).ContainsKey (settings.tag);
	}

	public static void Delete (string path)
	{
		Settings settings = Parse (path);
		// The whole file is removed even when the path names a tag, unlike Easy Save 2, which then
		// deletes only that tag's data.
		if (File.Exists (settings.file)) File.Delete (settings.file);
	}
}
