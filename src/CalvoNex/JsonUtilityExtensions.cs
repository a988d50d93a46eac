/*
 * Parses JSON arrays with Unity's JsonUtility, which reads only objects. FromJsonArray wraps the
 * text as the array field of Wrapper, while FromJsonOverwriteArray uses SimpleJSON to split the
 * array into element strings and overwrites target objects pairwise.
 */
using UnityEngine;
using System;
using SimpleJSON;

namespace CalvoNex
{
    public static class JsonUtilityExtensions
    {
        public static T[] FromJsonArray<T>(string json)
        {
            Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>("{ \"array\": " + json + "}");
            return wrapper.array;
        }

        public static void FromJsonOverwriteArray<T>(string json, T[] theArrayToOverwrite)
        {
            string[] parseStrings = FromJsonArrayString(json);
            // Only the shorter count is used: 5 elements and 3 targets update the first 3, while 2
            // elements leave the later targets untouched.
            var len = Mathf.Min(parseStrings.Length, theArrayToOverwrite.Length);

            for (int i = 0; i < len; i++)
            {
                JsonUtility.FromJsonOverwrite(parseStrings[i], theArrayToOverwrite[i]);
            }
        }

        public static string[] FromJsonArrayString(string json)
        {
            JSONArray jArray = JSON.Parse(json).AsArray;

            var count = jArray.Count;
            string[] parseStrings = new string[count];
            for (int i = 0; i < count; i++)
            {
                parseStrings[i] = jArray[i].ToString();
            }
            return parseStrings;
        }
    }

    [Serializable]
    internal class Wrapper<T>
    {
        public T[] array;
    }
}
