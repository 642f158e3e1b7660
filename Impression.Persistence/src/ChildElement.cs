/*
 * Represents a named, typed element that carries persisted properties and a string ID, and
 * converts it to and from a <ce> XML element and JSON. Each new instance gets a fresh GUID as its
 * ID. The readers overwrite that ID only when the source supplies a non-empty id, and Clone keeps
 * the ID unless a new one is passed to Clone(string). Properties are read one XML child or JSON
 * member at a time through PersistedProperty and stored under each property's own Name.
 */
using System;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Impression.Persistence
{
	public class ChildElement : PersistedPropertiesCollection, ICloneable
	{
		public ChildElement(string name = "element", string elementType = "")
			: base(name)
		{
			this.ID = Guid.NewGuid().ToString("D");
			this.ElementType = elementType;
		}

		public virtual string ID
		{
			get;
			protected internal set;
		}

		public virtual string ElementType
		{
			get;
			set;
		}

		public override object Clone()
		{
			return this.Clone(this.ID);
		}

		/// <summary>
		/// Each stored value must implement ICloneable, because the failed cast yields null and the
		/// Clone call on it then throws. The GUID set by the new element's constructor is replaced
		/// by id.
		/// </summary>
		public object Clone(string id)
		{
			ChildElement childElement = new ChildElement(this.Name);

			foreach (string key in this.props.Keys)
			{
				childElement.props.Add(key, (this.props[key] as ICloneable).Clone());
			}

			childElement.ElementType = this.ElementType;
			childElement.ID = id;

			return childElement;
		}
		public static ChildElement FromXml(string value)
		{
			if (string.IsNullOrEmpty(value))
				return new ChildElement("element", "");

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(value);

			return FromXml(doc.DocumentElement);
		}

		public static ChildElement FromXml(XmlElement value)
		{
			if (value == null)
				return new ChildElement("element", "");

			// Only a <ce> element is accepted. A missing or empty id attribute gets a new GUID in
			// 36-character hyphenated form.
			if (value.Name != "ce")
				throw new ArgumentException("Value is not a <ce> element");

			ChildElement childElement = new ChildElement(value.GetAttribute("name"));
			childElement.ID = string.IsNullOrEmpty(value.GetAttribute("id")) ? Guid.NewGuid().ToString("D") : value.GetAttribute("id");
			childElement.ElementType = value.GetAttribute("type");

			// Text, comment and other non-element nodes are skipped, and properties for which
			// PersistedProperty.FromXml returns null are left out.
			foreach (XmlNode node in value.ChildNodes)
			{
				if (node is XmlElement)
				{
					PersistedProperty p = PersistedProperty.FromXml(node as XmlElement);
					if (p != null)
						childElement.props.Add(p.Name, p);
				}
			}

			return childElement;
		}

		public override XmlElement ToXml(XmlDocument document = null, bool useEncodingValues = true)
		{
			XmlElement xmlChildElement = base.CreateXMLElement("ce", document, useEncodingValues);

			if (xmlChildElement != null)
				xmlChildElement.SetAttribute("id", this.ID);

			if (xmlChildElement != null)
				xmlChildElement.SetAttribute("type", this.ElementType);

			return xmlChildElement;
		}

		public override JObject ToJson(bool includeEncodingMetadata = false)
		{
			// Adds id, type and name on top of the base JSON, replacing any keys of those names; a
			// null Name is written as "element".
			var obj = base.ToJson(includeEncodingMetadata);
			obj["id"] = this.ID ?? "";
			obj["type"] = this.ElementType ?? "";
			obj["name"] = this.Name ?? "element";
			return obj;
		}

		public override string ToJsonString(bool includeEncodingMetadata = false, Newtonsoft.Json.Formatting formatting = Newtonsoft.Json.Formatting.None)
		{
			return this.ToJson(includeEncodingMetadata).ToString(formatting);
		}

		public static ChildElement FromJson(string json)
		{
			if (string.IsNullOrEmpty(json))
				return new ChildElement("element", "");

			return FromJson(JObject.Parse(json));
		}

		public static ChildElement FromJson(JObject obj)
		{
			if (obj == null)
				return new ChildElement("element", "");

			var ce = new ChildElement(obj.Value<string>("name") ?? "element", obj.Value<string>("type") ?? "");
			var id = obj.Value<string>("id");
			if (!string.IsNullOrEmpty(id)) ce.ID = id;

			if (obj["props"] is JObject props)
			{
				// Each member of props is passed to PersistedProperty.FromJson with its key as the
				// name, but it is stored under the Name the returned property reports.
				foreach (var kvp in props.Properties())
				{
					var p = PersistedProperty.FromJson(kvp.Name, kvp.Value as JObject);
					if (p != null)
						ce.props.Add(p.Name, p);
				}
			}

			return ce;
		}
	}
}
