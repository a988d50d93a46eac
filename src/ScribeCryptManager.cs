using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;




/// <summary>
/// Shifts every character in '0'..'z' (75 code points) by a key value mod 75 and copies all other
/// characters unchanged. It also builds MD5 digests and derived admin passwords.
/// </summary>
public class ScribeCryptManager
{
	private const string API_CRYPT_KEY = "API_CRYPT_KEY_PLACEHOLDER";
	private const string BAY_CRYPT_KEY = "BAY_CRYPT_KEY_PLACEHOLDER";

	/// <summary>
	/// This is the inverse of encrypt(string). The output always has the same length as the input.
	/// </summary>
	public static string decrypt(string messageString)
	{
		sbyte[] inString = ScribeByteUtil.ToSByteArray(messageString);
		string curKey = BAY_CRYPT_KEY;
		if (curKey.Equals(""))
		{
			curKey = BAY_CRYPT_KEY;
		}
		string key = curKey;
		sbyte[] K = ScribeByteUtil.ToSByteArray(key);
		sbyte[] M = ScribeByteUtil.ToSByteArray(key);
		sbyte[] cryptString = new sbyte[inString.Length];

		// We need to take the values defined in K and turn them to a numeric
		// position in the ascii table. We do this by subtracting 48 from them.
		// ie: '0' -> 0, '1' -> 1, ..., '9' -> 9, 'A' -> 17, ... 'z' -> 74
		for (int ctr = 0; ctr < K.Length; ctr++)
		{
			// Key bytes outside '0'..'z' keep their raw byte value in M, so they shift by that raw
			// amount.
			if (K[ctr] >= '0' && K[ctr] <= 'z')
			{
				M[ctr] = (sbyte)(K[ctr] - '0');
			}
		}
		// We use the keyCounter to know which position in M we are using
		int keyCounter = 0;
		// cntr is used to make sure we have gone through all characters of the input string
		int cntr = 0;
		// i is used to access the array positions as we write to the output array
		int i = 0;
		sbyte keyValue;
		sbyte currentChar, cryptChar;
		while (cntr < inString.Length)
		{
			// An empty key leaves M empty, so any non-empty input throws here. Empty input returns
			// an empty string.
			keyValue = M[keyCounter];
			currentChar = inString[cntr];
			//We only encrypt the A-Z,a-z, and digits. Anything else is left
			//as plain text
			if (((currentChar >= '0' && currentChar <= 'z')))
			{
				//We need to convert the range back to 0 - 74
				cryptChar = (sbyte)(currentChar - '0');
				//This is the actual decyption of a character
				cryptChar = (sbyte)((cryptChar - keyValue) % 75);
				//If this number is negative we need to convert it back to the
				//correct value by shifting it up by 75 (number of characters
				//represented here)
				if (cryptChar < 0)
				{
					// C# % keeps the sign of the dividend, so a negative difference needs +75.
					// Example: '5' (5) with key 'A' (17) gives 5-17=-12, then +75=63, and '0'+63
					// is 'o'.
					cryptChar += 75;
				}
				//Convert the value back to a valid ascii number.
				cryptChar = (sbyte)(cryptChar + '0');
				cryptString[i] = cryptChar;
				i++;
				// The key advances only for shifted characters, so punctuation uses no key
				// position. Encrypt and decrypt must both keep this rule to stay in step.
				keyCounter++;
				//This effectively wraps our key around to begin again if the
				//message string is longer than the key
				if (keyCounter == K.Length)
					keyCounter = 0;

			}
			else
			{
				//Bonehead speacial characters get dropped into the message as is, oh well.
				cryptString[i] = currentChar;
				i++;
			}
			cntr++;
		}
		return new string(ScribeByteUtil.ToCharArray(cryptString));
	}
	public static string decrypt(string szInputString, string keyParam)
	{
		string key;
		if (keyParam.Equals(""))
		{
			key = BAY_CRYPT_KEY;
		}
		else
		{
			string installKey = getInstallationKey("");
			key = keyParam + installKey;
		}
		sbyte[] inString = ScribeByteUtil.ToSByteArray(szInputString);
		// K is keyParam alone, while M is keyParam followed by the installation key. keyCounter
		// wraps at K.Length, so M is only read below that index.
		sbyte[] K = ScribeByteUtil.ToSByteArray(keyParam.Equals("") ? key : keyParam);
		sbyte[] M = ScribeByteUtil.ToSByteArray(key);
		sbyte[] cryptString = new sbyte[inString.Length];

		// We need to take the values defined in K and turn them to a numeric
		// position in the ascii table. We do this by subtracting 48 from them.
		// ie: '0' -> 0, '1' -> 1, ..., '9' -> 9, 'A' -> 17, ... 'z' -> 74
		for (int ctr = 0; ctr < K.Length; ctr++)
		{
			if (K[ctr] >= '0' && K[ctr] <= 'z')
			{
				M[ctr] = (sbyte)(K[ctr] - '0');
			}
		}

		// We use the keyCounter to know which position in M we are using
		int keyCounter = 0;
		// cntr is used to make sure we have gone through all characters of the input string
		int cntr;
		sbyte keyValue;
		sbyte currentChar, cryptChar;
		for (cntr = 0; cntr < inString.Length; cntr++)
		{
			keyValue = M[keyCounter];
			currentChar = inString[cntr];
			//We only encrypt the A-Z,a-z, and digits. Anything else is left
			//as plain text
			if (((currentChar >= '0' && currentChar <= 'z')))
			{
				//We need to convert the range back to 0 - 74
				cryptChar = (sbyte)(currentChar - '0');
				//This is the actual decyption of a character
				cryptChar = (sbyte)((cryptChar - keyValue) % 75);
				//If this number is negative we need to convert it back to the
				//correct value by shifting it up by 75 (number of characters
				//represented here)
				if (cryptChar < 0)
				{
					cryptChar += 75;
				}
				//Convert the value back to a valid ascii number.
				cryptChar = (sbyte)(cryptChar + '0');
				// Indexing by cntr matches the separate i used elsewhere, since each input
				// character writes exactly one output character.
				cryptString[cntr] = cryptChar;
				keyCounter++;
				//This effectively wraps our key around to begin again if the
				//message string is longer than the key
				if (keyCounter == K.Length)
					keyCounter = 0;

			}
			else
			{
				//Bonehead speacial characters get dropped into the message as is, oh well.
				cryptString[cntr] = currentChar;
			}

		}
		char[] outputChars = new char[cryptString.Length];
		for (int x = 0; x < cryptString.Length; x++)
		{
			// Convert.ToChar(sbyte) throws OverflowException for a negative value.
			outputChars[x] = Convert.ToChar(cryptString[x]);
		}
		return new string(outputChars);
	}

	public virtual string digest(string password, string userKey, string sysId)
	{
		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		string instKey = getInstallationKey(sysId);
		// The order of the parts fixes the hash, so reordering them changes every digest. The
		// installation key ends in "\n", and that newline is hashed too.
		string bufferString = password + userKey + instKey + BAY_CRYPT_KEY;
		byte[] tmpBytes = new byte[bufferString.Length];

		for (int i = 0; i < bufferString.Length; i++)
		{
			// The cast keeps only the low 8 bits of each UTF-16 char, so characters above 0xFF
			// hash like their low byte.
			tmpBytes[i] = (byte)bufferString.ToCharArray()[i];
		}
		byte[] hash = md5.ComputeHash(tmpBytes);
		string encodedHash = Base64EncoderDecoder.encode(ScribeByteUtil.ToSByteArray(hash));
		// MD5 always yields 16 bytes, which standard Base64 writes as 24 characters ending in
		// "==". Cutting two leaves 22.
		return encodedHash.Substring(0, encodedHash.Length - 2);
	}

	public string digestForBatch(string password, string userKey, string bankId, string fileName)
	{
		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		string instKey = getInstallationKeyForBatch(bankId, fileName);
		string bufferString = password + userKey + instKey + BAY_CRYPT_KEY;
		byte[] tmpBytes = new byte[bufferString.Length];
		for (int i = 0; i < bufferString.Length; i++)
		{
			tmpBytes[i] = (byte)bufferString.ToCharArray()[i];
		}
		byte[] hash = md5.ComputeHash(tmpBytes);
		string encodedHash = Base64EncoderDecoder.encode(ScribeByteUtil.ToSByteArray(hash));
		return encodedHash.Substring(0, encodedHash.Length - 2);
	}
	public static string encrypt(string messageString)
	{
		sbyte[] inString = ScribeByteUtil.ToSByteArray(messageString);
		string curKey = BAY_CRYPT_KEY;
		if (curKey.Equals(""))
		{
			curKey = BAY_CRYPT_KEY;
		}
		string key = curKey;

		sbyte[] K = ScribeByteUtil.ToSByteArray(key);
		sbyte[] M = ScribeByteUtil.ToSByteArray(key);
		sbyte[] cryptString = new sbyte[inString.Length];

		// We need to take the values defined in K and turn them to a numeric
		// position in the ascii table. We do this by subtracting 48 from them.
		// ie: '0' -> 0, '1' -> 1, ..., '9' -> 9, 'A' -> 17, ... 'z' -> 74
		for (int ctr = 0; ctr < K.Length; ctr++)
		{
			if (K[ctr] >= '0' && K[ctr] <= 'z')
			{
				M[ctr] = (sbyte)(K[ctr] - '0');
			}
		}
		// We use the keyCounter to know which position in M we are using
		int keyCounter = 0;
		// cntr is used to make sure we have gone through all characters of the input string
		int cntr = 0;
		// i is used to access the array positions as we write to the output array
		int i = 0;
		sbyte keyValue;
		sbyte currentChar, cryptChar;
		while (cntr < inString.Length)
		{
			keyValue = M[keyCounter];
			currentChar = inString[cntr];
			//We only encrypt the A-Z,a-z, and digits. Anything else is left
			//as plain text
			if (((currentChar >= '0' && currentChar <= 'z')))
			{
				//We need to convert the range back to 0 - 74
				cryptChar = (sbyte)(currentChar - '0');
				//This is the actual encyption of a character
				cryptChar = (sbyte)((cryptChar + keyValue) % 75);
				//Convert the value back to a valid ascii number.
				cryptChar = (sbyte)(cryptChar + '0');
				// Example: 'o' (63) with key 'A' (17) gives 80 % 75 = 5, which is '5'. The sum is
				// taken as int before %, so it cannot overflow sbyte.
				cryptString[i] = cryptChar;
				i++;
				keyCounter++;
				//This effectively wraps our key around to begin again if the
				//message string is longer than the key
				if (keyCounter == K.Length)
					keyCounter = 0;
			}
			else
			{
				//Bonehead speacial characters get dropped into the message as is, oh well.
				cryptString[i] = currentChar;
				i++;
			}
			cntr++;
		}
		return new string(ScribeByteUtil.ToCharArray(cryptString));
	}

	public static string encrypt(string messageString, string key)
	{

		sbyte[] inString = ScribeByteUtil.ToSByteArray(messageString);
		string tempo;
		// An empty key uses the constant for both K and M. Otherwise M is the key followed by the
		// installation key.
		if (key.Equals(""))
		{
			key = BAY_CRYPT_KEY;
			tempo = new string(BAY_CRYPT_KEY.ToCharArray());
		}
		else
		{
			string instalKey = getInstallationKey("");
			tempo = key + instalKey;
		}

		string k = key;

		sbyte[] K = ScribeByteUtil.ToSByteArray(k);
		sbyte[] M = ScribeByteUtil.ToSByteArray(tempo);
		sbyte[] cryptString = new sbyte[inString.Length];

		// We need to take the values defined in K and turn them to a numeric
		// position in the ascii table. We do this by subtracting 48 from them.
		// ie: '0' -> 0, '1' -> 1, ..., '9' -> 9, 'A' -> 17, ... 'z' -> 74
		for (int ctr = 0; ctr < K.Length; ctr++)
		{
			if (K[ctr] >= '0' && K[ctr] <= 'z')
			{
				M[ctr] = (sbyte)(K[ctr] - '0');
			}
		}

		// We use the keyCounter to know which position in M we are using
		int keyCounter = 0;
		// cntr is used to make sure we have gone through all characters of the input string
		int cntr = 0;
		// i is used to access the array positions as we write to the output array
		int i = 0;
		sbyte keyValue;
		sbyte currentChar, cryptChar;
		while (cntr < inString.Length)
		{
			keyValue = M[keyCounter];
			currentChar = inString[cntr];
			//We only encrypt the A-Z,a-z, and digits. Anything else is left
			//as plain text
			if (((currentChar >= '0' && currentChar <= 'z')))
			{
				//We need to convert the range back to 0 - 74
				cryptChar = (sbyte)(currentChar - '0');
				//This is the actual encyption of a character
				cryptChar = (sbyte)((cryptChar + keyValue) % 75);

				//Convert the value back to a valid ascii number.
				cryptChar = (sbyte)(cryptChar + '0');
				cryptString[i] = cryptChar;
				i++;
				keyCounter++;
				//This effectively wraps our key around to begin again if the
				//message string is longer than the key
				if (keyCounter == K.Length)
					keyCounter = 0;
			}
			else
			{
				//Bonehead speacial characters get dropped into the message as is, oh well.
				cryptString[i] = currentChar;
				i++;
			}
			cntr++;
		}

		return new string(ScribeByteUtil.ToCharArray(cryptString));
	}
	public static string genPassword(string pwdKey)
	{
		int pwdSum = keySum(pwdKey);
		return vkgAdmPasswd(pwdKey, pwdSum);
	}


	private static string getInstallationKey(string bankId)
	{
		string apiKey;

		try
		{
			apiKey = API_CRYPT_KEY;
		}
		catch
		{
			return BAY_CRYPT_KEY;
		}
		if (apiKey == null || apiKey.Length == 0)
		{
			return BAY_CRYPT_KEY;
		}
		else
		{
			string encrypted = encrypt(apiKey);
			// The trailing newline is part of the key, lies outside '0'..'z', and is never
			// shifted.
			return encrypted + "\n";
		}
	}

	private static string getInstallationKeyForBatch(string bankId, string fileName)
	{
		string apiKey;

		try
		{
			apiKey = API_CRYPT_KEY;
		}
		catch
		{
			return BAY_CRYPT_KEY;
		}
		if (apiKey == null || apiKey.Length == 0)
		{
			return BAY_CRYPT_KEY;
		}
		else
		{
			string encrypted = encrypt(apiKey);
			return encrypted + "\n";
		}
	}
	/// <summary>
	/// Sums UTF-16 code units, e.g. "AB" gives 65+66=131. An empty key gives 0.
	/// </summary>
	private static int keySum(string key)
	{
		int len = key.Length;
		char[] tmp = key.ToCharArray();
		int sum = 0;
		int i = 0;
		for (i = 0; i < len; i++)
		{
			sum += tmp[i];
		}
		return sum;
	}
	private static string vkgAdmPasswd(string key, int pwdSum)
	{
		int len = key.Length;
		/*Convert the string to an array*/
		int i = 0;

		// The extra slot holds '\0', so keyArray[i + 1] at the last index reads 0 instead of going
		// out of range.
		char[] keyArray = new char[len + 1];
		char[] value = key.ToCharArray();
		for (i = 0; i < len; i++)
		{
			keyArray[i] = value[i];
		}
		keyArray[len] = (char)0;
		// 2. generate password
		char[] pwd = new char[100];
		i = 0;
		// A one-character key uses integer scaling. 'A' (65) gives 260/5=52 ('4') and 325/6=54
		// ('6').
		if (len == 1)
		{
			pwd[i] = (char)((keyArray[i] * 4) / 5);
			pwd[i + 1] = (char)((keyArray[i] * 5) / 6);
			i = 2;
		}
		else
		{
			i = 0;
			// At most 14 characters come from the key. An empty key skips the loop, so pwdSum /
			// len never divides by zero.
			while (i < len && i < 14)
			{
				pwd[i] = (char)((pwdSum / len + (keyArray[i] + (keyArray[i + 1]))) / 3);
				// The following chars are not allowed.
				// ! " # 
				// % ( )
				// < > = ?
				// @ [ ] ^
				// { | }
				// `
				if (!Char.IsLetterOrDigit(pwd[i]))
				{

					if (pwd[i] < '0')
					{
						// The repairs run in sequence, so a value changed by one step is checked
						// again by the next.
						pwd[i] = (char)((((pwdSum / len) * (i + 1))) - pwd[i]);
					}
					if (pwd[i] > 'z')
					{
						pwd[i] = (char)(pwdSum / len);
					}
					// Gap codes shift past the punctuation: 58..64 become 'B'..'H', and 91..96
					// become 'c'..'h'.
					if ((pwd[i] > '9' && pwd[i] < 'A') || (pwd[i] > 'Z' && pwd[i] < 'a'))
					{
						pwd[i] = (char)(pwd[i] + 8);
					}
				}
				if (!Char.IsLetterOrDigit(pwd[i]))
				{
					pwd[i] = keyArray[i];
				}

				if (Char.GetUnicodeCategory(pwd[i]) == UnicodeCategory.Control)
				{

					if (Char.GetUnicodeCategory(keyArray[i]) == UnicodeCategory.Control)
					{
						// Control codes 0..31 plus 64 land on '@'..'_', e.g. 0x01 becomes 'A'.
						pwd[i] = (char)(keyArray[i] + 64);
					}
					else
					{
						pwd[i] = keyArray[i];
					}
				}

				if (!Char.IsLetterOrDigit(pwd[i]))
				{
					// This last step makes Char.IsLetterOrDigit true for every position written in
					// the loop. That test also accepts non-ASCII letters.
					pwd[i] = 'c';
				}
				i++;
			}
		}
		// This also covers an empty key, where pwd[0] is still '\0'.
		if (!Char.IsLetterOrDigit(pwd[0]))
		{
			pwd[0] = 'z';
		}
		return new string(pwd).Trim();
	}

}
