/*
 * Holds one asset's filename, description, source and media playback options, and converts them to
 * and from XML and JSON. The readers fall back to defaults when pieces are missing: absent JSON
 * keys and unparsable XML attributes become empty strings, false or zero. The constructor also
 * replaces a null MediaOptions with a new one. ToJson and FromJson use the same key names,
 * including the nested "media" object, so FromJson can read back what ToJson writes.
 */
using System;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Impression.Persistence
{
	public class AssetData : ICloneable
	{
		public virtual string Filename
		{
			get;
			set;
		}

		public virtual string Description
		{
			get;
			set;
		}

		public virtual string Source
		{
			get;
			set;
		}

		public virtual MediaOptions MediaOptions
		{
			get;
			set;
		}

		/// <summary>
		/// A null mediaOptions is replaced with a new instance, so an object built here always
		/// starts with a non-null MediaOptions.
		/// </summary>
		public AssetData(string filename = "", string description = "", string source = "", MediaOptions mediaOptions = null)
		{
			this.Filename = filename;
			this.Description = description;
			this.Source = source;
			this.MediaOptions = mediaOptions ?? new MediaOptions();
		}

		/// <summary>
		/// Any exception inside the try is swallowed, including one caused by a null value. Fields
		/// read before the failure keep their values, so a failure part-way through returns a
		/// partly filled AssetData instead of an error.
		/// </summary>
		public static AssetData FromXml(XmlElement value)
		{
			string filename = "";
			string description = "";
			string source = "";
			MediaOptions mediaOptions = new MediaOptions();

			try
			{
				filename = value.GetAttribute("filename");

				description = GenericMethods.GetChildElementInnerText(value, "description", "", true);
				source = GenericMethods.GetChildElementInnerText(value, "source", "", true);

				XmlElement mediaElement = GenericMethods.GetChildElement(value, "media");

				if (mediaElement != null)
				{
					// Each flag and size falls back when its attribute is missing or cannot be
					// parsed: autoplay="yes" gives false and width="abc" gives 0.
					mediaOptions = new MediaOptions()
					{
						CaptionsFile = mediaElement.GetAttribute("captionsFile") ?? "",
						AutoPlay = bool.TryParse(mediaElement.GetAttribute("autoplay"), out bool autoPlay) ? autoPlay : false,
						Loop = bool.TryParse(mediaElement.GetAttribute("loop"), out bool loop) ? loop : false,
						Width = int.TryParse(mediaElement.GetAttribute("width"), out int width) ? width : 0,
						Height = int.TryParse(mediaElement.GetAttribute("height"), out int height) ? height : 0
					};
				}
				else
				{
					//  no media element
					mediaOptions = new MediaOptions();
				}
			}
			catch { }

			return new AssetData(filename, description, source, mediaOptions);
		}

		public virtual object Clone()
		{
			// The strings are passed by reference and MediaOptions is cloned; if MediaOptions is
			// null, the constructor supplies a new one.
			return new AssetData(this.Filename, this.Description, this.Source, ((this.MediaOptions == null) ? null : this.MediaOptions.Clone() as MediaOptions));
		}

		public virtual JObject ToJson()
		{
			var objAssetData = new JObject
			{
				["filename"] = Filename ?? "",
				["description"] = Description ?? "",
				["source"] = Source ?? ""
			};

			// The media object is written only when MediaOptions is non-null. If it is absent,
			// FromJson restores the default MediaOptions.
			if (MediaOptions != null)
			{
				objAssetData["media"] = new JObject
				{
					["captionsFile"] = MediaOptions.CaptionsFile ?? "",
					["autoplay"] = MediaOptions.AutoPlay,
					["loop"] = MediaOptions.Loop,
					["width"] = MediaOptions.Width,
					["height"] = MediaOptions.Height
				};
			}

			return objAssetData;
		}

		public virtual string ToJsonString(Newtonsoft.Json.Formatting formatting = Newtonsoft.Json.Formatting.None)
		{
			return this.ToJson().ToString(formatting);
		}

		public static AssetData FromJson(JObject obj)
		{
			if (obj == null)
				return new AssetData("", "", "", null);

			var filename = obj.Value<string>("filename") ?? "";
			var description = obj.Value<string>("description") ?? "";
			var source = obj.Value<string>("source") ?? "";

			MediaOptions mediaOptions = new MediaOptions();

			if (obj["media"] is JObject mediaElement)
			{
				mediaOptions.CaptionsFile = mediaElement.Value<string>("captionsFile") ?? "";
				mediaOptions.AutoPlay = mediaElement.Value<bool?>("autoplay") ?? false;
				mediaOptions.Loop = mediaElement.Value<bool?>("loop") ?? false;
				mediaOptions.Width = mediaElement.Value<int?>("width") ?? 0;
				mediaOptions.Height = mediaElement.Value<int?>("height") ?? 0;
			}

			return new AssetData(filename, description, source, mediaOptions);
		}

		public static AssetData FromJson(string json)
		{
			if (string.IsNullOrEmpty(json))
				return new AssetData("", "", "", null);

			return FromJson(JObject.Parse(json));
		}
	}
}
