/*
 * Adds HashSet helpers for copying to an array, removing a null entry and bulk adding, plus a
 * ForEach that runs an action on every item of any sequence.
 */
using System.Collections.Generic;

public static class CollectionExtensions
{
	public static T[] ToArray<T>(this HashSet<T> hashSet)
	{
		T[] copiedArray = new T[hashSet.Count];
		int index = 0;
		foreach (var item in hashSet)
		{
			copiedArray[index] = item;
			++index;
		}

		return copiedArray;
	}

	public static void RemoveNull<T>(this HashSet<T> source) where T : class
	{
		source.Remove(null);
	}

	/// <summary>
	/// Allow same behaviour of adding elements with List or Collections
	/// </summary>
	public static void AddRange<T>(this HashSet<T> source, IEnumerable<T> items)
	{
		foreach (var item in items)
		{
			// Null items are skipped, and items already in the set are not added twice.
			if (item != null)
			{
				source.Add(item);
			}
		}
	}

	public static void ForEach<T>(this IEnumerable<T> source, System.Action<T> action)
	{
		foreach (var item in source)
		{
			action(item);
		}
	}

}
