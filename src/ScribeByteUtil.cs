/*
 * Converts unsigned bytes to signed ones and back, keeping each bit pattern (200 becomes -56 and
 * -56 becomes 200), and turns UTF-8 text into signed bytes and back through byte arrays.
 */
using System.Text;

/// <summary>
/// Byte conversions of ScribeCryptManager: its text works on signed bytes.
/// </summary>
public static class ScribeByteUtil
{
	public static sbyte[] ToSByteArray(byte[] bytes)
	{
		sbyte[] result = new sbyte[bytes.Length];
		for (int i = 0; i < bytes.Length; i++)
		{
			// The cast keeps the bits: 255 becomes -1.
			result[i] = (sbyte)bytes[i];
		}
		return result;
	}

	public static sbyte[] ToSByteArray(string text)
	{
		return ToSByteArray(Encoding.UTF8.GetBytes(text));
	}

	public static byte[] ToByteArray(sbyte[] sbytes)
	{
		byte[] result = new byte[sbytes.Length];
		for (int i = 0; i < sbytes.Length; i++)
		{
			result[i] = (byte)sbytes[i];
		}
		return result;
	}

	public static char[] ToCharArray(sbyte[] sbytes)
	{
		return Encoding.UTF8.GetChars(ToByteArray(sbytes));
	}
}
