/*
 * Holds one storyboard (an SBID, a title, an identifier, a property collection and a child element
 * collection) and converts it to and from XML and JSON. The XML form is a <storyboard> element
 * with sbid, title and identifier attributes, and FromXml rebuilds the two collections from its
 * <ppc> and <cec> children. FromJson reads each collection on its own and reports a failure
 * instead of throwing. Clone keeps the SBID and clones both collections.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Newtonsoft.Json.Linq;

namespace Impression.Persistence {
    public class Storyboard : ICloneable {
        /// <summary>
        /// The Properties and Children setters replace null with a new empty collection, so these
        /// fields stay non-null when set through them.
        /// </summary>
        protected PersistedPropertiesCollection props    = new PersistedPropertiesCollection("properties");
        protected ChildElementCollection        children = new ChildElementCollection("children");

        /// <summary>
        /// Each new storyboard gets a fresh GUID in "D" form as its SBID, and an empty rather than
        /// null title and identifier.
        /// </summary>
        public Storyboard() {
            SBID       = System.Guid.NewGuid().ToString("D");
            Title      = "";
            Identifier = "";
        }

        public virtual string                        SBID       { get; set; }
        public virtual string                        Title      { get; set; }
        public virtual string                        Identifier { get; set; }
        public virtual PersistedPropertiesCollection Properties {
            get { return props; }
            set { props = (value != null ? value : new PersistedPropertiesCollection("properties")); }
        }
        public virtual ChildElementCollection        Children   {
            get { return children; }
            set { children = (value != null ? value : new ChildElementCollection("children")); }
        }

        /// <summary>
        /// A clone has the same SBID, so adding it to a StoryboardCollection replaces the original
        /// there.
        /// </summary>
        public virtual object Clone() {
            return new Storyboard {
                SBID       = SBID,
                Title      = Title,
                Identifier = Identifier,
                props      = (PersistedPropertiesCollection)props.Clone(),
                children   = (ChildElementCollection)children.Clone(true)
            };
        }

        /// <summary>
        /// Null or empty text gives a new empty storyboard with a fresh SBID; malformed XML throws
        /// from LoadXml.
        /// </summary>
        public static Storyboard FromXml( string value ) {
            if (string.IsNullOrEmpty(value))
                return new Storyboard();

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(value);
            return FromXml(doc.DocumentElement);
        }

        /// <summary>
        /// A missing attribute reads as an empty string, so a &lt;storyboard&gt; without sbid gets
        /// SBID "". FromJson makes a new one instead.
        /// </summary>
        public static Storyboard FromXml( XmlElement value ) {
            if (value == null)
                return new Storyboard();
            if (value.Name != "storyboard")
                throw new ArgumentException("Value is not a <storyboard> element");

            Storyboard result = new Storyboard { SBID = value.GetAttribute("sbid"), Title = value.GetAttribute("title"), Identifier = value.GetAttribute("identifier") };

            // Other children are skipped. If ppc or cec repeats, the last one wins; if either is
            // missing, that collection stays empty.
            foreach (XmlNode child in value.ChildNodes) {
                if (child is XmlElement && child.Name == "ppc")
                    result.props = PersistedPropertiesCollection.FromXml((XmlElement)child);
                else if (child is XmlElement && child.Name == "cec")
                    result.children = ChildElementCollection.FromXml((XmlElement)child);
            }

            return result;
        }

        public virtual string ToXmlString( bool useEncodingValues = true ) {
            return ToXml(new XmlDocument(), useEncodingValues).OuterXml;
        }

        /// <summary>
        /// Sets PreserveWhitespace on the given document. The element is returned without being
        /// appended anywhere, so the caller must place it.
        /// </summary>
        public virtual XmlElement ToXml( XmlDocument document = null, bool useEncodingValues = true ) {
            if (document == null)
                document = new XmlDocument();
            document.PreserveWhitespace = true;

            XmlElement result = document.CreateElement("storyboard");

            result.SetAttribute("sbid",  SBID);
            result.SetAttribute("title", Title);
            // An empty identifier is omitted, and FromXml reads the absent attribute back as "",
            // so it round-trips.
            if (!string.IsNullOrEmpty(Identifier))
                result.SetAttribute("identifier", Identifier);

            result.AppendChild(props.ToXml(document, useEncodingValues));
            result.AppendChild(children.ToXml(document, useEncodingValues));

            return result;
        }

        /// <summary>
        /// Unlike ToXml, every key is written, with null strings written as "".
        /// </summary>
        public virtual JObject ToJson( bool includeEncodingMetadata = false ) {
            return new JObject {
                ["sbid"]       = SBID ?? "",
                ["title"]      = Title ?? "",
                ["identifier"] = Identifier ?? "",
                ["properties"] = props.ToJson(includeEncodingMetadata),
                ["children"]   = children.ToJson(includeEncodingMetadata)
            };
        }

        /// <summary>
        /// Reads a storyboard; a part that fails to read is left empty and reported in issues, each message starting with path.
        /// </summary>
        public static Storyboard FromJson( JObject obj, List<string> issues, string path ) {
            if (obj == null)
                throw new ArgumentNullException("obj");

            Storyboard result = new Storyboard {
                SBID       = obj.Value<string>("sbid") ?? System.Guid.NewGuid().ToString("D"),
                Title      = obj.Value<string>("title") ?? "",
                Identifier = obj.Value<string>("identifier") ?? ""
            };

            // Each part has its own try, so if one fails the other still loads and the failed one
            // stays empty. With issues null the failure is dropped silently. Example: path "L1"
            // and SBID S1 give "L1: storyboard S1 properties parse failed: " followed by the
            // exception message.
            try {
                result.props = PersistedPropertiesCollection.FromJson(obj["properties"] as JObject);
            } catch (Exception ex) {
                if (issues != null) issues.Add(path + ": storyboard " + result.SBID + " properties parse failed: " + ex.Message);
            }

            try {
                result.children = ChildElementCollection.FromJson(obj["children"] as JObject);
            } catch (Exception ex) {
                if (issues != null) issues.Add(path + ": storyboard " + result.SBID + " children parse failed: " + ex.Message);
            }

            return result;
        }
    }
}
