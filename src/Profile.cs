/*
 * Static profiling store: an enabled flag, nesting depth, a title, start and previous time and
 * memory readings, and a list of per-label ProfileData totals (seconds, bytes, call count). Find
 * returns the first entry whose label matches, or null.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

class ProfileData {
	public string label;
	public double time;		// seconds
	public long memory;		// bytes
	public int numCalls;
	public ProfileData() {
		time = 0;
		memory = 0;
		numCalls = 0;
	}
}

public static class Profile {

	public static bool enabled = false;
	public static int nestDepth = 0;

	static string title;
	static DateTime startTime, prevTime;
	static long startMemory, prevMemory;
	static List<ProfileData> data;

	public static void Start(string _title) {
	}

	public static void Record(string label) {
	}

	private static ProfileData Find(string label) {
		for (int i = 0; i < data.Count; i++)
			if (data[i].label == label)
				return data[i];
		return null;
	}

	public static void End() {
	}
}
