/*
 * Holds one named, typed value and converts it to and from XML elements and JSON objects. FromXml
 * picks the value type from the element name, ignoring case; an encProp wrapper is unwrapped by
 * decoding its Base64 text, parsing that as a property element and marking the result Base64.
 * ToXml goes the other way, chosen by exact ValueType equality, and wraps the element in a new
 * encProp when the property is marked Base64 and encoding is requested. The bytes use the encoding
 * named by PersistedPropertiesCollection.EncodingBias, falling back to UTF-8 tagged
 * enctype="utf8". ToJson and FromJson use a "type" tag, a "value" token and an optional "encoding"
 * tag.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Impression.Persistence
{
    /// <summary>
    /// Defines a basic Impression Pro v7+ persisted property.
    /// </summary>
    internal class PersistedProperty : ICloneable
    {
        // .NET has code pages only through CodePagesEncodingProvider; the default code page is the ANSI one, as on the platform this format comes from.
        protected static Encoding defaultCodePageEncoding = CodePagesEncodingProvider.Instance.GetEncoding(CultureInfo.CurrentCulture.TextInfo.ANSICodePage, new EncoderExceptionFallback(), new DecoderExceptionFallback());
		/// <summary>
		/// Exception fallbacks make an unmappable character throw EncoderFallbackException instead
		/// of being replaced with '?'. ToXml relies on that exception to switch to UTF-8.
		/// </summary>
		protected static Encoding codePage1252Encoding    = CodePagesEncodingProvider.Instance.GetEncoding(1252, new EncoderExceptionFallback(), new DecoderExceptionFallback());
        /// <summary>
        /// Any character above 0x7F throws with this encoding. ToXml uses it for every bias other
        /// than the two code-page ones, and IsUTF8String uses it as a test.
        /// </summary>
        protected static Encoding asciiEncoding           = Encoding.GetEncoding("us-ascii", new EncoderExceptionFallback(), new DecoderExceptionFallback());
        public string Name { get; protected set; }
        public object Value { get; protected set; }
        /// <summary>
        /// Serialization branches compare this with ==, so a subclass of a listed type matches no
        /// branch. ToXml then returns null, and ToJson writes it as "unknown".
        /// </summary>
        public Type ValueType { get; protected set; }
        /// <summary>
        /// Public setter because FromXml and FromJson set the encoding after the instance has been
        /// built.
        /// </summary>
        public EncodingTypes EncodingType { get; set; }

        /// <summary>
        /// ValueType is resolved in order: the explicit type, then the runtime type of the value,
        /// then object. For example, ("x", 5, null) gets typeof(int). ("x", null, null) gets
        /// typeof(object), and ToXml returns null for it because Value is null.
        /// </summary>
        public PersistedProperty(string name, object value, Type valueType, EncodingTypes encodingType = EncodingTypes.None)
        {
            this.Name = name;
            this.Value = value;
            this.EncodingType = encodingType;
            if (valueType != null)
            {
                this.ValueType = valueType;
            }
            else if(value != null)
            {
                this.ValueType = value.GetType();
            }
            else
            {
                this.ValueType = typeof(System.Object);
            }
        }

		/// <summary>
		/// True when a value of the stored type fits destinationType. For example, stored int with
		/// destination object gives true, and stored object with destination int gives false. A
		/// null destinationType throws.
		/// </summary>
		public virtual bool IsAssignableFrom(Type destinationType)
		{
			return destinationType.IsAssignableFrom(this.ValueType);
		}

		/// <summary>
		/// Copies only one level deep: an ICloneable value is cloned, and any other value reference
		/// is handed to the new instance unchanged. Name, ValueType and EncodingType carry over.
		/// </summary>
		public virtual object Clone()
		{
            if (this.Value is ICloneable)
            {
                return new PersistedProperty(this.Name, (this.Value as ICloneable).Clone(), this.ValueType, this.EncodingType);
            }
            else
            {
                return new PersistedProperty(this.Name, this.Value, this.ValueType, this.EncodingType);
            }
        }

		/// <summary>
		/// Create a PersistedProperty object from an Xml element.
		/// </summary>
		/// <returns>An object representing the element.</returns>
		/// <param name="element">The XmlElement containg the definition for the property.</param>
		public static PersistedProperty FromXml(XmlElement element)
		{
			// Also ends the recursion below, since the parsed document's root is passed straight
			// back in.
			if (element == null)
			{
				return null;
			}

			// Prefix match on the lower-cased name, so "encProp", "ENCPROP" and any longer name
			// starting that way all take this branch.
			if (element.Name.ToLower().StartsWith("encProp".ToLower()))
			{
				// this property was encoded
				string content = element.InnerText;

				// clean up the content so we don't include invalid characters
                content = content.Replace("\r", "");
				// Removes CR and LF so Base64 text wrapped over several lines decodes as one run.
				content = content.Replace("\n", "");

                // check if we were encoded using UTF8 
                if (element.GetAttribute("enctype") == "utf8")
                {
                    // ToXml writes enctype="utf8" only when the bias encoding could not represent
                    // the XML text.
                    content = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(content));
                }
                else
                {
                    // the content is encoded using the code page of the encoding bias, as ToXml writes it
					content = CodePagesEncodingProvider.Instance.GetEncoding(PersistedPropertiesCollection.EncodingBias == EncodingBiasTypes.CodePage1252 ? 1252 : defaultCodePageEncoding.CodePage).GetString(Convert.FromBase64String(content));
                }

				// The decoded text is a complete property element, such as a stringProp. It gets
				// its own document and is parsed by recursion; LoadXml throws if the text is not
				// well-formed XML.
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(content);
				PersistedProperty prop = PersistedProperty.FromXml(doc.DocumentElement);
				if (prop != null)
				{
                    // Marking the result Base64 makes a later ToXml wrap it again, so the encoding
                    // survives a load and save.
                    prop.EncodingType = EncodingTypes.Base64;
				}

				return prop;
			}
			else
			{
				// GetAttribute yields an empty string when the attribute is absent, so unnamed
				// properties get "" rather than null.
				string name = element.GetAttribute("name");
				// Lower-casing lets the camel-case names written by ToXml, such as "boolProp",
				// match these labels.
				switch (element.Name.ToLower())
				{
					case "boolprop":
						// Each Safe helper is handed the matching default: false here, 0 for int
						// and 0.0 for float.
						return new PersistedProperty(name, GenericMethods.SafeBoolean(element.GetAttribute("value"), false), typeof(bool));
					case "intprop":
						return new PersistedProperty(name, GenericMethods.SafeInt(element.GetAttribute("value"), 0), typeof(int));
					case "floatprop":
						return new PersistedProperty(name, GenericMethods.SafeDouble(element.GetAttribute("value"), 0.0d), typeof(double));
					case "stringprop":
						// The string is read from the first text node, not from an attribute,
						// mirroring ToXml, which writes it as inner text.
						return new PersistedProperty(name, GenericMethods.FixLineEndings(PersistedProperty.GetNodeText(element)), typeof(string));
					case "dateprop":
						// The fallback is the OLE Automation zero date.
						return new PersistedProperty(name, GenericMethods.SafeDate(element.GetAttribute("value"), DateTime.FromOADate(0)), typeof(DateTime));
					case "rectprop":
						// Each of the four attributes falls back to 0 on its own, so a partial
						// rectangle still loads.
						Rectangle rect = new Rectangle(GenericMethods.SafeInt(element.GetAttribute("left"), 0), GenericMethods.SafeInt(element.GetAttribute("top"), 0), GenericMethods.SafeInt(element.GetAttribute("width"), 0), GenericMethods.SafeInt(element.GetAttribute("height"), 0));
						return new PersistedProperty(name, rect, typeof(Rectangle));
					case "colorprop":
						return new PersistedProperty(name, ColorData.FromXml(element), typeof(ColorData));
					case "fontprop":
						return new PersistedProperty(name, FontData.FromXml(element), typeof(FontData));
					case "assetprop":
						return new PersistedProperty(name, AssetData.FromXml(element), typeof(AssetData));
					case "packageprop":
						return new PersistedProperty(name, PackageData.FromXml(element), typeof(PackageData));
					case "locationprop":
						return new PersistedProperty(name, LocationData.FromXml(element), typeof(LocationData));
					case "ceprop":
						return new PersistedProperty(name, ChildElementData.FromXml(element), typeof(ChildElementData));
					case "ppcprop":
						// Only the first child node is used. If that node is whitespace or text,
						// the `as` cast hands null to the collection reader.
						return new PersistedProperty(name, PersistedPropertiesCollection.FromXml(element.FirstChild as XmlElement), typeof(PersistedPropertiesCollection));
					case "cecprop":
						return new PersistedProperty(name, ChildElementCollection.FromXml(element.FirstChild as XmlElement), typeof(ChildElementCollection));
					default:
						// Unrecognized element names give null, so callers must expect null as
						// well as a property.
						return null;
				}
			}
		}

		/// <summary>
		///  Gets the text from a given XML element's first nested text node.
		/// </summary>
		/// <returns>The text from node.</returns>
		/// <param name="element">The element from which to get the text.</param>
		protected static string GetNodeText(XmlElement element)
		{
			// A null element or an element with no children yields "" rather than null.
			if (element == null || element.FirstChild == null)
			{
				return "";
			}

            XmlNode child = element.FirstChild;
            // Skips leading comments, child elements and CDATA sections, because CDATA has its own
            // node type. Only the first Text node is read, so text split by a comment loses its
            // later part.
            while (child != null && child.NodeType != XmlNodeType.Text)
            {
                child = child.NextSibling;
            }
			if (child == null)
			{
				return "";
			}
            return GenericMethods.SafeString(child.Value, "", false);
		}

		/// <summary>
		/// Convert object to an Xml element.
		/// </summary>
		/// <returns>The XML element.</returns>
		/// <param name="document">The XML document the element will be a part of</param>
		/// <param name="useEncodingValues">Flag to indicate whether or not we want to use encoding options</param>
		public virtual XmlElement ToXml(XmlDocument document, bool useEncodingValues = true)
		{
			// An unset value produces no element; callers receive null.
			if (this.Value == null || this.ValueType == null)
			{
				return null;
			}

			if (document == null)
			{
				// A fresh document is made when none is given. The element belongs to that
				// document and must be imported before it is appended elsewhere.
				document = new XmlDocument();
			}
			XmlElement element = null;
			if (this.ValueType == typeof(bool))
			{
				element = this.NewPropertyElement(document, "boolProp", this.Name);
				// Lower-cased to "true" or "false".
				element.SetAttribute("value", ((bool)this.Value).ToString().ToLower());
			}
			else if(this.ValueType == typeof(int))
			{
				element = this.NewPropertyElement(document, "intProp", this.Name);
				element.SetAttribute("value", ((int)this.Value).ToString());
			}
			else if(this.ValueType == typeof(double))
			{
				element = this.NewPropertyElement(document, "floatProp", this.Name);
				// Invariant culture keeps '.' as the decimal mark, so 1.5 is written as "1.5" and
				// never "1,5".
				element.SetAttribute("value", ((double)this.Value).ToString(CultureInfo.InvariantCulture));
			}
			else if(this.ValueType == typeof(string))
			{
				element = this.NewPropertyElement(document, "stringProp", this.Name);
				// CRLF is stored as LF; the reader passes the text through FixLineEndings.
				element.InnerText = ((string)this.Value).Replace("\r\n", "\n");
			}
			else if(this.ValueType == typeof(DateTime))
			{
				element = this.NewPropertyElement(document, "dateProp", this.Name);
				// Day and month names are abbreviated in English. Fractional seconds and
				// DateTimeKind are not written, so they are lost on reload.
				element.SetAttribute("value", ((DateTime)this.Value).ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture));
			}
			else if(this.ValueType == typeof(Rectangle))
			{
				element = this.NewPropertyElement(document, "rectProp", this.Name);
				Rectangle rect = (Rectangle)this.Value;
				element.SetAttribute("left", rect.Left.ToString());
				element.SetAttribute("top", rect.Top.ToString());
				element.SetAttribute("width", rect.Width.ToString());
				element.SetAttribute("height", rect.Height.ToString());
			}
			else if(this.ValueType == typeof(ColorData))
			{
				element = this.NewPropertyElement(document, "colorProp", this.Name);
				// The colour is kept as its HTML string in one attribute.
				element.SetAttribute("value", (this.Value as ColorData).HTMLString);
			}
			else if(this.ValueType == typeof(FontData))
			{
				element = this.NewPropertyElement(document, "fontProp", this.Name);
				FontData fData = (FontData)this.Value;
				element.SetAttribute("familyName", fData.FamilyName);
				element.SetAttribute("emSize",	   fData.EmSize.ToString(CultureInfo.InvariantCulture));
				element.SetAttribute("bold",	   fData.Bold.ToString().ToLower());
				element.SetAttribute("fontWeight", fData.FontWeight.ToString());
				element.SetAttribute("fontStyle",  fData.FontStyle.ToString());
				element.SetAttribute("fontStretch",fData.FontStretch.ToString());
				// The font colour goes through FontData.ToFontColorString rather than being
				// written raw.
				element.SetAttribute("fontColor",  FontData.ToFontColorString(fData.FontColor));
				element.SetAttribute("italic",	   fData.Italic.ToString().ToLower());
				element.SetAttribute("underline",  fData.Underline.ToString().ToLower());
			}
			else if(this.ValueType == typeof(AssetData))
			{
				element = this.NewPropertyElement(document, "assetProp", this.Name);
				AssetData asset = (AssetData)this.Value;
				// The filename is always written. Description and source become child elements
				// only when they are non-empty.
				element.SetAttribute("filename", asset.Filename);
				if (!string.IsNullOrEmpty(asset.Description))
				{
					XmlElement desc = document.CreateElement("description");
					desc.InnerText = asset.Description.Replace("\r\n", "\n");
					element.AppendChild(desc);
				}
				if (!string.IsNullOrEmpty(asset.Source))
				{
					XmlElement source = document.CreateElement("source");
					source.InnerText = asset.Source.Replace("\r\n", "\n");
					element.AppendChild(source);
				}
                // The media block is emitted only when options exist. Booleans are lower-cased
                // invariantly.
                if (asset.MediaOptions != null)
                {
                    XmlElement mediaOptions = document.CreateElement("media");
                    mediaOptions.SetAttribute("captionsFile", asset.MediaOptions.CaptionsFile);
                    mediaOptions.SetAttribute("autoplay", asset.MediaOptions.AutoPlay.ToString().ToLowerInvariant());
                    mediaOptions.SetAttribute("loop", asset.MediaOptions.Loop.ToString().ToLowerInvariant());
                    mediaOptions.SetAttribute("width", asset.MediaOptions.Width.ToString());
                    mediaOptions.SetAttribute("height", asset.MediaOptions.Height.ToString());
                    element.AppendChild(mediaOptions);
                }
 			}
			else if(this.ValueType == typeof(LocationData))
			{
				element = this.NewPropertyElement(document, "locationProp", this.Name);
				LocationData location = (LocationData)this.Value;
				// "from" is always written; "to" and "map" only when non-empty.
				element.SetAttribute("from", location.StartPoint);
				if (!string.IsNullOrEmpty(location.EndPoint))
				{
					element.SetAttribute("to", location.EndPoint);
				}
				if (!string.IsNullOrEmpty(location.MapName))
				{
					element.SetAttribute("map", location.MapName);
				}
			}
			else if(this.ValueType == typeof(PackageData))
			{
				element = this.NewPropertyElement(document, "packageProp", this.Name);
				PackageData package = (PackageData)this.Value;
				element.SetAttribute("folderName", package.FolderName);
				// The package's asset is nested as an assetProp named "packageFile", with the same
				// layout as a stand-alone asset element.
				XmlElement pAsset = this.NewPropertyElement(document, "assetProp", "packageFile");
				AssetData asset = package.Asset;
                pAsset.SetAttribute("filename", asset.Filename);
				if (!string.IsNullOrEmpty(asset.Description))
				{
					XmlElement desc = document.CreateElement("description");
					desc.InnerText = asset.Description.Replace("\r\n", "\n");
					pAsset.AppendChild(desc);
				}
				if (!string.IsNullOrEmpty(asset.Source))
				{
					XmlElement source = document.CreateElement("source");
					source.InnerText = asset.Source.Replace("\r\n", "\n");
					pAsset.AppendChild(source);
				}
                if (asset.MediaOptions != null)
                {
                    XmlElement mediaOptions = document.CreateElement("media");
                    mediaOptions.SetAttribute("captionsFile", asset.MediaOptions.CaptionsFile);
                    mediaOptions.SetAttribute("autoplay", asset.MediaOptions.AutoPlay.ToString().ToLowerInvariant());
                    mediaOptions.SetAttribute("loop", asset.MediaOptions.Loop.ToString().ToLowerInvariant());
                    mediaOptions.SetAttribute("width", asset.MediaOptions.Width.ToString());
                    mediaOptions.SetAttribute("height", asset.MediaOptions.Height.ToString());
                    pAsset.AppendChild(mediaOptions);
                }
				element.AppendChild(pAsset);
			}
			else if(this.ValueType == typeof(ChildElementData))
			{
				element = this.NewPropertyElement(document, "ceProp", this.Name);
				ChildElementData ce = (ChildElementData)this.Value;
				element.SetAttribute("targetId", ce.TargetID);
				element.SetAttribute("targetType", ce.TargetType);
			}
			else if(this.ValueType == typeof(PersistedPropertiesCollection))
			{
				element = this.NewPropertyElement(document, "ppcProp", this.Name);
				// The nested collection is built in the same document and receives
				// useEncodingValues, so its own properties can be wrapped in turn.
				element.AppendChild((this.Value as PersistedPropertiesCollection).ToXml(document, useEncodingValues));
			}
			else if(this.ValueType == typeof(ChildElementCollection))
			{
				element = this.NewPropertyElement(document, "cecProp", this.Name);
				element.AppendChild((this.Value as ChildElementCollection).ToXml(document, useEncodingValues));
			}
			else
			{
				// Unsupported types produce no element.
				return null;
			}
			
			// The whole property element is serialized and its text Base64-encoded inside a bare
			// encProp. The property name travels only inside the encoded payload.
			if (useEncodingValues && (this.EncodingType == EncodingTypes.Base64))
			{
				XmlElement encEl = document.CreateElement("encProp");
				
                byte[] bytes;
                try
                {
                    // Code page 1252 and the default ANSI code page have explicit cases; any other
                    // bias uses ASCII.
                    switch (PersistedPropertiesCollection.EncodingBias)
                    {
                        case EncodingBiasTypes.CodePage1252:
                            bytes = PersistedProperty.codePage1252Encoding.GetBytes(element.OuterXml);
                            break;
						case EncodingBiasTypes.CodePageDefault:
							bytes = PersistedProperty.defaultCodePageEncoding.GetBytes(element.OuterXml);
                            break;
						default:
							bytes = PersistedProperty.asciiEncoding.GetBytes(element.OuterXml);
                            break;
                    }
                }
                catch(EncoderFallbackException)
                {
                    encEl.SetAttribute("enctype", "utf8");
                    bytes = System.Text.Encoding.UTF8.GetBytes(element.OuterXml);
                }
				encEl.InnerText = Convert.ToBase64String(bytes);
                return encEl;
			}
			else
			{
				return element;
			}
		}
	
        /// <summary>
        /// Returns true when the string holds any character ASCII cannot encode, and also when
        /// encoding fails for any other reason. Null, empty or pure-ASCII strings return false; for
        /// example, "abc" gives false and "naïve" gives true.
        /// </summary>
        protected virtual bool IsUTF8String(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return false;
            }
        
            try
            {
                asciiEncoding.GetBytes(source);
                Trace.TraceInformation("passed ascii");
                return false;
            }
            catch(EncoderFallbackException)
            {
                Trace.TraceInformation("failed ascii");
                Trace.TraceInformation("utf8 bytes good?");
                return true;
            }
            catch(Exception)
            {
                return true;
            }
        }

		/// <summary>
		/// Create a new XmlElement of proper type to represent this object.
		/// </summary>
		/// <returns>The property element.</returns>
		/// <param name="document">The XML document.</param>
		/// <param name="elementName">Element name.</param>
		/// <param name="propertyName">Property name.</param>
		protected virtual XmlElement NewPropertyElement(XmlDocument document, string elementName, string propertyName)
		{
			// The element name keeps its casing as given; FromXml lower-cases it before matching.
			XmlElement element = document.CreateElement(elementName);
			element.SetAttribute("name", propertyName);
			return element;
		}

		public virtual JObject ToJson(bool includeEncodingMetadata = false)
		{
            // Only a missing type aborts. A null Value still reaches the branches below.
            if (this.ValueType == null)
            {
                return null;
			}

			var node = new JObject();
            if (this.ValueType == typeof(bool))
			{
				node["type"] = "bool";
				node["value"] = (bool)this.Value;
			}
			else if (this.ValueType == typeof(int))
			{
				node["type"] = "int";
				node["value"] = (int)this.Value;
			}
			else if (this.ValueType == typeof(double))
			{
				node["type"] = "float";
				node["value"] = (double)this.Value;
			}
			else if (this.ValueType == typeof(string))
			{
				node["type"] = "string";
				// A null string is written as "".
				node["value"] = (string)this.Value ?? "";
			}
			else if (this.ValueType == typeof(DateTime))
			{
				node["type"] = "date";
				// The round-trip "o" format keeps fractional seconds and DateTimeKind, unlike the
				// XML date format.
				node["value"] = ((DateTime)this.Value).ToString("o");
			}
			else if (this.ValueType == typeof(Rectangle))
			{
				node["type"] = "rect";
				Rectangle rect = (Rectangle)this.Value;
				node["value"] = new JObject
				{
					["left"] = rect.Left,
					["top"] = rect.Top,
					["width"] = rect.Width,
					["height"] = rect.Height
				};
			}
			else if (this.ValueType == typeof(ColorData))
			{
				node["type"] = "color";
				// A null colour is written as black, "#000000".
				node["value"] = (this.Value as ColorData)?.HTMLString ?? "#000000";
			}
			else if (this.ValueType == typeof(FontData))
			{
				node["type"] = "font";
				node["value"] = (this.Value as FontData)?.ToJson() ?? new JObject();
			}
			else if (this.ValueType == typeof(AssetData))
			{
				node["type"] = "asset";
				node["value"] = (this.Value as AssetData)?.ToJson() ?? new JObject();
			}
			else if (this.ValueType == typeof(PackageData))
			{
				node["type"] = "package";
				node["value"] = (this.Value as PackageData)?.ToJson() ?? new JObject();
			}
			else if (this.ValueType == typeof(LocationData))
			{
				node["type"] = "location";
				node["value"] = (this.Value as LocationData)?.ToJson() ?? new JObject();
			}
			else if (this.ValueType == typeof(ChildElementData))
			{
				node["type"] = "ceRef";
				node["value"] = (this.Value as ChildElementData)?.ToJson() ?? new JObject();
			}
			else if (this.ValueType == typeof(PersistedPropertiesCollection))
			{
				node["type"] = "ppc";
				node["value"] = (this.Value as PersistedPropertiesCollection)?.ToJson(includeEncodingMetadata) ?? new JObject();
			}
			else if (this.ValueType == typeof(ChildElementCollection))
			{
				node["type"] = "cec";
				node["value"] = (this.Value as ChildElementCollection)?.ToJson(includeEncodingMetadata) ?? new JObject();
			}
			else
			{
				node["type"] = "unknown";
				// Other types go through JToken.FromObject, and FromJson later reads them back as
				// plain strings.
				node["value"] = this.Value == null ? JValue.CreateNull() : JToken.FromObject(this.Value);
			}

			// Written only on request and only when the encoding is not None, for example
			// "Base64".
			if (includeEncodingMetadata && this.EncodingType != EncodingTypes.None)
			{
				node["encoding"] = this.EncodingType.ToString();
			}

			return node;
		}

		public static PersistedProperty FromJson(string propertyName, JObject obj)
		{
			if (obj == null)
			{
				return null;
			}

			// A missing type reads as "string". Trimming and lower-casing let " Int " match "int".
			string type = (obj.Value<string>("type") ?? "string").Trim().ToLowerInvariant();
			var property = CreateFromJson(propertyName, type, obj["value"]);
			string encodingValue = obj.Value<string>("encoding");
			EncodingTypes encoding;
			// Enum.TryParse also accepts numeric strings such as "7". IsDefined rejects numbers
			// that are not enum members, and in that case the encoding stays as constructed.
			if (property != null &&
				Enum.TryParse(encodingValue, true, out encoding) &&
				Enum.IsDefined(typeof(EncodingTypes), encoding))
			{
				property.EncodingType = encoding;
			}

			return property;
		}

		/// <summary>
		/// Accepts aliases for each type. Any other type label falls through to a string holding
		/// the token's text, which for an object token is its JSON.
		/// </summary>
		private static PersistedProperty CreateFromJson(string propertyName, string type, JToken valueToken)
		{
			switch (type)
			{
				case "bool":
				case "boolean":
					// A missing value token gives false; int and double likewise default to 0.
					return new PersistedProperty(propertyName, valueToken?.Value<bool>() ?? false, typeof(bool));
				case "integer":
				case "int":
					return new PersistedProperty(propertyName, valueToken?.Value<int>() ?? 0, typeof(int));
				case "float":
				case "double":
				case "number":
					return new PersistedProperty(propertyName, valueToken?.Value<double>() ?? 0.0d, typeof(double));
				case "text":
				case "string":
					return new PersistedProperty(propertyName, valueToken?.Value<string>() ?? "", typeof(string));
				case "date":
				case "datetime":
					{
						DateTime parsedDateTime;
						// Json.NET can already turn ISO date strings into Date tokens while
						// parsing, so both token forms are accepted.
						if (valueToken?.Type == JTokenType.Date)
						{
							return new PersistedProperty(propertyName, valueToken.Value<DateTime>(), typeof(DateTime));
						}
						// RoundtripKind keeps the Kind encoded in "o" strings, and the null
						// provider means the current culture. Unparseable or missing text falls
						// back to the OLE Automation zero date.
						if (DateTime.TryParse(valueToken?.Value<string>(), null, System.Globalization.DateTimeStyles.RoundtripKind, out parsedDateTime))
						{
							return new PersistedProperty(propertyName, parsedDateTime, typeof(DateTime));
						}
						return new PersistedProperty(propertyName, DateTime.FromOADate(0), typeof(DateTime));
					}
				case "rect":
				case "rectangle":
					{
						var rectObject = valueToken as JObject;
						// Missing or null fields become 0, and a non-object token gives an empty
						// rectangle.
						Rectangle rectangle = new Rectangle(
							rectObject?.Value<int?>("left") ?? 0,
							rectObject?.Value<int?>("top") ?? 0,
							rectObject?.Value<int?>("width") ?? 0,
							rectObject?.Value<int?>("height") ?? 0);
						return new PersistedProperty(propertyName, rectangle, typeof(Rectangle));
					}
				case "color":
					// The default "#000000" matches the colour ToJson writes for a null ColorData.
					return new PersistedProperty(propertyName, new ColorData(valueToken?.Value<string>() ?? "#000000"), typeof(ColorData));
				case "font":
					return new PersistedProperty(propertyName, FontData.FromJson(valueToken as JObject), typeof(FontData));
				case "asset":
					return new PersistedProperty(propertyName, AssetData.FromJson(valueToken as JObject), typeof(AssetData));
				case "package":
					return new PersistedProperty(propertyName, PackageData.FromJson(valueToken as JObject), typeof(PackageData));
				case "location":
					return new PersistedProperty(propertyName, LocationData.FromJson(valueToken as JObject), typeof(LocationData));
				case "ceref":
				case "ceprop":
				case "cedata":
					return new PersistedProperty(propertyName, ChildElementData.FromJson(valueToken as JObject), typeof(ChildElementData));
				case "ppc":
					return new PersistedProperty(propertyName, PersistedPropertiesCollection.FromJson(valueToken as JObject), typeof(PersistedPropertiesCollection));
				case "cec":
					return new PersistedProperty(propertyName, ChildElementCollection.FromJson(valueToken as JObject), typeof(ChildElementCollection));
				default:
					// Unknown labels, including "unknown" from ToJson, become string properties.
					return new PersistedProperty(propertyName, valueToken?.ToString() ?? "", typeof(string));
			}
		}
    }
}
