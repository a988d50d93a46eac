/*
 * Turns signed bytes into Base64 text through ScribeByteUtil.ToByteArray.
 */
using System;

public static class Base64EncoderDecoder
{
	public static string encode(sbyte[] data)
	{
		return Convert.ToBase64String(ScribeByteUtil.ToByteArray(data));
	}
}
