/*
 * Converts LessonTypes values to and from lower-case text, mapping unrecognised input to Unknown.
 */
using System;

namespace Impression.Persistence
{
	internal static class LessonTypeExtensions
	{
		/// <summary>
		/// Enum.ToString() with no arguments binds to the instance method, so this runs only when
		/// called as LessonTypeExtensions.ToString(value).
		/// </summary>
		public static string ToString(this LessonTypes lessonType)
		{
			switch (lessonType)
			{
				case LessonTypes.Database: return "content database"; // "Database" is a deprecated tag value.
				case LessonTypes.Invalid: return "invalid";
				case LessonTypes.Group: return "group";
				case LessonTypes.Lesson: return "lesson";
				case LessonTypes.Unknown: return "unknown";
				default: return string.Format("[lesson type {0}]", lessonType);
			}
		}

		/// <summary>
		/// The lessonType argument is not read. Input is lower-cased, both "database" and "content
		/// database" give Database, and blank or unknown text gives Unknown.
		/// </summary>
		public static LessonTypes FromString(this LessonTypes lessonType, string lessonTypeString)
		{
			if (String.IsNullOrEmpty(lessonTypeString) || String.IsNullOrEmpty(lessonTypeString.Trim())) { return LessonTypes.Unknown; }
			switch (lessonTypeString.ToLower())
			{
				case "content database": return LessonTypes.Database;
				case "database": return LessonTypes.Database;
				case "invalid": return LessonTypes.Invalid;
				case "group": return LessonTypes.Group;
				case "lesson": return LessonTypes.Lesson;
				case "unknown": return LessonTypes.Unknown;
				default: return LessonTypes.Unknown;
			}
		}
	}
}
