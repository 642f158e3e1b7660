/*
 * Holds one font description and moves it between XML attributes, JSON and memory. Each reader
 * parses its input and passes the values to the constructor, which derives Bold and Italic from
 * the weight and style, so those flags are recomputed on every load rather than read back. Colors
 * travel as "#AARRGGBB" strings written by ToFontColorString and read by ParseFontColor. A null
 * XML element, a null JObject or a null or empty JSON string gives the default instance.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.Xml;

namespace Impression.Persistence
{
	public class FontData : ICloneable
	{
		/// <summary>
		/// See http://www.w3.org/TR/2001/WD-CSS21-XSL11-20010629/fonts.html#FamilyValue
		/// </summary>
		public virtual string FamilyName { get; set; }
		public virtual double EmSize { get; set; }
		public virtual bool Bold { get; set; }
		public virtual bool Italic { get; set; }
		public virtual bool Underline { get; set; }		
		public virtual FontWeights FontWeight { get; set; }	
		public virtual FontStyles FontStyle { get; set; }	
		public virtual FontStretches FontStretch { get; set; }
		public virtual Color FontColor { get; set; }

		/// <summary>
		/// Bold becomes true from DemiBold (600) upward, so SemiBold, Bold and heavier set it while
		/// Medium (500) does not; Italic is true for both Oblique and Italic.
		/// </summary>
		public FontData
			(string familyName = "Arial", 
			double emSize = 14, 
			FontWeights fontWeight = FontWeights.Regular, 
			FontStyles fontStyle = FontStyles.Normal, 
			FontStretches fontStretch = FontStretches.Normal, 
			Color? fontColor = null,
			bool underline = false)
		{
			FamilyName = familyName;
			EmSize = emSize;
			FontWeight = fontWeight;
			FontStyle = fontStyle;
			FontStretch = fontStretch;
			FontColor = fontColor ?? Color.Black;
			Bold = fontWeight >= FontWeights.DemiBold;
			Italic = fontStyle != FontStyles.Normal;
			Underline = underline;
		}

		/// <summary>
		/// A fontWeight that names a FontWeights member, or gives its number such as "700", takes
		/// priority; otherwise bold="yes", "on", "true" or "1" maps to Bold and anything else to
		/// Regular, and italic is handled the same way against fontStyle. A missing familyName
		/// gives Courier New. A missing emSize reaches SafeDouble as empty text, which fails to
		/// convert and yields 14. Any exception, including one from a null element, returns the
		/// default Arial 14 instance.
		/// </summary>
		public static FontData FromXml(XmlElement value)
		{
			try
			{
				FontWeights fontWeight;
				FontStyles fontStyle;
				FontStretches fontStretch;

				return new FontData
				(
					value.HasAttribute("familyName") ? value.GetAttribute("familyName") : "Courier New",
					GenericMethods.SafeDouble(value.GetAttribute("emSize"), 14),
					(value.GetAttribute("fontWeight") != null && Enum.TryParse(value.GetAttribute("fontWeight"), out fontWeight)) ? fontWeight :
					(value.GetAttribute("bold") != null && GenericMethods.SafeBoolean(value.GetAttribute("bold"))) ? FontWeights.Bold : FontWeights.Regular,
					(value.GetAttribute("fontStyle") != null && Enum.TryParse(value.GetAttribute("fontStyle"), out fontStyle)) ? fontStyle :
					(value.GetAttribute("italic") != null && GenericMethods.SafeBoolean(value.GetAttribute("italic"))) ? FontStyles.Italic : FontStyles.Normal,
					(value.GetAttribute("fontStretch") != null && Enum.TryParse(value.GetAttribute("fontStretch"), out fontStretch)) ? fontStretch : FontStretches.Normal,
					ParseFontColor(value.GetAttribute("fontColor")),
					GenericMethods.SafeBoolean(value.GetAttribute("underline"))
				);

			}
			catch
			{
				return new FontData();
			}
		}

		#region Cloneable

		/// <summary>
		/// Make a complete copy of the current object.
		/// </summary>
		/// <returns>A FontData with all its properties identical to the current FontData.</returns>
		public virtual object Clone()
		{
			// copy all properties to a new object and return
			return new FontData(FamilyName, EmSize, FontWeight, FontStyle, FontStretch, FontColor, Underline) { Bold = Bold, Italic = Italic };
		}


		#endregion // Cloneable

		#region JSON Methods

		/// <summary>
		/// The derived bold and italic flags are written next to the weight and style names, but
		/// FromJson ignores them and rebuilds both from fontWeight and fontStyle.
		/// </summary>
		public virtual JObject ToJson()
		{
			return new JObject
			{
				["familyName"] = FamilyName ?? "",
				["emSize"] = EmSize,
				["fontWeight"] = FontWeight.ToString(),
				["fontStyle"] = FontStyle.ToString(),
				["fontStretch"] = FontStretch.ToString(),
				["fontColor"] = ToFontColorString(FontColor),
				["bold"] = Bold,
				["italic"] = Italic,
				["underline"] = Underline
			};
		}

		public virtual string ToJsonString(Newtonsoft.Json.Formatting formatting = Newtonsoft.Json.Formatting.None)
		{
			return ToJson().ToString(formatting);
		}

		/// <summary>
		/// Missing keys fall back to Arial, size 14 and no underline, and a missing or empty
		/// fontWeight, fontStyle or fontStretch leaves Regular, Normal and Normal.
		/// </summary>
		public static FontData FromJson(JObject obj)
		{
			if (obj == null)
				return new FontData();

			string familyName = obj.Value<string>("familyName") ?? "Arial";
			double emSize = obj.Value<double?>("emSize") ?? 14;

			FontWeights fontWeight = FontWeights.Regular;
			FontStyles fontStyle = FontStyles.Normal;
			FontStretches fontStretch = FontStretches.Normal;

			string weightStr = obj.Value<string>("fontWeight");
			if (!string.IsNullOrEmpty(weightStr))
			{
				Enum.TryParse(weightStr, out fontWeight);
			}

			string styleStr = obj.Value<string>("fontStyle");
			if (!string.IsNullOrEmpty(styleStr))
			{
				Enum.TryParse(styleStr, out fontStyle);
			}

			string stretchStr = obj.Value<string>("fontStretch");
			if (!string.IsNullOrEmpty(stretchStr))
			{
				Enum.TryParse(stretchStr, out fontStretch);
			}
			Color fontColor = ParseFontColor(obj.Value<string>("fontColor"));

			bool underline = obj.Value<bool?>("underline") ?? false;

			return new FontData(familyName, emSize, fontWeight, fontStyle, fontStretch, fontColor, underline);
		}

		public static FontData FromJson(string json)
		{
			if (string.IsNullOrEmpty(json))
				return new FontData();

			return FromJson(JObject.Parse(json));
		}




		#endregion // JSON Methods


		#region helper methods

		/// <summary>
		/// A leading "#" or "0x" is stripped and the rest is read as a 32-bit hex ARGB value, so
		/// "#FF000000" gives -16777216, opaque black. Six digits such as "FF0000" leave alpha at 0.
		/// Empty or non-hex text gives black.
		/// </summary>
		private static Color ParseFontColor(string colorStr)
		{
			if (string.IsNullOrEmpty(colorStr)) return Color.Black;

			// Handle "#FF000000" format
			colorStr = colorStr.Trim();
			if (colorStr.StartsWith("#")) colorStr = colorStr.Substring(1);

			// Handle "0xFF000000" format
			if (colorStr.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) colorStr = colorStr.Substring(2);

			int argb;
			if (int.TryParse(colorStr, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out argb))
			{
				return Color.FromArgb(argb);
			}

			return Color.Black;
		}

		/// <summary>
		/// Color.Red becomes "#FFFF0000"; reading that back gives a color with the same ARGB value
		/// but no known-color name.
		/// </summary>
		public static string ToFontColorString(Color color)
		{
			return "#" + color.ToArgb().ToString("X8");
		}

		#endregion

		#region subclasses

		/// <summary>
		/// Declared from narrowest to widest, so the implicit values 0 to 9 keep that order.
		/// </summary>
		public enum FontStretches
		{
			UltraCondensed,
			ExtraCondensed,
			Condensed,
			SemiCondensed,
			Normal,
			Medium,
			SemiExpanded,
			Expanded,
			ExtraExpanded,
			UltraExpanded
		}

		public enum FontStyles
		{
			Normal,
			Oblique,
			Italic
		}

		/// <summary>
		/// Values follow the 100 to 900 weight scale. Synonyms sit one apart, so each keeps its own
		/// name in ToString and Enum.TryParse, and the constructor's DemiBold test still counts
		/// SemiBold as bold.
		/// </summary>
		public enum FontWeights
		{
			Thin = 100,
			ExtraLight = 200, UltraLight = 201,
			Light = 300,
			Normal = 400,
			Regular = 401,
			Medium = 500,
			DemiBold = 600, SemiBold = 601,
			Bold = 700,
			ExtraBold = 800, UltraBold = 801,
			Black = 900,
			Heavy = 901,
			ExtraBlack = 950, UltraBlack = 951
		}

		#endregion // subclasses

	}
}
