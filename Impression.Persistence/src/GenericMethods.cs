using System;
using System.Globalization;
using System.Xml;

namespace Impression.Persistence
{
	internal static class GenericMethods
	{
		/// <summary>
		/// Get a new random unique ID (that is non-sequential).
		/// </summary>
		/// <returns>String representing new ID.</returns>
		public static string NewID()
		{
			return Guid.NewGuid().ToString("D");
		}
		public static XmlElement GetChildElement(XmlElement parent, string nodeName)
		{
			try
			{
				XmlElement child = parent.SelectSingleNode(nodeName) as XmlElement;

				// Exception possibilities:
				//  parent is null
				//  parent.SelectSingleNode fails on invalid nodeName

				return child;
			}
			catch { }

			return null;
		}

    public static int GetRelativePosition(XmlElement item)
    {
      if (item == null || GetParentElement(item) == null)
      {
        return -1;
      }

      int count = 1;
      foreach (XmlNode node in GetParentElement(item).ChildNodes)
      {
        if (node is XmlElement)
        {
          if (node == item)
          {
            return count;
          }
          count++;
        }
      }
      return -1;
    }

    public static XmlElement GetParentElement(XmlElement element)
    {
      return element.ParentNode as XmlElement;
    }

    public static string GetChildElementInnerText(XmlElement parent, string nodeName, string defaultValue, bool fixLineEndings)
		{
			XmlElement child = GetChildElement(parent, nodeName);

			if (child == null)
			{
				return defaultValue;
			}
			else
			{
				return GenericMethods.SafeString(child.InnerText, "", fixLineEndings);
			}
		}

		/// <summary>
		/// Replaces all occurrences of a value within a string, using the given comparison to locate them.
		/// </summary>
		/// <param name="str">The string in which to perform the operation on.</param>
		/// <param name="oldValue">The value to replace.</param>
		/// <param name="newValue">The value to substitute.</param>
		/// <param name="comparison">The parameter to ignore case or not.</param>
		/// <returns>The string with all occurrences replaced.</returns>
		public static string ReplaceAll(string str, string oldValue, string newValue, StringComparison comparison = StringComparison.CurrentCultureIgnoreCase)
		{
			if (string.IsNullOrEmpty(oldValue))
				return str;

			System.Text.StringBuilder result = new System.Text.StringBuilder();
			int previousIndex = 0;
			int index = str.IndexOf(oldValue, comparison);
			while (index != -1)
			{
				result.Append(str.Substring(previousIndex, index - previousIndex));
				result.Append(newValue);
				index += oldValue.Length;
				previousIndex = index;
				index = str.IndexOf(oldValue, index, comparison);
			}
			result.Append(str.Substring(previousIndex));
			return result.ToString();
		}

		public static bool SafeBoolean(object value, bool defaultValue = false)
		{
			try
			{
				if (value == null)
				{
					return defaultValue;
				}

				switch (value.ToString().ToLower())
				{
					case "-1":
					case "on":
					case "true":
					case "yes":
					case "1":
						return true;
					case "no":
					case "off":
					case "false":
					case "0":
						return false;
					case "":
						return defaultValue;
					default:
						return Convert.ToBoolean(value);
				}
			}
			catch
			{
				return defaultValue;
			}
		}

    public static int SafeInt(object value, int defaultValue = 0)
    {
      try
      {
        return Convert.ToInt32(value);
      }
      catch
      {
        return defaultValue;
      }
    }

    public static double SafeDouble(object value, double defaultValue = 0)
		{
			try
			{
				return Convert.ToDouble(value, CultureInfo.InvariantCulture);
			}
			catch
			{
				return defaultValue;
			}
		}

		public static string SafeString(object value, string defaultValue = "", bool fixLineEndings = false)
		{
			try
			{
				if (fixLineEndings)
				{
					System.Text.StringBuilder text = new System.Text.StringBuilder((string)value);
					text.Replace("\n", "\r\n");
					text.Replace("\r\r\n", "\r\n");
					return text.ToString();
				}
				else
					return Convert.ToString(value);
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Ensure that any standalone LF becomes a CR/LF
		/// </summary>
		/// <param name="source">Source string to fix up</param>
		/// <returns></returns>
		public static string FixLineEndings(string source)
		{
			try
			{
				System.Text.StringBuilder text = new System.Text.StringBuilder(source);
				text.Replace("\n", "\r\n");
				text.Replace("\r\r\n", "\r\n");
				return text.ToString();
			}
			catch
			{
				return source;
			}
		}

		public static DateTime SafeDate(object value, DateTime defaultValue)
		{
			try
			{
				string dateString = SafeString(value);

				// Try standard parse first
				DateTime result;
				if (DateTime.TryParse(dateString, out result))
					return result;

				// Try parsing with explicit culture
				if (DateTime.TryParse(dateString, new CultureInfo("en-US", false),
								System.Globalization.DateTimeStyles.NoCurrentDateDefault, out result))
					return result;

				// Last resort - try parsing with an exact format
				if (DateTime.TryParseExact(dateString, "ddd MMM dd HH:mm:ss yyyy",
								System.Globalization.CultureInfo.InvariantCulture,
								System.Globalization.DateTimeStyles.NoCurrentDateDefault, out result))
					return result;

				return defaultValue;
			}
			catch
			{
				return defaultValue;
			}
		}
	}
}
