/*
 * Small extensions on lists, numbers and System.Random used across the game.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class ExtensionMethods {

	private static readonly System.Random sRandom = new System.Random();

	/// <summary>
	/// Puts the list in a random order (Fisher-Yates).
	/// </summary>
	public static void Shuffle<T>(this IList<T> list) {
		for (int i = list.Count - 1; i > 0; i--) {
			int j = sRandom.Next(i + 1);
			T t = list[i];
			list[i] = list[j];
			list[j] = t;
		}
	}

	/// <summary>
	/// Draws a random item from the working list and removes it, refilling the list from all when
	/// it runs dry, so every item plays once before any repeats. Default when all is empty.
	/// </summary>
	public static T Jukebox<T>(this List<T> working, T[] all) {
		if (working.Count == 0 && all != null) {
			working.AddRange(all);
		}
		if (working.Count == 0) {
			return default(T);
		}
		int i = sRandom.Next(working.Count);
		T item = working[i];
		working.RemoveAt(i);
		return item;
	}

	/// <summary>
	/// Inserts into a list kept in ascending order.
	/// </summary>
	public static void AddSorted<T>(this List<T> list, T item) where T : IComparable<T> {
		int i = list.BinarySearch(item);
		list.Insert(i >= 0 ? i : ~i, item);
	}

	/// <summary>
	/// Removes one item equal (CompareTo 0) to item from a list kept in ascending order.
	/// </summary>
	public static bool RemoveSorted<T>(this List<T> list, T item) where T : IComparable<T> {
		int i = list.BinarySearch(item);
		if (i < 0) {
			return false;
		}
		list.RemoveAt(i);
		return true;
	}

	public static Vector3 asVector3(this float value) {
		return new Vector3(value, value, value);
	}

	/// <summary>
	/// A float from min up to max.
	/// </summary>
	public static float Range(this System.Random random, float min, float max) {
		return min + (float)random.NextDouble() * (max - min);
	}

	/// <summary>
	/// A float from -variance up to variance.
	/// </summary>
	public static float Variance(this System.Random random, float variance) {
		return random.Range(-variance, variance);
	}
}
