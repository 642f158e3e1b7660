/*
 * Holds the summary form of a lesson without its maps or storyboards: an ID, a title, an
 * identifier, a LessonTypes value, a classification and a property collection. It converts to and
 * from a <lessonDescription> element, reading the type from a lessonType attribute and the
 * properties from a ppc child. Clone copies it, with cloned properties, under the same or a given
 * ID.
 */
using System;
using System.Xml;

namespace Impression.Persistence {
    public class LessonDescription : ICloneable {
        /// <summary>
        /// The three constructors that take no properties keep this empty initial collection; the
        /// others replace it through the Properties setter.
        /// </summary>
        protected PersistedPropertiesCollection  props    = new PersistedPropertiesCollection("properties");

        /// <summary>
        /// Default description: a new GUID as LessonID and type Unknown. Unlike Lesson's, these
        /// constructors do not chain, so each one sets every field itself.
        /// </summary>
        public LessonDescription() {
            LessonID = System.Guid.NewGuid().ToString("D");
            Title    = "New Lesson";
            Identifier = "";
            LessonType = LessonTypes.Unknown;
            Classification = "";
        }

        public LessonDescription( string title, string identifier, LessonTypes lessonType ) {
            LessonID = System.Guid.NewGuid().ToString("D");
            Title    = title;
            Identifier = identifier;
            LessonType = lessonType;
            Classification = "";
        }

        public LessonDescription( string title, string identifier, string lessonID, LessonTypes lessonType ) {
            LessonID = lessonID;
            Title    = title;
            Identifier = identifier;
            LessonType = lessonType;
            Classification = "";
        }

        /// <summary>
        /// The string and XmlElement overloads parse the properties with
        /// PersistedPropertiesCollection.FromXml.
        /// </summary>
        public LessonDescription( string title, string identifier, string lessonID, LessonTypes lessonType, string properties ) {
            LessonID = lessonID;
            Title    = title;
            Identifier = identifier;
            LessonType = lessonType;
            Classification = "";
            Properties = PersistedPropertiesCollection.FromXml(properties);
        }

        public LessonDescription( string title, string identifier, string lessonID, LessonTypes lessonType, XmlElement properties ) {
            LessonID = lessonID;
            Title    = title;
            Identifier = identifier;
            LessonType = lessonType;
            Classification = "";
            Properties = PersistedPropertiesCollection.FromXml(properties);
        }

        /// <summary>
        /// Keeps a reference to the given collection rather than a copy, so later changes made
        /// through that collection show up here.
        /// </summary>
        public LessonDescription( string title, string identifier, string lessonID, LessonTypes lessonType, PersistedPropertiesCollection properties ) {
            LessonID = lessonID;
            Title    = title;
            Identifier = identifier;
            LessonType = lessonType;
            Classification = "";
            Properties = properties;
        }

        public virtual string                        LessonID       { get; set; }
        public virtual string                        Title          { get; set; }
        public virtual string                        Identifier     { get; set; }
        public virtual LessonTypes                   LessonType     { get; set; }
        public virtual string                        Classification { get; set; }
        public virtual PersistedPropertiesCollection Properties    {
            get { return props; }
            set {
                // A null assignment stores a new empty collection, so Properties never reads back
                // null after being set.
                if (value == null)
                    value = new PersistedPropertiesCollection("properties");
                props = value;
            }
        }

        public virtual object Clone() {
            return Clone(LessonID);
        }

        /// <summary>
        /// A null or empty lessonID keeps the current ID. The copy gets cloned properties and the
        /// same classification.
        /// </summary>
        public virtual LessonDescription Clone( string lessonID ) {
            if (string.IsNullOrEmpty(lessonID))
                lessonID = LessonID;

            return new LessonDescription(Title, Identifier, lessonID, LessonType, (PersistedPropertiesCollection)Properties.Clone()) { Classification = Classification };
        }

        /// <summary>
        /// Null or empty text yields a default description with a new ID; malformed XML makes
        /// LoadXml throw.
        /// </summary>
        public static LessonDescription FromXml( string value ) {
            if (string.IsNullOrEmpty(value))
                return new LessonDescription();

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(value);
            return FromXml(doc.DocumentElement);
        }

        public static LessonDescription FromXml( XmlElement value ) {
            if (value == null)
                return new LessonDescription();
            // Only an element named exactly lessonDescription is accepted. Missing attributes read
            // as empty strings, and the lessonType text is converted by
            // LessonTypeExtensions.FromString with LessonTypes.Unknown as its first argument.
            if (value.Name != "lessonDescription")
                throw new ArgumentException("Value is not a <lessonDescription> element");

            LessonDescription result = new LessonDescription(value.GetAttribute("title"), value.GetAttribute("identifier"), value.GetAttribute("lessonid"), LessonTypeExtensions.FromString(LessonTypes.Unknown, value.GetAttribute("lessonType")));
            result.Classification = value.GetAttribute("classification");

            foreach (XmlNode child in value.ChildNodes) {
                // If several ppc children exist, the last one read wins; other children are
                // ignored.
                if (child is XmlElement && child.Name == "ppc") {
                    result.Properties = PersistedPropertiesCollection.FromXml((XmlElement)child);
                }
            }

            return result;
        }

        public virtual string ToXmlString( bool preserveDocumentID = false, bool useEncodingValues = true ) {
            return ToXml(new XmlDocument(), preserveDocumentID, useEncodingValues).OuterXml;
        }

        /// <summary>
        /// Builds a detached &lt;lessonDescription&gt; element owned by the given or a new
        /// document. Identifier and classification are written only when non-empty, lessonType
        /// always, and the properties follow as the single child.
        /// </summary>
        public virtual XmlElement ToXml( XmlDocument document = null, bool preserveDocumentID = false, bool useEncodingValues = true ) {
            if (document == null)
                document = new XmlDocument();
            document.PreserveWhitespace = true;

            XmlElement result = document.CreateElement("lessonDescription");

            result.SetAttribute("lessonid", LessonID);
            result.SetAttribute("title",    Title);
            if (Identifier != "")
                result.SetAttribute("identifier", Identifier);
            result.SetAttribute("lessonType", LessonTypeExtensions.ToString(LessonType));
            if (!string.IsNullOrEmpty(Classification))
                result.SetAttribute("classification", Classification);

            result.AppendChild(props.ToXml(document, useEncodingValues));

            return result;
        }
    }
}
