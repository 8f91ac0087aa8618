/*
 * Translates text through I2 Localization, using the uppercase hex SHA-256 hash of the source text
 * as the term key. LookupHashString caches each text's hash in a shared dictionary.
 * TranslateStringFromHash asks the localization manager for the term, and TranslateString chains
 * the two. A missing translation falls back to the original text and logs an error once per hash.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using I2.Loc;
using UnityEngine;
using Object = UnityEngine.Object;

public static class LocsUtility
{
	/// <summary>
	/// Maps source text to its hash key so each distinct text is hashed only once.
	/// </summary>
	public static Dictionary<string, string> hashConversions = new Dictionary<string, string>();

	public static HashSet<string> loggedFormatErrors = new HashSet<string>();

	/// <summary>
	/// Created on the first missing translation. It remembers hashes that were already reported, so
	/// each one is logged only once.
	/// </summary>
	private static HashSet<string> untranslated = null;

	private static byte[] GetHash(string inputString)
	{
		using (HashAlgorithm hashAlgorithm = SHA256.Create())
		{
			return hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(inputString));
		}
	}

	public static bool EditorUpdateHashString(string inputString, ref string hashString, Object obj)
	{
		return false;
	}

	public static string LookupHashString(string inputString)
	{
		if (hashConversions.TryGetValue(inputString, out string hashString))
		{
			return hashString;
		}
		hashString = GetHashString(inputString);
		hashConversions[inputString] = hashString;
		return hashString;
	}

	public static string GetHashString(string inputString)
	{
		StringBuilder stringBuilder = new StringBuilder();
		foreach (byte hashByte in GetHash(inputString))
		{
			// X2 writes two uppercase hex digits per byte, so the 32-byte digest becomes a
			// 64-character key; for example, byte 10 becomes "0A".
			stringBuilder.Append(hashByte.ToString("X2"));
		}
		return stringBuilder.ToString();
	}

	public static string TranslateStringFromHash(string hash, Object context)
	{
		return TranslateStringFromHash(hash, null, context);
	}

	public static string TranslateStringFromHash(string hash, string original = null, Object context = null)
	{
		string translation = LocalizationManager.GetTranslation(hash, true, 0, true, false, null, null, true);
		if (translation == null)
		{
			if (untranslated == null)
			{
				untranslated = new HashSet<string>();
			}
			// A null original becomes empty, so both the log text and the return value are
			// non-null.
			if (original == null)
			{
				original = "";
			}
			// A null hash is never logged but still returns the fallback.
			if (hash != null && !untranslated.Contains(hash))
			{
				untranslated.Add(hash);
				Debug.LogError("Couldn't find translation for '" + original + "' with id '" + hash + "'", context);
			}
			return original;
		}
		return translation;
	}

	public static string TranslateString(this string toTranslate, Object context = null)
	{
		return TranslateStringFromHash(LookupHashString(toTranslate), toTranslate, context);
	}
}
