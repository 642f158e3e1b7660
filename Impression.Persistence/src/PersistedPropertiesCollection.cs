/*
 * Stores named values, matched regardless of case, each wrapped in a PersistedProperty that
 * carries its type and an encoding tag, and converts the set to and from XML and JSON. Every
 * setter goes through AddProperty, which replaces any entry with the same name. Typed getters go
 * through GetPropertyValue and return the caller's default when the name is missing or the stored
 * property does not accept the requested type. XML output writes the unencoded properties before
 * the encoded ones, and both FromXml and FromJson let a later duplicate name overwrite an earlier
 * one.
 */
using Newtonsoft.Json.Linq;

using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Text;

namespace Impression.Persistence
{
	public class PersistedPropertiesCollection: ICloneable
	{
		/// <summary>
		/// Static, so one value is shared by every collection; Browsable(false) keeps it out of
		/// designer property grids.
		/// </summary>
		[Browsable(false)]
		public static EncodingBiasTypes EncodingBias { get; set; }

		/// <summary>
		/// Keys compare with the current culture and ignore case, so "Width" and "width" are one
		/// entry. Sorted order sets the order of PropertyNames and of the XML and JSON output. Only
		/// PersistedProperty instances are stored here, and GetProperty relies on that when it
		/// casts.
		/// </summary>
		protected internal SortedDictionary<string, object> props = new SortedDictionary<string, object>(StringComparer.CurrentCultureIgnoreCase);

		public PersistedPropertiesCollection(string name = "properties")
		{
			Name = name;
		}

		public virtual string Name { get; set; }
		public virtual int Length { get { return props.Count; } }

		public virtual bool Contains(string propertyName)
		{
			return props.ContainsKey(propertyName);
		}

		public virtual void Remove(string propertyName)
		{
			if (Contains(propertyName))
			{
				props.Remove(propertyName);
			}
		}

		public virtual void Clear()
		{
			props.Clear();
		}

		/// <summary>
		/// Returns the dictionary's live key view, so adding or removing entries while enumerating
		/// it throws.
		/// </summary>
		public ICollection<string> PropertyNames
		{
			get { return props.Keys; }
		}

		/// <summary>
		/// Reading a missing name yields null. Assigning null removes the entry. Any other value is
		/// stored with its runtime type and no encoding, for example this["w"] = 5 stores an int.
		/// </summary>
		public virtual object this[string propertyName]
		{
			get
			{
				return GetValue(propertyName);
			}
			set
			{
				if (value == null)
				{
					Remove(propertyName);
				}
				else
				{
					AddProperty(new PersistedProperty(propertyName, value, value.GetType(), EncodingTypes.None));
				}
			}
		}

		#region External XML Encoding Support

		/// <summary>
		/// A missing name reports None, so an absent property and an unencoded one look the same
		/// here.
		/// </summary>
		public virtual EncodingTypes GetEncodingType(string propertyName)
		{
			if (Contains(propertyName))
			{
				return GetProperty(propertyName).EncodingType;
			}

			return EncodingTypes.None;
		}

		/// <summary>
		/// Does nothing for a missing name, so the value must be set before its encoding type.
		/// </summary>
		public virtual void SetEncodingType(string propertyName, EncodingTypes encodingType)
		{
			if (Contains(propertyName))
			{
				GetProperty(propertyName).EncodingType = encodingType;
			}
		}

		#endregion

		#region Get

		public virtual object GetValue(string propertyName)
		{
			if (!Contains(propertyName))
			{
				return null;
			}

			return GetProperty(propertyName).Value;
		}

		/// <summary>
		/// The default's runtime type becomes the requested type. For example, GetValue("w", 0)
		/// asks for an int, and a stored string "5" gives back 0. A null default falls back to the
		/// untyped lookup.
		/// </summary>
		public virtual object GetValue(string propertyName, object defaultValue)
		{
			if (defaultValue == null)
			{
				return GetValue(propertyName);
			}

			return GetPropertyValue(propertyName, defaultValue, defaultValue.GetType());
		}

		public virtual bool GetBoolean(string propertyName, bool defaultValue)
		{
			return (bool)GetPropertyValue(propertyName, defaultValue, typeof(bool));
		}

		/// <summary>
		/// Returns defaultValue when the name is missing or the stored property rejects int.
		/// </summary>
		public virtual int GetInt(string propertyName, int defaultValue)
		{
			return (int)GetPropertyValue(propertyName, defaultValue, typeof(int));
		}

		public virtual double GetDouble(string propertyName, double defaultValue)
		{
			return (double)GetPropertyValue(propertyName, defaultValue, typeof(double));
		}

		/// <summary>
		/// Checks double before int, so a property that accepts both is read as a double. One that
		/// accepts only int, such as a stored 3, is widened to 3.0. Anything else returns
		/// defaultValue.
		/// </summary>
		public virtual double GetNumber(string propertyName, double defaultValue)
		{
			PersistedProperty prop = GetProperty(propertyName);

			if (prop == null)
			{
				return defaultValue;
			}

			if (prop.IsAssignableFrom(typeof(double)))
			{
				return (double)prop.Value;
			}

			if (prop.IsAssignableFrom(typeof(int)))
			{
				return (int)prop.Value;
			}

			return defaultValue;
		}

		/// <summary>
		/// SetString removes empty strings, so reading one back returns defaultValue.
		/// </summary>
		public virtual string GetString(string propertyName, string defaultValue)
		{
			return (string)GetPropertyValue(propertyName, defaultValue, typeof(string));
		}

		public virtual DateTime GetDate(string propertyName, DateTime defaultValue)
		{
			return (DateTime)GetPropertyValue(propertyName, defaultValue, typeof(DateTime));
		}

		public virtual Rectangle GetRectangle(string propertyName, Rectangle defaultValue)
		{
			return (Rectangle)GetPropertyValue(propertyName, defaultValue, typeof(Rectangle));
		}

		public virtual AssetData GetAsset(string propertyName, AssetData defaultValue)
		{
			return (AssetData)GetPropertyValue(propertyName, defaultValue, typeof(AssetData));
		}

		public virtual PackageData GetPackage(string propertyName, PackageData defaultValue)
		{
			return (PackageData)GetPropertyValue(propertyName, defaultValue, typeof(PackageData));
		}

		public virtual ColorData GetColor(string propertyName, ColorData defaultValue)
		{
			return (ColorData)GetPropertyValue(propertyName, defaultValue, typeof(ColorData));
		}

		public virtual FontData GetFont(string propertyName, FontData defaultValue)
		{
			return (FontData)GetPropertyValue(propertyName, defaultValue, typeof(FontData));
		}

		public virtual LocationData GetLocation(string propertyName, LocationData defaultValue)
		{
			return (LocationData)GetPropertyValue(propertyName, defaultValue, typeof(LocationData));
		}

		public virtual ChildElementData GetChildElement(string propertyName, ChildElementData defaultValue)
		{
			return (ChildElementData)GetPropertyValue(propertyName, defaultValue, typeof(ChildElementData));
		}

		public virtual PersistedPropertiesCollection GetPPC(string propertyName, PersistedPropertiesCollection defaultValue)
		{
			return (PersistedPropertiesCollection)GetPropertyValue(propertyName, defaultValue, typeof(PersistedPropertiesCollection));
		}

		public virtual ChildElementCollection GetCEC(string propertyName, ChildElementCollection defaultValue)
		{
			return (ChildElementCollection)GetPropertyValue(propertyName, defaultValue, typeof(ChildElementCollection));
		}

		/// <summary>
		/// A null type defers to GetValue(name, default). That call re-enters here with the
		/// default's type, or does a plain lookup when the default is also null. A stored property
		/// that fails IsAssignableFrom yields the default rather than throwing.
		/// </summary>
		protected virtual object GetPropertyValue(string propertyName, object defaultValue, Type defaultValueType)
		{
			if (defaultValueType == null)
			{
				return GetValue(propertyName, defaultValue);
			}

			if (Contains(propertyName))
			{
				PersistedProperty prop = GetProperty(propertyName);

				if (prop.IsAssignableFrom(defaultValueType))
				{
					return prop.Value;
				}

				return defaultValue;
			}

			return defaultValue;
		}

		#endregion

		#region Set

		/// <summary>
		/// Passes no type, leaving PersistedProperty to work it out. Unlike the indexer, a null
		/// value is not turned into a removal.
		/// </summary>
		public virtual void SetValue(string propertyName, object value, EncodingTypes encodingType = EncodingTypes.None)
		{
			AddProperty(new PersistedProperty(propertyName, value, null, encodingType));
		}

		public virtual void SetBoolean(string propertyName, bool value, EncodingTypes encodingType = EncodingTypes.None)
		{
			AddProperty(new PersistedProperty(propertyName, value, typeof(bool), encodingType));
		}

		public virtual void SetInt(string propertyName, int value, EncodingTypes encodingType = EncodingTypes.None)
		{
			AddProperty(new PersistedProperty(propertyName, value, typeof(int), encodingType));
		}

		public virtual void SetDouble(string propertyName, double value, EncodingTypes encodingType = EncodingTypes.None)
		{
			AddProperty(new PersistedProperty(propertyName, value, typeof(double), encodingType));
		}

		/// <summary>
		/// A null or empty value deletes the entry instead of storing it.
		/// </summary>
		public virtual void SetString(string propertyName, string value, EncodingTypes encodingType = EncodingTypes.None)
		{
			if (string.IsNullOrEmpty(value))
			{
				Remove(propertyName);
			}
			else
			{
				AddProperty(new PersistedProperty(propertyName, value, typeof(string), encodingType));
			}
		}

		public virtual void SetDate(string propertyName, DateTime value, EncodingTypes encodingType = EncodingTypes.None)
		{
			AddProperty(new PersistedProperty(propertyName, value, typeof(DateTime), encodingType));
		}

		public virtual void SetRectangle(string propertyName, Rectangle value, EncodingTypes encodingType = EncodingTypes.None)
		{
			AddProperty(new PersistedProperty(propertyName, value, typeof(Rectangle), encodingType));
		}

		public virtual void SetAsset(string propertyName, AssetData value, EncodingTypes encodingType = EncodingTypes.None)
		{
			AddProperty(new PersistedProperty(propertyName, value, typeof(AssetData), encodingType));
		}

		public virtual void SetPackage(string propertyName, PackageData value, EncodingTypes encodingType = EncodingTypes.None)
		{
			AddProperty(new PersistedProperty(propertyName, value, typeof(PackageData), encodingType));
		}

		public virtual void SetColor(string propertyName, ColorData value, EncodingTypes encodingType = EncodingTypes.None)
		{
			AddProperty(new PersistedProperty(propertyName, value, typeof(ColorData), encodingType));
		}

		public virtual void SetFont(string propertyName, FontData value, EncodingTypes encodingType = EncodingTypes.None)
		{
			AddProperty(new PersistedProperty(propertyName, value, typeof(FontData), encodingType));
		}

		public virtual void SetLocation(string propertyName, LocationData value, EncodingTypes encodingType = EncodingTypes.None)
		{
			AddProperty(new PersistedProperty(propertyName, value, typeof(LocationData), encodingType));
		}

		public virtual void SetChildElement(string propertyName, ChildElementData value, EncodingTypes encodingType = EncodingTypes.None)
		{
			AddProperty(new PersistedProperty(propertyName, value, typeof(ChildElementData), encodingType));
		}

		public virtual void SetPPC(string propertyName, PersistedPropertiesCollection value, EncodingTypes encodingType = EncodingTypes.None)
		{
			AddProperty(new PersistedProperty(propertyName, value, typeof(PersistedPropertiesCollection), encodingType));
		}

		public virtual void SetCEC(string propertyName, ChildElementCollection value, EncodingTypes encodingType = EncodingTypes.None)
		{
			AddProperty(new PersistedProperty(propertyName, value, typeof(ChildElementCollection), encodingType));
		}

		#endregion

		#region ICloneable

		/// <summary>
		/// The new collection gets the same name and the same case-insensitive comparer from the
		/// field initializer. Each property is copied through its own Clone. Add is safe here
		/// because the source keys are already unique.
		/// </summary>
		public virtual object Clone()
		{
			PersistedPropertiesCollection clone = new PersistedPropertiesCollection(Name);

			foreach (PersistedProperty prop in props.Values)
			{
				clone.props.Add(prop.Name, ((PersistedProperty)prop.Clone()));
			}

			return clone;
		}

		#endregion

		#region XML Serialization 

		/// <summary>
		/// Null or empty text gives an empty collection named "properties". Malformed XML makes
		/// LoadXml throw.
		/// </summary>
		public static PersistedPropertiesCollection FromXml(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return new PersistedPropertiesCollection("properties");
			}

			XmlDocument doc = new XmlDocument();

			doc.LoadXml(value);

			return FromXml(doc.DocumentElement);
		}

		/// <summary>
		/// The root name must be exactly "ppc", matched case-sensitively. A missing name attribute
		/// gives an empty-string name, because GetAttribute returns "" for absent attributes.
		/// </summary>
		public static PersistedPropertiesCollection FromXml(XmlElement value)
		{
			if (value == null)
			{
				return new PersistedPropertiesCollection("properties");
			}

			if (value.Name != "ppc")
			{
				throw new ArgumentException("value is not a <ppc> element");
			}

			PersistedPropertiesCollection ppc = new PersistedPropertiesCollection(value.GetAttribute("name"));

			// Text, whitespace and comment nodes are skipped. Child elements that
			// PersistedProperty.FromXml turns into null are dropped.
			foreach (XmlNode node in value.ChildNodes)
			{
				if (node is XmlElement)
				{
					PersistedProperty prop = PersistedProperty.FromXml(node as XmlElement);

					if (prop != null)
					{
						// Names match regardless of case, so a later <… name="A"> replaces an
						// earlier "a" instead of making Add throw.
						if (ppc.props.ContainsKey(prop.Name))
						{
							ppc.props.Remove(prop.Name);
						}

						ppc.props.Add(prop.Name, prop);
					}
				}
			}

			return ppc;
		}

		/// <summary>
		/// Each call builds and discards its own XmlDocument.
		/// </summary>
		public virtual string ToXmlString(bool useEncodingValues = true)
		{
			return ToXml(useEncodingValues: useEncodingValues).OuterXml;
		}

		public virtual XmlElement ToXml(XmlDocument document = null, bool useEncodingValues = true)
		{
			return CreateXMLElement("ppc", document, useEncodingValues);
		}

		/// <summary>
		/// The element is created but not appended to the document, so the caller attaches it.
		/// PreserveWhitespace is switched on even for a document the caller supplies.
		/// </summary>
		protected virtual XmlElement CreateXMLElement(string rootName, XmlDocument document = null, bool useEncodingValues = true)
		{
			if (document == null)
			{
				document = new XmlDocument();
			}

			document.PreserveWhitespace = true;

			XmlElement retVal = document.CreateElement(rootName);

			retVal.SetAttribute("name", Name);

			// no encoding
			foreach (PersistedProperty prop in props.Values)
			{
				if (prop != null)
				{
					if (!useEncodingValues || prop.EncodingType == EncodingTypes.None)
					{
						retVal.AppendChild(prop.ToXml(document, useEncodingValues));
					}
				}
			}

			// encoding
			foreach (PersistedProperty prop in props.Values)
			{
				if (prop != null)
				{
					if (useEncodingValues && (prop.EncodingType != EncodingTypes.None))
					{
						retVal.AppendChild(prop.ToXml(document, useEncodingValues));
					}
				}
			}

			return retVal;
		}

		#endregion

		#region JSON Serialization

		/// <summary>
		/// A null Name is written as "properties". Each property becomes an entry under "props",
		/// keyed by its name.
		/// </summary>
		public virtual JObject ToJson(bool includeEncodingMetadata = false)
		{
			JObject result = new JObject
			{
				["name"] = Name ?? "properties"
			};


			JObject jProps = new JObject();

			foreach (PersistedProperty prop in props.Values)
			{
				if (prop != null)
				{
					JObject value = prop.ToJson(includeEncodingMetadata);
					// Properties whose ToJson returns null are left out of the output.
					if (value != null)
					{
						jProps[prop.Name] = value;
					}
				}
			}

			result["props"] = jProps;
			return result;
		}

		/// <summary>
		/// The default Formatting.None produces compact single-line JSON.
		/// </summary>
		public virtual string ToJsonString(bool includeEncodingMetadata = false, Newtonsoft.Json.Formatting formatting = Newtonsoft.Json.Formatting.None)
		{
			return ToJson(includeEncodingMetadata).ToString(formatting);
		}

		/// <summary>
		/// Null or empty input gives an empty collection. Text that is invalid JSON, or whose root
		/// is not an object, makes JObject.Parse throw.
		/// </summary>
		public static PersistedPropertiesCollection FromJson(string json)
		{
			if (string.IsNullOrEmpty(json))
			{
				return new PersistedPropertiesCollection("properties");
			}

			return FromJson(JObject.Parse(json));
		}

		public static PersistedPropertiesCollection FromJson(JObject obj)
		{
			if (obj == null)
			{
				return new PersistedPropertiesCollection("properties");
			}

			// A missing "name" falls back to "properties". A missing "props", or one that is not
			// an object, leaves the collection empty.
			var ppc = new PersistedPropertiesCollection(obj.Value<string>("name") ?? "properties");

			JObject jProps = obj["props"] as JObject;
			if (jProps != null)
			{
				foreach (var prop in jProps.Properties())
				{
					// A value that is not an object reaches PersistedProperty.FromJson as null,
					// and a null result is dropped just below.
					JObject propObj = prop.Value as JObject;
					PersistedProperty persisted = PersistedProperty.FromJson(prop.Name, propObj);
					if (persisted != null)
					{
						// A name that repeats regardless of case (for example "A" and "a")
						// overwrites the earlier entry, as in FromXml.
						if (ppc.props.ContainsKey(persisted.Name))
							ppc.props.Remove(persisted.Name);
						ppc.props.Add(persisted.Name, persisted);
					}
				}
			}

			return ppc;
		}

		#endregion

		#region Internal helpers

		/// <summary>
		/// Returns null for a missing name, which GetNumber checks before reading Value.
		/// </summary>
		private PersistedProperty GetProperty(string propertyName)
		{
			if (Contains(propertyName))
			{
				return (PersistedProperty)props[propertyName];
			}

			return null;
		}

		/// <summary>
		/// Removing first turns Add into a replace; Add alone would throw on a duplicate key. The
		/// new PersistedProperty fully replaces the old one, including its encoding type.
		/// </summary>
		private void AddProperty(PersistedProperty prop)
		{
			if (prop == null)
			{
				return;
			}

			if (props.ContainsKey(prop.Name))
			{
				props.Remove(prop.Name);
			}

			props.Add(prop.Name, prop);
		}

		#endregion
	}
}
