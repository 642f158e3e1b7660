/*
 * Describes a jump target as a start point, an optional end point and a map name, and converts it
 * to and from XML and JSON. An empty map name means the current map, and "_default" means the
 * collection's default map.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml;

namespace Impression.Persistence
{
	public class LocationData : ICloneable
	{
		public virtual string StartPoint { get; set; }
		public virtual string EndPoint { get; set; }
		public virtual string MapName { get; set; }

		public LocationData(string startPoint = "", string endPoint = "", string mapName = "")
		{
			this.StartPoint = startPoint;
			this.EndPoint = endPoint;
			this.MapName = mapName;
		}

		public virtual string JumpPoint
		{
			// Falls back to EndPoint when StartPoint is empty, so IsEmpty is true only when both
			// are empty.
			get { if (!String.IsNullOrEmpty(StartPoint)) { return StartPoint; } return EndPoint; }
		}

		public virtual bool IsEmpty
		{
			get { return String.IsNullOrEmpty(JumpPoint); }
		}
		public virtual bool IsRange
		{
			// Both ends must be set and must differ; from "a" to "a" counts as a single point, not
			// a range.
			get { return (!String.IsNullOrEmpty(StartPoint)) && (!String.IsNullOrEmpty(EndPoint)) && (StartPoint != EndPoint); }
		}
		public virtual bool IsRelativeLocation
		{
			get { return RelativeLocations.IsRelativeLocation(StartPoint) || RelativeLocations.IsRelativeLocation(EndPoint); }
		}
		public virtual bool UseCurrentMap
		{
			get { return string.IsNullOrEmpty(MapName); }
		}
		public virtual bool UseDefaultMap
		{
			get { return MapName == "_default"; }
		}


		public virtual LocationData ResolveLocation(LessonMap map, string currentSBID)
		{
			// Without a map, a copy is returned so the caller never shares this instance.
			if (map != null) { return map.ResolveLocation(this, currentSBID); }
			else { return this.Clone() as LocationData; }
		}

		public static LocationData FromXml(XmlElement value)
		{
			// Missing attributes become empty strings; a null element throws inside the try block
			// and yields an empty location.
			try { return new LocationData(value.GetAttribute("from"), value.GetAttribute("to"), value.GetAttribute("map")); }
			catch { return new LocationData(); }
		}

		public virtual object Clone() { return new LocationData(StartPoint, EndPoint, MapName); }

		public virtual JObject ToJson()
		{
			// Nulls are written as "", so a round trip gives empty strings rather than nulls.
			return new JObject
			{
				["from"] = StartPoint ?? "",
				["to"] = EndPoint ?? "",
				["map"] = MapName ?? ""
			};
		}
		public virtual string ToJsonString(Newtonsoft.Json.Formatting formatting = Newtonsoft.Json.Formatting.None) { return ToJson().ToString(formatting); }

		public static LocationData FromJson(JObject obj)
		{
			if (obj == null) { return new LocationData(); }
			return new LocationData(
				obj.Value<string>("from") ?? "",
				obj.Value<string>("to") ?? "",
				obj.Value<string>("map") ?? ""
			);
		}
		public static LocationData FromJson(string json)
		{
			if (String.IsNullOrEmpty(json)) { return new LocationData(); }
			// Malformed JSON makes JObject.Parse throw, and it is not caught here.
			return FromJson(JObject.Parse(json));
		}
	}
}
