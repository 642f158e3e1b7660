/*
 * Holds a course's title, identifier, classification, two property collections, a lesson map and
 * lesson descriptions, and converts the whole set to and from a courseDescription XML element.
 * FromXml starts from a default instance and replaces each part it finds among the element's
 * children, so any part that is absent keeps the default from its field initializer. ToXml writes
 * the parts as children in a fixed order. Clone copies every part, so the copy can be edited
 * without touching the source.
 */
using System;
using System.Xml;

namespace Impression.Persistence
{
    public class CourseDescription : ICloneable
    {
        #region Fields

        /// <summary>
        /// Optional, unlike the other parts: it stays null until it is set or read from XML, and
        /// ToXml and Clone both skip it while it is null.
        /// </summary>
        protected PersistedPropertiesCollection projectProps = null;

        protected CourseMap map = new CourseMap();
        /// <summary>
        /// FromXml sends a ppc child to this field or to projectProps only by its name attribute,
        /// so the Name values that the setters and ToXml force keep the two collections apart.
        /// </summary>
        protected PersistedPropertiesCollection props = new PersistedPropertiesCollection("properties");
        protected LessonDescriptionCollection descriptions = new LessonDescriptionCollection();

        #endregion

        #region Constructor

        /// <summary>
        /// Classification starts empty, and ToXml treats an empty value as having no
        /// classification.
        /// </summary>
        public CourseDescription(string title = "New Course", string identifier = "COURSE")
        {
            this.Title = title;
            this.Identifier = identifier;
            this.Classification = "";
        }

        #endregion

        #region Properties

        public virtual string Title
        {
            get;
            set;
        }

        public virtual string Identifier
        {
            get;
            set;
        }

        public virtual string Classification
        {
            get;
            set;
        }

        public virtual PersistedPropertiesCollection Properties
        {
            get
            {
                return this.props;
            }
            set
            {
                // A null value is replaced by an empty collection, so Properties never returns
                // null and its Name is always "properties".
                this.props = (value != null) ? value : new PersistedPropertiesCollection("properties");
                this.props.Name = "properties";
            }
        }

        public virtual PersistedPropertiesCollection ProjectProperties
        {
            get
            {
                return this.projectProps;
            }
            set
            {
                // Null is accepted here, unlike in the other collection setters, and the Name is
                // only forced when there is a collection to rename.
                this.projectProps = value;
                if (this.projectProps != null)
                {
                    this.projectProps.Name = "ProjectProperties";
                }
            }
        }

        public virtual CourseMap Map
        {
            get
            {
                return this.map;
            }
            set
            {
                // Null is replaced by an empty map, so callers and ToXml can use Map without
                // checking for null.
                this.map = (value != null) ? value : new CourseMap();
            }
        }

        public virtual LessonDescriptionCollection LessonDescriptions
        {
            get
            {
                return this.descriptions;
            }
            set
            {
                this.descriptions = (value != null) ? value : new LessonDescriptionCollection();
            }
        }

        #endregion

        public virtual object Clone()
        {
            // This ICloneable entry point always asks for a deep copy of the lesson descriptions.
            return this.Clone(true);
        }

        /// <summary>
        /// Both property collections and the map are cloned whatever the value of deep; deep is
        /// only passed on to the lesson description collection's Clone.
        /// </summary>
        public virtual CourseDescription Clone(bool deep)
        {
            CourseDescription description = new CourseDescription(this.Title, this.Identifier);
            description.Classification = this.Classification;
            description.props = (PersistedPropertiesCollection)this.props.Clone();
            if (this.projectProps != null)
            {
                description.projectProps = (PersistedPropertiesCollection)this.projectProps.Clone();
            }
            description.map = (CourseMap)this.map.Clone();

            // Clone the descriptions
            description.descriptions = this.descriptions.Clone(deep);

            return description;
        }

        #region Serialization

        public static CourseDescription FromXml(string value)
        {
            // Null or empty text yields a default course rather than an exception, while malformed
            // XML makes LoadXml throw an XmlException.
            if (String.IsNullOrEmpty(value))
            {
                return new CourseDescription();
            }

            XmlDocument document = new XmlDocument();
            document.LoadXml(value);

            return CourseDescription.FromXml(document.DocumentElement);
        }

        public static CourseDescription FromXml(XmlElement value)
        {
            if (value == null)
            {
                return new CourseDescription();
            }

            // Only the root name is checked here; the switch below silently ignores child elements
            // with unknown names.
            if (value.Name != "courseDescription")
            {
                throw new ArgumentException("Value is not a <courseDescription> element");
            }

            // Missing attributes fall back to the same defaults as the constructor, and a missing
            // classification gives GetAttribute's empty string.
            string title = (value.HasAttribute("title") ? value.GetAttribute("title") : "New Course");
            string identifier = (value.HasAttribute("identifier") ? value.GetAttribute("identifier") : "COURSE");
            CourseDescription description = new CourseDescription(title, identifier);
            description.Classification = value.GetAttribute("classification");

            foreach (XmlNode node in value.ChildNodes)
            {
                // Comments, such as the classification banners that ToXml writes, and text nodes
                // are skipped. If a child name appears more than once, the last one read wins.
                if (node is XmlElement)
                {
                    switch (node.Name)
                    {
                        case "ppc":
                            if (((XmlElement)node).GetAttribute("name") == "ProjectProperties")
                            {
                                description.projectProps = PersistedPropertiesCollection.FromXml((XmlElement)node);
                            }
                            else
                            {
                                description.props = PersistedPropertiesCollection.FromXml((XmlElement)node);
                            }
                            break;

                        case "courseMap":
                            description.map = CourseMap.FromXml((XmlElement)node);
                            break;

                        case "lessonDescriptions":
                            description.descriptions = LessonDescriptionCollection.FromXml((XmlElement)node);
                            break;
                    }
                }
            }

            return description;
        }

        public virtual string ToXmlString()
        {
            // The element is built in a fresh document and never attached to it, so OuterXml gives
            // only this element's markup.
            return this.ToXml().OuterXml;
        }

        public virtual XmlElement ToXml(XmlDocument document = null)
        {
            if (document == null)
            {
                document = new XmlDocument();
            }
            // This also changes the caller's document when one is passed in.
            document.PreserveWhitespace = true;

            // The element is created but not appended, so the caller decides where it goes in the
            // document.
            XmlElement node = document.CreateElement("courseDescription");
            node.SetAttribute("title", this.Title);
            node.SetAttribute("identifier", this.Identifier);
            bool hasClassification = !String.IsNullOrEmpty(this.Classification);
            // For example, Classification "Draft" gives the comment text " ************ Draft
            // ************ ". It is written as both the first and the last child, so it brackets
            // the content.
            string comment = string.Format(" ************ {0} ************ ", this.Classification);
            if (hasClassification)
            {
                node.SetAttribute("classification", this.Classification);
                node.AppendChild(document.CreateComment(comment));
            }

            // The names are reset before writing, so the XML always carries the names that FromXml
            // looks for, even if a caller renamed the collections.
            this.props.Name = "properties";
            if (this.projectProps != null)
            {
                this.projectProps.Name = "ProjectProperties";
            }
            // Children are written in the order properties, courseMap, lessonDescriptions, then
            // project properties; FromXml matches them by name, not by position.
            node.AppendChild(this.props.ToXml(document, true));
            node.AppendChild(this.map.ToXml(document));
            node.AppendChild(this.descriptions.ToXml(document, true));
            if (this.projectProps != null)
            {
                node.AppendChild(this.projectProps.ToXml(document, true));
            }

            if (hasClassification)
            {
                node.AppendChild(document.CreateComment(comment));
            }

            return node;
        }

        #endregion
    }
}
