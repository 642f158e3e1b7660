/*
 * Stores a target ID and target type and converts them to and from XML attributes and JSON using
 * the same names, targetId and targetType. Null or empty input gives an empty pair, and the XML
 * reader also returns an empty pair when reading the element throws.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml;

namespace Impression.Persistence
{
	public class ChildElementData : ICloneable
	{
		public virtual string TargetID
		{
			get;
			set;
		}

		public virtual string TargetType
		{
			get;
			set;
		}

		public ChildElementData(string id = "", string type = "")
		{
			this.TargetID = id;
			this.TargetType = type;
		}

		public static ChildElementData FromXml(XmlElement value)
		{
			try
			{
				// A null value throws here and lands in the catch, which returns an empty pair.
				return new
				ChildElementData(value.GetAttribute("targetId"), value.GetAttribute("targetType"));
			}
			catch
			{
				return new ChildElementData("", "");
			}
		}

		public virtual object Clone()
		{
			return new ChildElementData(this.TargetID, this.TargetType);
		}

		public virtual JObject ToJson()
		{
			return new JObject
			{
				["targetId"] = this.TargetID ?? "",
				["targetType"] = this.TargetType ?? ""
			};
		}

		public virtual string ToJsonString(Newtonsoft.Json.Formatting formatting = Newtonsoft.Json.Formatting.None)
		{
			return this.ToJson().ToString(formatting);
		}

		public static ChildElementData FromJson(JObject obj)
		{
			if (obj == null)
				return new ChildElementData("", "");

			// Missing keys become empty strings, matching ToJson, which writes null properties as
			// empty strings.
			return new ChildElementData(obj.Value<string>("targetId") ?? "", obj.Value<string>("targetType") ?? "");
		}

		public static ChildElementData FromJson(string json)
		{
			if (string.IsNullOrEmpty(json))
				return new ChildElementData("", "");

			return FromJson(JObject.Parse(json));
		}
	}
}
