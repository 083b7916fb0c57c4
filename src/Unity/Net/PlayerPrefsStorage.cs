/*
 * Stores byte blobs in Unity PlayerPrefs as uppercase hex strings under the key prefix + "z_" +
 * entry, and Load reverses that encoding. The list operations do nothing, and ListLoad always
 * yields an empty sequence.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LocalStorage;
using UnityEngine;

namespace Unity.Net
{
	class PlayerPrefsStorage : IStorage
	{
		string _prefix;

		public PlayerPrefsStorage(string storagePrefix)
		{
			_prefix = storagePrefix;
		}

		public void Store(string entry, byte[] data, int offset, int count)
		{
			PlayerPrefs.SetString(_prefix + "z_" + entry, ToHex(data, offset, count));
		}
		public byte [] Load(string entry)
		{
			// For a missing key, GetString returns the null default, and FromHex passes null
			// through.
			return FromHex(PlayerPrefs.GetString(_prefix + "z_" + entry, null));
		}

		public void ListAdd(int list, long id, byte[] data, int offset, int count)
		{
		}

		public void ListDelete(int list, long id)
		{  
		}

		public IEnumerable<ListItem> ListLoad(int list)
		{
			return Enumerable.Empty<ListItem>();
		}


		static readonly char[] _hexDigits = "0123456789ABCDEF".ToCharArray();
		/// <summary>
		/// Writes two characters per byte, high nibble first: 200 gives 200/16 = 12 and 200%16 = 8,
		/// so "C8". A null array or zero count gives an empty string.
		/// </summary>
		public static string ToHex(byte[] dBytes, int offset, int count)
		{
			if (dBytes == null || count == 0)
				return string.Empty;
			char[] digit = new char[count * 2];
			int x, y;
			for (int i = 0; i < count; i++)
			{
				y = dBytes[offset + i] % 16;
				x = dBytes[offset + i] / 16;
				digit[2 * i] = _hexDigits[x];
				digit[2 * i + 1] = _hexDigits[y];
			}
			return new string(digit);
		}

		public static byte[] FromHex(string str)
		{
			if (str == null)
				return null;
			if (str.Length == 0)
				return new byte[0];
			byte[] btArr = new byte[str.Length / 2];
			int j = 0;
			int iTmp = 0;
			// Reads digit pairs by subtracting '0' (48), and an extra 7 for letters. For "3F": '3'
			// gives 3*16 = 48, 'F' gives 70-48-7 = 15, so the byte is 63. Empty input gives an
			// empty array.
			for (int i = 0; i < str.Length; i += 2)
			{
				iTmp = str[i] - 48;
				if (iTmp <= 9)
				{
					iTmp = iTmp * 16;
				}
				else
				{
					iTmp = (iTmp - 7) * 16;
				}
				btArr[j] = (byte)(iTmp);

				iTmp = (str[i + 1] - 48);
				if (iTmp > 9)
				{
					iTmp -= 7;
				}
				btArr[j] += (byte)(iTmp);
				j++;
			}
			return btArr;
		}
	}
}
