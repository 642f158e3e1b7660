/*
 * Keeps an ordered list of lesson maps with an optional default, and routes location lookups to
 * one of those maps. Add and Insert move a map that is already listed rather than listing it
 * twice, and every removal path clears the default if it held the removed map. All the
 * ResolveLocation and GetMapFromLocation overloads narrow to a storyboard ID and a LessonMap, pick
 * a map through GetLocationMap, and delegate to that map. Clone and the XML and JSON readers
 * rebuild collections through Add and the DefaultMap setter, so a restored default is also in the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Impression.Persistence
{
	public class LessonMapCollection : IEnumerable<LessonMap>, ICloneable
	{
		/// <summary>
		/// Explicit default only; when null, the DefaultMap getter falls back to the first map in
		/// the list.
		/// </summary>
		protected LessonMap defaultMap;
		protected List<LessonMap> mapList = new List<LessonMap>();

		public LessonMapCollection() { }

		public virtual void Add(LessonMap map)
		{
			if (map != null)
			{
				// Removing first makes re-adding a listed map move it to the end. Because Remove
				// also clears the default, re-adding the default map leaves no explicit default.
				if (this.Contains(map)) { Remove(map); }
				mapList.Add(map);
			}
		}

		public virtual void Insert(LessonMap map, int index)
		{
			if (map == null) { return; }
			if (index < 0) { index = 0; }
			// Removal happens before the bounds check, so Length is measured without the map: with
			// [A,B,C], Insert(C, 2) removes C, Length becomes 2, and C is appended back at index
			// 2.
			if (this.Contains(map)) { Remove(map); }
			if (index >= Length) { Add(map); return; }
			mapList.Insert(index, map);
		}

		/// <summary>
		/// An unknown name gives -1, which RemoveAt ignores.
		/// </summary>
		public virtual void Remove(string mapName) { RemoveAt(this.IndexOf(mapName)); }
		public virtual void Remove(LessonMap map) { try { mapList.Remove(map); if (defaultMap == map) { defaultMap = null; } } catch { } }
		protected virtual void RemoveAt(int index)
		{
			if (index < 0 || index >= mapList.Count) { return; }
			if (IndexOf(defaultMap) == index) { defaultMap = null; }
			mapList.RemoveAt(index);
		}
		public virtual void Clear() { mapList.Clear(); defaultMap = null; }

		public virtual LessonMap DefaultMap
		{
			// Because of the fallback to the first map, this returns null only while the
			// collection is empty and no explicit default is set.
			get { if (defaultMap == null) { if (Length <= 0) { return null; } else { return mapList[0]; } } return defaultMap; }
			// Assigning a map that is not listed appends it before making it the default.
			set { if (value == null) { defaultMap = null; return; } if (!this.Contains(value)) { Add(value); } defaultMap = value; }
		}

		public virtual string DefaultMapName
		{
			get { if (DefaultMap == null) { return ""; } return DefaultMap.Name ?? ""; }
			// A name that matches no map makes the indexer return null, which clears the default.
			set { if (string.IsNullOrEmpty(value)) { DefaultMap = null; return; } DefaultMap = this[value]; }
		}

		public virtual bool Contains(LessonMap map) { return mapList.Contains(map); }
		public virtual bool Contains(string mapName) { return IndexOf(mapName) >= 0; }
		public virtual int IndexOf(LessonMap map) { return mapList.IndexOf(map); }
		public virtual int IndexOf(string mapName)
		{
			// Names are compared with ordinal string equality, and the first match wins when names
			// repeat.
			foreach (LessonMap m in mapList) { if (m.Name == mapName) { return mapList.IndexOf(m); } }
			return -1;
		}

		/// <summary>
		/// An out-of-range index returns null instead of throwing.
		/// </summary>
		public virtual LessonMap this[int index] { get { try { return mapList[index]; } catch { return null; } } }
		public virtual LessonMap this[string mapName] { get { foreach (LessonMap m in mapList) { if (m.Name == mapName) { return m; } } return null; } }
		public virtual int Length { get { return mapList.Count; } }

		IEnumerator<LessonMap> IEnumerable<LessonMap>.GetEnumerator() { return mapList.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return mapList.GetEnumerator(); }


		public virtual LocationData ResolveLocation(LocationData location, Storyboard currentStoryboard, string currentMap) { return ResolveLocation(location, GetSBID(currentStoryboard), this[currentMap]); }
		public virtual LocationData ResolveLocation(LocationData location, Storyboard currentStoryboard, LessonMap currentMap) { return ResolveLocation(location, GetSBID(currentStoryboard), currentMap); }
		public virtual LocationData ResolveLocation(LocationData location, string currentStoryboard, string currentMap) { return ResolveLocation(location, currentStoryboard, this[currentMap]); }
		public virtual LocationData ResolveLocation(LocationData location, string currentStoryboard, LessonMap currentMap)
		{
			// A null location yields an empty location rather than null.
			if (location == null) { return new LocationData("", "", ""); }
			LessonMap l = GetLocationMap(location, currentMap);
			// With no map to resolve against, a copy is returned so the caller never shares the
			// input instance.
			if (l == null) { return (LocationData)location.Clone(); }
			return l.ResolveLocation(location, currentStoryboard);
		}

		public virtual LessonMap GetMapFromLocation(LocationData location, Storyboard currentStoryboard, string currentMap) { return GetMapFromLocation(location, GetSBID(currentStoryboard), this[currentMap]); }
		public virtual LessonMap GetMapFromLocation(LocationData location, Storyboard currentStoryboard, LessonMap currentMap) { return GetMapFromLocation(location, GetSBID(currentStoryboard), currentMap); }
		public virtual LessonMap GetMapFromLocation(LocationData location, string currentStoryboard, string currentMap) { return GetMapFromLocation(location, currentStoryboard, this[currentMap]); }
		public virtual LessonMap GetMapFromLocation(LocationData location, string currentStoryboard, LessonMap currentMap)
		{
			if (location == null) { return new LessonMap(); }
			LessonMap l = GetLocationMap(location, currentMap);
			if (l == null) { return new LessonMap(); }
			return l.GetMapFromLocation(location, currentStoryboard);
		}

		protected virtual string GetSBID(Storyboard sb) { if (sb != null) { return sb.SBID; } return ""; }

		/// <summary>
		/// The precedence depends on the location's map name. An empty name tries the current map,
		/// then the default. "_default" tries the default, then the current map. Any other name
		/// tries that map, then the default, then the current map. A named map that is missing
		/// falls back silently. Because the DefaultMap getter falls back to the first map,
		/// currentMap is reached after the default only when the collection is empty.
		/// </summary>
		protected virtual LessonMap GetLocationMap(LocationData location, LessonMap currentMap)
		{
			// No location map, no go
			if (location == null) { return null; }

			// Make sure you're using the right map
			if (location.UseCurrentMap)
			{
				if (currentMap != null) { return currentMap; }
				if (this.DefaultMap != null) { return this.DefaultMap; }
				return null;
			}
			else if (location.UseDefaultMap)
			{
				if (this.DefaultMap != null) { return this.DefaultMap; }
				if (currentMap != null) { return currentMap; }
				return null;
			}
			else
			{
				if (this.Contains(location.MapName)) { return this[location.MapName]; }
				if (this.DefaultMap != null) { return this.DefaultMap; }
				if (currentMap != null) { return currentMap; }
				return null;
			}
		}


		public virtual object Clone() { return Clone(true); }
		public virtual LessonMapCollection Clone(bool deep)
		{
			LessonMapCollection col = new LessonMapCollection();
			if (deep)
			{
				foreach (LessonMap map in mapList)
				{
					// The comparison is against the field, not the getter, so a collection with
					// only an implicit default gives a clone with none. The cloned default joins
					// through the setter and keeps its place in the order.
					if (map == defaultMap) { col.DefaultMap = (LessonMap)map.Clone(); }
					else { col.Add((LessonMap)map.Clone()); }
				}
			}
			else
			{
				foreach (LessonMap map in mapList) { col.Add(map); }
				// The getter is used here, so an implicit default (the first map) becomes an
				// explicit default in the shallow copy.
				col.DefaultMap = this.DefaultMap;
			}
			return col;
		}

		public static LessonMapCollection FromXml(string value)
		{
			if (string.IsNullOrEmpty(value)) { return new LessonMapCollection(); }
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(value);
			return FromXml(doc.DocumentElement);
		}
		public static LessonMapCollection FromXml(XmlElement value)
		{
			if (value == null) { return new LessonMapCollection(); }
			// Only direct child elements named "map" are read; other nodes are skipped.
			if (value.Name != "maps") { throw new ArgumentException("Value is not a <maps> element"); }
			LessonMapCollection col = new LessonMapCollection();
			for (int i = 0; i < value.ChildNodes.Count; i++)
			{
				if (value.ChildNodes[i] is XmlElement && value.ChildNodes[i].Name == "map") { col.Add(LessonMap.FromXml((XmlElement)value.ChildNodes[i])); }
			}
			string def = value.GetAttribute("default");
			// The default is resolved after all maps are loaded; a name that matches none leaves
			// no explicit default.
			if (!string.IsNullOrEmpty(def)) { col.DefaultMap = col[def]; }
			return col;
		}

		public virtual string ToXmlString() { return this.ToXml(new XmlDocument()).OuterXml; }
		public virtual XmlElement ToXml(XmlDocument document = null)
		{
			if (document == null) { document = new XmlDocument(); }
			// PreserveWhitespace is set on whatever document the caller passes in.
			document.PreserveWhitespace = true;
			XmlElement element = document.CreateElement("maps");
			for (int i = 0; i < this.Length; i++) { element.AppendChild(this[i].ToXml(document)); }
			// Through the getter's fallback, the first map's name is written as the default even
			// when none was set explicitly.
			if (DefaultMap != null) { element.SetAttribute("default", DefaultMap.Name); }
			return element;
		}

		public virtual string ToJsonString(Newtonsoft.Json.Formatting formatting = Newtonsoft.Json.Formatting.None) { return ToJson().ToString(formatting); }
		public virtual JObject ToJson()
		{
			JObject json = new JObject();
			// The "default" key is always written, as an empty string when the collection is
			// empty.
			if (!String.IsNullOrEmpty(DefaultMapName)) { json["default"] = DefaultMapName; }
			else { json["default"] = ""; }
			JArray array = new JArray();
			for (int i = 0; i < Length; i++)
			{
				LessonMap m = this[i];
				if (m != null) { array.Add(m.ToJson()); }
			}
			json["maps"] = array;
			return json;
		}

		public static LessonMapCollection FromJson(string json)
		{
			if (string.IsNullOrWhiteSpace(json)) { return new LessonMapCollection(); }
			// JObject.Parse throws on malformed JSON or on a root that is not an object.
			return FromJson(JObject.Parse(json));
		}
		public static LessonMapCollection FromJson(JObject obj)
		{
			if (obj == null) { return new LessonMapCollection(); }
			LessonMapCollection col = new LessonMapCollection();

			string def = obj.Value<string>("default") ?? "";
			JArray array = obj["maps"] as JArray;
			if (array != null)
			{
				foreach (JToken item in array)
				{
					JObject mapObj = item as JObject;
					if (mapObj != null)
					{
						// Entries that are not objects, or that fail to parse, are skipped, so one
						// bad map does not stop the load.
						try { col.Add(LessonMap.FromJson(mapObj)); }
						catch { }
					}
				}
			}
			if (!String.IsNullOrEmpty(def)) { try { col.DefaultMap = col[def]; } catch { } }
			return col;
		}
	}
}
