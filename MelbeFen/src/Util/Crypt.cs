using System.Security.Cryptography;
using System.Text;

namespace MelbeFen.Util
{
	/// <summary>
	/// ハッシュ関連。Used to match tiles to sprite sheets by path; the hashes stay in memory and
	/// are never saved.
	/// </summary>
	public static class Crypt
	{
		/// <summary>
		/// MD5 of the UTF-8 bytes of text (16 bytes). The same string always gives the same hash.
		/// A null text gives null.
		/// </summary>
		public static byte[] getHash(string text)
		{
			if (text == null) return null;

			using (var md5 = MD5.Create())
			{
				return md5.ComputeHash(Encoding.UTF8.GetBytes(text));
			}
		}

		/// <summary>
		/// Byte-wise equality. A null hash equals nothing, not even another null, so a tile with no
		/// image matches no sprite sheet.
		/// </summary>
		public static bool isEquals(byte[] a, byte[] b)
		{
			if (a == null || b == null) return false;
			if (a.Length != b.Length) return false;

			for (int i = 0; i < a.Length; ++i)
			{
				if (a[i] != b[i]) return false;
			}
			return true;
		}
	}
}
