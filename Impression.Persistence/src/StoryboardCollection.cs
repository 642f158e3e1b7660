/*
 * Keeps storyboards in a dictionary keyed by SBID, so there is at most one per SBID. Reads and
 * writes them as a <storyboards> XML element holding one <storyboard> per entry. ToSBIDArray
 * orders the SBIDs by a lesson map. Clone copies the collection, either cloning each storyboard or
 * sharing them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Impression.Persistence {
    public class StoryboardCollection : IEnumerable<Storyboard>, ICloneable {
        protected Dictionary<string, Storyboard> storyboards = new Dictionary<string, Storyboard>();

        public StoryboardCollection() {}

        /// <summary>
        /// Null is ignored. A storyboard whose SBID is already present replaces the stored one. A
        /// null SBID makes Dictionary.Add throw ArgumentNullException.
        /// </summary>
        public virtual void Add( Storyboard storyboard ) {
            if (storyboard != null) {
                if (Contains(storyboard.SBID))
                    storyboards.Remove(storyboard.SBID);
                storyboards.Add(storyboard.SBID, storyboard);
            }
        }

        /// <summary>
        /// Testing for null first keeps ContainsKey from throwing, so a null SBID reads as absent
        /// here and gives null from the indexer.
        /// </summary>
        public virtual bool Contains( string sbid ) {
            return sbid != null && storyboards.ContainsKey(sbid);
        }

        public virtual Storyboard this[string sbid] {
            get {
                if (Contains(sbid))
                    return storyboards[sbid];
                return null;
            }
        }

        /// <summary>
        /// Both enumerators walk the dictionary values, whose order Dictionary does not define.
        /// Changing the collection while iterating throws.
        /// </summary>
        IEnumerator<Storyboard> IEnumerable<Storyboard>.GetEnumerator() {
            return storyboards.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return storyboards.Values.GetEnumerator();
        }

        public virtual object Clone() {
            return Clone(true);
        }

        /// <summary>
        /// A shallow clone shares the Storyboard objects, so an edit to one shows in both
        /// collections.
        /// </summary>
        public virtual StoryboardCollection Clone( bool deep ) {
            StoryboardCollection result = new StoryboardCollection();

            foreach (Storyboard sb in this) {
                if (deep)
                    result.Add((Storyboard)sb.Clone());
                else
                    result.Add(sb);
            }

            return result;
        }

        /// <summary>
        /// The SBIDs in map order when a map is given, followed by those the map lacks when includeAll is set.
        /// </summary>
        public virtual string[] ToSBIDArray( LessonMap map = null, bool includeAll = true ) {
            List<string> result = new List<string>();
            Storyboard[] mapOrdered = (map != null ? map.ToArray(this) : null);
            if (mapOrdered != null) {
                foreach (Storyboard sb in mapOrdered)
                    result.Add(sb.SBID);
            }
            // Example: with S1, S2 and S3 stored and a map whose ToArray gives S2 then S1, the
            // result is S2, S1, S3. With includeAll false it is just S2, S1. With no map, every
            // SBID is listed in enumeration order.
            if (map == null || includeAll) {
                foreach (Storyboard sb in this)
                    if (map == null || !map.Contains(sb.SBID))
                        result.Add(sb.SBID);
            }
            return result.ToArray();
        }

        public static StoryboardCollection FromXml( XmlElement value ) {
            if (value == null)
                return new StoryboardCollection();
            if (value.Name != "storyboards")
                throw new ArgumentException("Value is not a <storyboards> element");

            StoryboardCollection result = new StoryboardCollection();
            // Each storyboard goes through Add, so a later one with the same SBID replaces an
            // earlier one. Every storyboard lacking an sbid attribute gets SBID "", and only the
            // last of them is kept.
            foreach (XmlNode child in value.ChildNodes) {
                if (child is XmlElement && child.Name == "storyboard") {
                    result.Add(Storyboard.FromXml((XmlElement)child));
                }
            }

            return result;
        }

        public virtual XmlElement ToXml( XmlDocument document = null, bool useEncodingValues = true ) {
            if (document == null)
                document = new XmlDocument();
            document.PreserveWhitespace = true;

            XmlElement result = document.CreateElement("storyboards");

            foreach (Storyboard sb in storyboards.Values) {
                result.AppendChild(sb.ToXml(document, useEncodingValues));
            }

            return result;
        }
    }
}
