/*
 * Wraps a System.Drawing.Color built from an ARGB integer, a Color, an HTML-style string or the
 * value attribute of an XML element. It writes the color out as an eight-digit hex string.
 */
using System;
using System.Drawing;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Impression.Persistence
{
	public class ColorData : ICloneable
	{
		public virtual System.Drawing.Color Color
		{
			get;
			set;
		}

		public ColorData()
		{
		}

		public ColorData(int argb)
		{
			this.Color = System.Drawing.Color.FromArgb(argb);
		}

		public ColorData(System.Drawing.Color color)
		{
			this.Color = color;
		}

		/// <summary>
		/// A missing leading # is added, so "FF0000" is parsed as "#FF0000". A null string is
		/// treated as black, and any parse failure yields ARGB 0, which is fully transparent.
		/// </summary>
		public ColorData(string htmlString = "#000000")
		{
			try
			{
				if (htmlString == null)
					htmlString = "#000000";

				this.Color = System.Drawing.ColorTranslator.FromHtml(htmlString.StartsWith("#") ? htmlString : "#" + htmlString);
			}
			catch
			{
				this.Color = System.Drawing.Color.FromArgb(0);
			}
		}

		public static ColorData FromARGB(int value)
		{
			return new ColorData(value);
		}

		public static ColorData FromColor(System.Drawing.Color value)
		{
			return new ColorData(value);
		}

		public static ColorData FromString(string value)
		{
			return new ColorData(value);
		}

		public static ColorData FromXml(XmlElement value)
		{
			try
			{
				return new ColorData(value.GetAttribute("value"));
			}
			catch
			{
				return new ColorData();
			}
		}

		public virtual string HTMLString
		{
			get
			{
				// Alpha comes first, so opaque red, ARGB 0xFFFF0000, gives "#FFFF0000".
				return "#" + this.Color.ToArgb().ToString("X8");
			}
		}

		public virtual object Clone()
		{
			return new ColorData(this.Color);
		}

		public virtual JToken ToJson()
		{
			return new JValue(this.HTMLString);
		}

		public static ColorData FromJson(JToken token)
		{
			// A missing or JSON-null token uses the parameterless constructor, which leaves Color
			// at its default value.
			if (token == null || token.Type == JTokenType.Null)
				return new ColorData();

			return new ColorData(token.Value<string>() ?? "#000000");
		}
	}
}
