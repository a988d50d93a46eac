/*
 * Turns free-text side and inclusion keywords into enum values by substring matching and adds
 * equality helpers for those enums. MeasurementType holds which walls, openings and other elements
 * count toward an area, and on which side they are measured.
 */
using System;
using System.Collections.Generic;

namespace Walkthrough2D.AreaModule
{
	public static class AreaModuleExtension
	{
		static Dictionary<string, SideType> sideMap = new Dictionary<string, SideType>()
		{
			{ "dominant", SideType.DOMINANT },
			{ "inside", SideType.INSIDE },
			{ "middle", SideType.MIDDLE },
			{ "outside", SideType.OUTSIDE },
        };

		/// <summary>
		/// Several keys share a value: "middle" and "outside" count as INCLUDE, while "inside"
		/// counts as EXCLUDE.
		/// </summary>
		public static Dictionary<string, Inclusion> inclusionMap = new Dictionary<string, Inclusion>()
		{
			{ "include", Inclusion.INCLUDE },
			{ "middle", Inclusion.INCLUDE },
			{ "outside", Inclusion.INCLUDE },

			{ "excludeua", Inclusion.EXCLUDE_UNUSABLE },
			{ "excludeunusablearea", Inclusion.EXCLUDE_UNUSABLE },

			{ "inside", Inclusion.EXCLUDE },
			{ "exclude", Inclusion.EXCLUDE },

        };

		public static SideType GetSideType(this string text)
		{
			return GetEnumType<SideType>(sideMap, text);
		}

		public static Inclusion GetIncludeType(this string text)
		{
			return GetEnumType<Inclusion>(inclusionMap, text);
		}

		/// <summary>
		/// Lower-cases the text and returns the value of the first key it contains; null, empty or
		/// unmatched text gives default(T), the enum's zero value. Keys overlap as substrings
		/// ("excludeua" and "excludeunusablearea" both contain "exclude"), so the result depends on
		/// which key the dictionary enumerates first.
		/// </summary>
		static T GetEnumType<T>(Dictionary<string, T> map, string text) where T : Enum
		{
			if (string.IsNullOrEmpty(text))
			{
				return default(T);
			}

			text = text.ToLower();
			foreach (var item in map)
			{
				if (text.Contains(item.Key))
				{
					return item.Value;
				}
			}

			return default(T);
		}
	}

	public static class MeasurementTypeExtension
	{
		public static bool IsSideType(this SideType sideType, SideType condition)
		{
			return sideType == condition;
		}

		public static bool IsIncluded(this Inclusion inclusion, Inclusion condition)
		{
			return inclusion == condition;
		}
	}

	public class MeasurementType
	{
		/// <summary>
		/// Walls start included and doors, windows, stairs, columns and low head height excluded;
		/// the SideType fields start at their enum's zero value.
		/// </summary>
		public Inclusion includedWalls = Inclusion.INCLUDE;
		public SideType perimeterWalls;
		public Inclusion includedDoors = Inclusion.EXCLUDE;
		public SideType perimeterDoors;
		public Inclusion includedWindow = Inclusion.EXCLUDE;
		public SideType perimeterWindows;

		public Inclusion stairs = Inclusion.EXCLUDE;
		public Inclusion columns = Inclusion.EXCLUDE;
		public Inclusion windows = Inclusion.EXCLUDE;
		public Inclusion lowHeadHeight = Inclusion.EXCLUDE;
		public string name;
	}
}
