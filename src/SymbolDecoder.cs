/*
 * Converts hexadecimal text to bytes, two characters per byte with the first as the high nibble,
 * and accepts letters in either case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static class SymbolDecoder {
	private static readonly Dictionary<char, byte> Map = "0123456789ABCDEF".Select((c, i) => new KeyValuePair<char, byte>(c, (byte)i)).ToDictionary(p => p.Key, p => p.Value);

	public static byte[] DecodeBytes(string s) {
		if (s == null)
			return null;
		// Integer division drops a trailing odd character, so "0aF" gives one byte, 0x0A, and
		// ignores the F.
		var r = new byte[s.Length / 2];
		for (var i = 0; i < r.Length; i++)
			r[i] = (byte)((FromHex(s[2 * i]) << 4) | FromHex(s[2 * i + 1]));

		return r;
	}

	private static byte FromHex(char c) {
		// Any character outside 0-9 and A-F, after upper-casing, throws ArgumentException.
		if (!Map.TryGetValue(char.ToUpper(c), out var value))
			throw new ArgumentException($"Invalid hex character {c}");

		return value;
	}
}
