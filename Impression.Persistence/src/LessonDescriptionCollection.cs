/*
 * Keeps lesson descriptions in a dictionary keyed by LessonID, so it holds at most one description
 * per ID, and adding a second one with the same ID replaces the first. Enumeration goes over the
 * dictionary's values, while ToArray can order the descriptions by a CourseMap instead. It
 * round-trips as a <lessonDescriptions> element with one <lessonDescription> child per entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Impression.Persistence {
    public class LessonDescriptionCollection : IEnumerable<LessonDescription>, ICloneable {
        /// <summary>
        /// The key is the description's LessonID at the moment it was added; changing LessonID
        /// afterwards leaves the entry under its old key.
        /// </summary>
        protected Dictionary<string, LessonDescription> descriptions = new Dictionary<string, LessonDescription>();

        public LessonDescriptionCollection() {}

        /// <summary>
        /// Null is ignored. An entry with the same LessonID is removed first because Dictionary.Add
        /// throws on a duplicate key; e.g. adding two descriptions with ID x leaves only the
        /// second.
        /// </summary>
        public virtual void Add( LessonDescription description ) {
            if (description != null) {
                if (Contains(description))
                    Remove(description);
                descriptions.Add(description.LessonID, description);
            }
        }

        public virtual void Remove( LessonDescription description ) {
            if (description != null)
                Remove(description.LessonID);
        }

        /// <summary>
        /// Removing an unknown ID does nothing.
        /// </summary>
        public virtual void Remove( string lessonID ) {
            if (Contains(lessonID))
                descriptions.Remove(lessonID);
        }

        public virtual void Clear() {
            descriptions.Clear();
        }

        public virtual int Length {
            get { return descriptions.Count; }
        }

        public virtual bool Contains( LessonDescription description ) {
            return description != null && descriptions.ContainsKey(description.LessonID);
        }

        public virtual bool Contains( string lessonID ) {
            return descriptions.ContainsKey(lessonID);
        }

        /// <summary>
        /// Returns null for an unknown ID instead of throwing.
        /// </summary>
        public virtual LessonDescription this[string lessonID] {
            get {
                if (Contains(lessonID))
                    return descriptions[lessonID];
                return null;
            }
        }

        IEnumerator<LessonDescription> IEnumerable<LessonDescription>.GetEnumerator() {
            return descriptions.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return descriptions.Values.GetEnumerator();
        }

        public virtual object Clone() {
            return Clone(true);
        }

        /// <summary>
        /// A deep clone copies each description under its own ID; a shallow one shares the same
        /// description objects with this collection.
        /// </summary>
        public virtual LessonDescriptionCollection Clone( bool deep ) {
            LessonDescriptionCollection result = new LessonDescriptionCollection();

            foreach (LessonDescription lesson in this) {
                if (deep)
                    result.Add(lesson.Clone(lesson.LessonID));
                else
                    result.Add(lesson);
            }

            return result;
        }

        /// <summary>
        /// Returns null, not an empty array, when the collection is empty, whatever the map.
        /// Without a map, the order is the dictionary's enumeration order. With a map, the
        /// descriptions come in the order map.ToArray gives, and includeAll then appends every
        /// description whose ID the map does not contain. Without includeAll, the map's result is
        /// returned as is, possibly null.
        /// </summary>
        public virtual LessonDescription[] ToArray( CourseMap map = null, bool includeAll = true ) {
            List<LessonDescription> result = new List<LessonDescription>();
            if (Length == 0)
                return null;
            if (map == null) {
                foreach (LessonDescription l in this) {
                    result.Add(l);
                }
                return result.ToArray();
            }
            else {
                LessonDescription[] mapOrdered = map.ToArray(this);
                if (includeAll) {
                    if (mapOrdered != null)
                        result.AddRange(mapOrdered);

                    foreach (LessonDescription l in this)
                        if (!map.Contains(l.LessonID)) {
                            result.Add(l);
                        }
                    return result.ToArray();
                }
                else {
                    return mapOrdered;
                }
            }

        }

        /// <summary>
        /// Projects ToArray's result to IDs, turning a null result into an empty array.
        /// </summary>
        public virtual string[] ToLessonIDArray( CourseMap map = null, bool includeAll = true ) {
            LessonDescription[] asArray = ToArray(map, includeAll);
            List<string>        result  = new List<string>();
            if (asArray != null) {
                foreach (LessonDescription ld in asArray) {
                    result.Add(ld.LessonID);
                }
            }
            return result.ToArray();
        }

        public static LessonDescriptionCollection FromXml( string value ) {
            if (string.IsNullOrEmpty(value))
                return new LessonDescriptionCollection();

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(value);
            return FromXml(doc.DocumentElement);
        }

        /// <summary>
        /// Null yields an empty collection, and a wrongly named element throws. Only
        /// lessonDescription children are read, and a repeated LessonID keeps the later one through
        /// Add.
        /// </summary>
        public static LessonDescriptionCollection FromXml( XmlElement value ) {
            if (value == null)
                return new LessonDescriptionCollection();
            if (value.Name != "lessonDescriptions")
                throw new ArgumentException("Value is not a <lessonDescriptions> element");

            LessonDescriptionCollection result = new LessonDescriptionCollection();
            foreach (XmlNode child in value.ChildNodes) {
                if (child is XmlElement && child.Name == "lessonDescription") {
                    result.Add(LessonDescription.FromXml((XmlElement)child));
                }
            }

            return result;
        }

        public virtual string ToXmlString( bool useEncodingValues = true ) {
            return ToXml(new XmlDocument(), useEncodingValues).OuterXml;
        }

        /// <summary>
        /// Writes each description into a detached element in dictionary order, with
        /// preserveDocumentID passed as false.
        /// </summary>
        public virtual XmlElement ToXml( XmlDocument document = null, bool useEncodingValues = true ) {
            if (document == null)
                document = new XmlDocument();
            document.PreserveWhitespace = true;

            XmlElement result = document.CreateElement("lessonDescriptions");

            foreach (LessonDescription ld in descriptions.Values) {
                result.AppendChild(ld.ToXml(document, false, useEncodingValues));
            }

            return result;
        }

    }
}
