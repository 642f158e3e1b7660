/*
 * Keeps an ordered, nested course outline as XML under a courseMap root element and adapts the
 * general item-map operations inherited from ItemMap to lessons. Most members are thin overloads:
 * each turns a LessonDescription or Lesson into its LessonID string, or into the map element found
 * for that ID, and forwards to the string or XmlElement form of the same operation. Queries that
 * produce a sub-map (ancestors, descendants, children, linear order or a chosen set of IDs) take
 * XML from the base class and wrap it in a new CourseMap through the protected constructor. Clone
 * and FromXml give the new map a deep copy of the source root, so edits to one map leave the other
 * alone.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Impression.Persistence
{
    /// <summary>
    /// Each overload here that takes a CourseMap casts it to ItemMap before forwarding. Without the
    /// cast, C# overload resolution would pick the same CourseMap overload again and recurse until
    /// the stack overflows.
    /// </summary>
    public class CourseMap : ItemMap
    {
        #region Constructor

        /// <summary>
        /// Every public constructor ends in the (XmlDocument, string) constructor, so each map
        /// built this way gets a fresh courseMap root carrying a name attribute; the default name
        /// is New Map.
        /// </summary>
        public CourseMap()
            : this(new XmlDocument(), "New Map")
        {
        }

        public CourseMap(string mapName)
            : this(new XmlDocument(), mapName)
        {
        }

        public CourseMap(XmlDocument document)
            : this(document, "New Map")
        {
        }

        public CourseMap(XmlDocument document, string mapName)
        {
            this.XmlNodeName = "courseMap";
            this.IdAttribute = "lessonid";

            // A null document is replaced by a new one. The root is only created from the document
            // and is never appended to it, so the document serves just to make the element.
            if (document == null)
            {
                document = new XmlDocument();
            }

            this.MapRoot = document.CreateElement(this.XmlNodeName);
            // The map name travels with the root element, so Clone and FromXml carry it over in
            // the copied root.
            this.MapRoot.SetAttribute("name", mapName);
        }

        /// <summary>
        /// The GetMap methods use this constructor to wrap XML built by the base class; unlike
        /// FromXml, it does not check the element name.
        /// </summary>
        protected CourseMap(XmlElement root)
        {
            this.XmlNodeName = "courseMap";
            this.IdAttribute = "lessonid";

            this.MapRoot = root;
        }

        #endregion

        #region Extra methods

        // CONTAINS

        public virtual bool Contains(LessonDescription item)
        {
            // Presence means that ElementOf found an element for the item's LessonID; a null item
            // is looked up as the empty ID, because LessonIDOf maps null to "".
            return (this.ElementOf(item) != null);
        }

        public virtual bool Contains(Lesson item)
        {
            return (this.ElementOf(item) != null);
        }

        // ID

        public virtual string LessonIDOf(LessonDescription item)
        {
            // Null maps to an empty string rather than to null, so the string-based operations
            // further down always receive a string.
            return ((item != null) ? item.LessonID : "");
        }

        public virtual string LessonIDOf(Lesson item)
        {
            return ((item != null) ? item.LessonID : "");
        }

        public virtual string LessonIDOf(XmlElement item)
        {
            // Reads the ID back from a map element through the base class's IDOf, which lets the
            // relation queries turn their element results into IDs.
            return this.IDOf(item);
        }

        public virtual string LessonIDOf(string item)
        {
            // The string overload returns its input unchanged, so code such as
            // IndentLevelOf(string) can treat a plain ID the same way as an object.
            return item;
        }

        // ELEMENT

        public virtual XmlElement ElementOf(LessonDescription item)
        {
            // Element lookups go from the object to its LessonID and then to the string overload
            // of ElementOf, so two objects with the same LessonID resolve to the same element.
            return this.ElementOf(this.LessonIDOf(item));
        }
        
        public virtual XmlElement ElementOf(Lesson item)
        {
            return this.ElementOf(this.LessonIDOf(item));
        }

        // POSITION

        public virtual int AbsolutePositionOf(LessonDescription item)
        {
            // AbsolutePositionOf works from the ID, while the Relative queries below first look up
            // the element and pass that on.
            return this.AbsolutePositionOf(this.LessonIDOf(item));
        }
        
        public virtual int AbsolutePositionOf(Lesson item)
        {
            return this.AbsolutePositionOf(this.LessonIDOf(item));
        }

        public virtual int RelativePositionOf(LessonDescription item)
        {
            // The relative queries pass the element, so a lesson that is not in the map reaches
            // the base method as a null element, the same value that makes Contains return false.
            return this.RelativePositionOf(this.ElementOf(item));
        }

        public virtual int RelativePositionOf(Lesson item)
        {
            return this.RelativePositionOf(this.ElementOf(item));
        }

        public virtual int RelativeCountOf(LessonDescription item)
        {
            return this.RelativeCountOf(this.ElementOf(item));
        }

        public virtual int RelativeCountOf(Lesson item)
        {
            return this.RelativeCountOf(this.ElementOf(item));
        }

        public virtual string RelativePathOf(LessonDescription item)
        {
            return this.RelativePathOf(this.ElementOf(item));
        }

        public virtual string RelativePathOf(Lesson item)
        {
            return this.RelativePathOf(this.ElementOf(item));
        }

        public virtual int IndentLevelOf(LessonDescription item)
        {
            return this.IndentLevelOf(this.LessonIDOf(item));
        }

        public virtual int IndentLevelOf(Lesson item)
        {
            return this.IndentLevelOf(this.LessonIDOf(item));
        }

        public virtual int IndentLevelOf(string item)
        {
            // Empty IDs and IDs not found in the map return -1. Any ID that passes this check goes
            // through the loop at least once, so a real depth is always 1 or more.
            if (String.IsNullOrEmpty(item) || !this.Contains(item))
            {
                return -1;
            }

            // Walks up with ParentOf and counts the steps until it returns an empty string. For
            // example, for lesson C whose parent is B, where ParentOf(B) yields "", the chain C →
            // B → "" gives level 2; a lesson whose ParentOf yields "" at once gives level 1.
            int level = 0;
            string ancestor = this.LessonIDOf(item);

            while (ancestor != "")
            {
                ancestor = this.ParentOf(ancestor);
                level++;
            }

            return level;
        }

        public virtual int SortPositionOf(LessonDescription item)
        {
            return this.SortPositionOf(this.LessonIDOf(item));
        }
        
        public virtual int SortPositionOf(Lesson item)
        {
            return this.SortPositionOf(this.LessonIDOf(item));
        }

        public virtual int SortPositionOf(string item)
        {
            // The sort position is defined as RelativePositionOf for the ID, not
            // AbsolutePositionOf; the LessonDescription and Lesson forms reach it through
            // LessonIDOf.
            return this.RelativePositionOf(item);
        }

        // RELATIONS

        public virtual string FirstLessonID()
        {
            // The first and last lesson IDs come from the same relation lookup as the sibling
            // queries, called with an empty item and the _firstStoryboard or _lastStoryboard key.
            return this.RelativeOf("", "_firstStoryboard");
        }

        public virtual string LastLessonID()
        {
            return this.RelativeOf("", "_lastStoryboard");
        }

        /// <summary>
        /// Each relation wrapper from here on differs only in the key string it passes to
        /// RelativeOf. The base class does the matching on that key, so a new relation needs the
        /// exact key the base class expects.
        /// </summary>
        public virtual string FirstSiblingOf(LessonDescription item)
        {
            return this.RelativeOf(item, "_firstSibling");
        }

        public virtual string FirstSiblingOf(Lesson item)
        {
            return this.RelativeOf(item, "_firstSibling");
        }

        public virtual string LastSiblingOf(LessonDescription item)
        {
            return this.RelativeOf(item, "_lastSibling");
        }

        public virtual string LastSiblingOf(Lesson item)
        {
            return this.RelativeOf(item, "_lastSibling");
        }

        public virtual string NextSiblingOf(LessonDescription item)
        {
            return this.RelativeOf(item, "_nextSibling");
        }

        public virtual string NextSiblingOf(Lesson item)
        {
            return this.RelativeOf(item, "_nextSibling");
        }

        public virtual string PreviousSiblingOf(LessonDescription item)
        {
            return this.RelativeOf(item, "_previousSibling");
        }

        public virtual string PreviousSiblingOf(Lesson item)
        {
            return this.RelativeOf(item, "_previousSibling");
        }

        public virtual string FirstChildOf(LessonDescription item)
        {
            return this.RelativeOf(item, "_firstChild");
        }

        public virtual string FirstChildOf(Lesson item)
        {
            return this.RelativeOf(item, "_firstChild");
        }

        public virtual string LastChildOf(LessonDescription item)
        {
            return this.RelativeOf(item, "_lastChild");
        }

        public virtual string LastChildOf(Lesson item)
        {
            return this.RelativeOf(item, "_lastChild");
        }

        public virtual string ParentOf(LessonDescription item)
        {
            return this.RelativeOf(item, "_parent");
        }

        public virtual string ParentOf(Lesson item)
        {
            return this.RelativeOf(item, "_parent");
        }

        public virtual string TopAncestorOf(LessonDescription item)
        {
            return this.RelativeOf(item, "_topAncestor");
        }

        public virtual string TopAncestorOf(Lesson item)
        {
            return this.RelativeOf(item, "_topAncestor");
        }

        public virtual string LastDescendantOf(LessonDescription item)
        {
            return this.RelativeOf(item, "_lastDescendant");
        }

        public virtual string LastDescendantOf(Lesson item)
        {
            return this.RelativeOf(item, "_lastDescendant");
        }

        public virtual string NextLinearOf(LessonDescription item)
        {
            return this.RelativeOf(item, "_nextLinear");
        }

        public virtual string NextLinearOf(Lesson item)
        {
            return this.RelativeOf(item, "_nextLinear");
        }

        public virtual string PreviousLinearOf(LessonDescription item)
        {
            return this.RelativeOf(item, "_previousLinear");
        }

        public virtual string PreviousLinearOf(Lesson item)
        {
            return this.RelativeOf(item, "_previousLinear");
        }

        public virtual string RelativeOf(LessonDescription item, string relativeLocation)
        {
            // The item's element is looked up first, the related element is found from it, and the
            // result is turned back into an ID, so every relation query returns a lesson ID string
            // rather than an element or an object.
            return this.LessonIDOf(this.RelativeElementOf(this.ElementOf(item), relativeLocation));
        }

        public virtual string RelativeOf(Lesson item, string relativeLocation)
        {
            return this.LessonIDOf(this.RelativeElementOf(this.ElementOf(item), relativeLocation));
        }

        /// <summary>
        /// Each IsAncestorOf overload turns both arguments into map elements with ElementOf and
        /// defers to the XmlElement pair overload, so the ancestry rule lives in one place. String
        /// and XmlElement arguments go through the base class's ElementOf overloads.
        /// </summary>
        public virtual bool IsAncestorOf(LessonDescription item, LessonDescription relative)
        {
            return this.IsAncestorOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsAncestorOf(LessonDescription item, Lesson relative)
        {
            return this.IsAncestorOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsAncestorOf(LessonDescription item, string relative)
        {
            // The mixed overloads with a string or XmlElement on one side are needed because each
            // IsDescendantOf overload swaps its arguments and must find a matching IsAncestorOf
            // here.
            return this.IsAncestorOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsAncestorOf(LessonDescription item, XmlElement relative)
        {
            return this.IsAncestorOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsAncestorOf(Lesson item, LessonDescription relative)
        {
            return this.IsAncestorOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsAncestorOf(Lesson item, Lesson relative)
        {
            return this.IsAncestorOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsAncestorOf(Lesson item, string relative)
        {
            return this.IsAncestorOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsAncestorOf(Lesson item, XmlElement relative)
        {
            return this.IsAncestorOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsAncestorOf(string item, LessonDescription relative)
        {
            return this.IsAncestorOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsAncestorOf(string item, Lesson relative)
        {
            return this.IsAncestorOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsAncestorOf(XmlElement item, LessonDescription relative)
        {
            return this.IsAncestorOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsAncestorOf(XmlElement item, Lesson relative)
        {
            return this.IsAncestorOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsDescendantOf(LessonDescription item, LessonDescription relative)
        {
            // Descendant is the reverse of ancestor: item is a descendant of relative exactly when
            // relative is an ancestor of item, so the two arguments are swapped.
            return this.IsAncestorOf(relative, item);
        }

        public virtual bool IsDescendantOf(LessonDescription item, Lesson relative)
        {
            return this.IsAncestorOf(relative, item);
        }

        public virtual bool IsDescendantOf(LessonDescription item, string relative)
        {
            // For example, IsDescendantOf(LessonDescription, string) becomes IsAncestorOf(string,
            // LessonDescription), one of the overloads defined above; every swapped pair has such
            // a match.
            return this.IsAncestorOf(relative, item);
        }

        public virtual bool IsDescendantOf(LessonDescription item, XmlElement relative)
        {
            return this.IsAncestorOf(relative, item);
        }

        public virtual bool IsDescendantOf(Lesson item, LessonDescription relative)
        {
            return this.IsAncestorOf(relative, item);
        }

        public virtual bool IsDescendantOf(Lesson item, Lesson relative)
        {
            return this.IsAncestorOf(relative, item);
        }

        public virtual bool IsDescendantOf(Lesson item, string relative)
        {
            return this.IsAncestorOf(relative, item);
        }

        public virtual bool IsDescendantOf(Lesson item, XmlElement relative)
        {
            return this.IsAncestorOf(relative, item);
        }

        public virtual bool IsDescendantOf(string item, LessonDescription relative)
        {
            return this.IsAncestorOf(relative, item);
        }

        public virtual bool IsDescendantOf(string item, Lesson relative)
        {
            return this.IsAncestorOf(relative, item);
        }

        public virtual bool IsDescendantOf(XmlElement item, LessonDescription relative)
        {
            return this.IsAncestorOf(relative, item);
        }

        public virtual bool IsDescendantOf(XmlElement item, Lesson relative)
        {
            return this.IsAncestorOf(relative, item);
        }

        /// <summary>
        /// Like IsAncestorOf, each IsChildOf overload turns both sides into elements and lets the
        /// XmlElement pair overload decide.
        /// </summary>
        public virtual bool IsChildOf(LessonDescription item, LessonDescription relative)
        {
            return this.IsChildOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsChildOf(LessonDescription item, Lesson relative)
        {
            return this.IsChildOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsChildOf(LessonDescription item, string relative)
        {
            return this.IsChildOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsChildOf(LessonDescription item, XmlElement relative)
        {
            return this.IsChildOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsChildOf(Lesson item, LessonDescription relative)
        {
            return this.IsChildOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsChildOf(Lesson item, Lesson relative)
        {
            return this.IsChildOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsChildOf(Lesson item, string relative)
        {
            return this.IsChildOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsChildOf(Lesson item, XmlElement relative)
        {
            return this.IsChildOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsChildOf(string item, LessonDescription relative)
        {
            return this.IsChildOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsChildOf(string item, Lesson relative)
        {
            return this.IsChildOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsChildOf(XmlElement item, LessonDescription relative)
        {
            return this.IsChildOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsChildOf(XmlElement item, Lesson relative)
        {
            return this.IsChildOf(this.ElementOf(item), this.ElementOf(relative));
        }

        /// <summary>
        /// Siblings follow the same pattern: both sides become elements, and the XmlElement pair
        /// overload decides.
        /// </summary>
        public virtual bool IsSiblingOf(LessonDescription item, LessonDescription relative)
        {
            return this.IsSiblingOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsSiblingOf(LessonDescription item, Lesson relative)
        {
            return this.IsSiblingOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsSiblingOf(LessonDescription item, string relative)
        {
            return this.IsSiblingOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsSiblingOf(LessonDescription item, XmlElement relative)
        {
            return this.IsSiblingOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsSiblingOf(Lesson item, LessonDescription relative)
        {
            return this.IsSiblingOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsSiblingOf(Lesson item, Lesson relative)
        {
            return this.IsSiblingOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsSiblingOf(Lesson item, string relative)
        {
            return this.IsSiblingOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsSiblingOf(Lesson item, XmlElement relative)
        {
            return this.IsSiblingOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsSiblingOf(string item, LessonDescription relative)
        {
            return this.IsSiblingOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsSiblingOf(string item, Lesson relative)
        {
            return this.IsSiblingOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsSiblingOf(XmlElement item, LessonDescription relative)
        {
            return this.IsSiblingOf(this.ElementOf(item), this.ElementOf(relative));
        }

        public virtual bool IsSiblingOf(XmlElement item, Lesson relative)
        {
            return this.IsSiblingOf(this.ElementOf(item), this.ElementOf(relative));
        }

        // MAP

        protected virtual LocationData ResolveLocation(LocationData location, LessonDescription current)
        {
            // These protected hooks let subclasses resolve a location from a lesson object by way
            // of its ID.
            return this.ResolveLocation(location, this.LessonIDOf(current));
        }

        protected virtual LocationData ResolveLocation(LocationData location, Lesson current)
        {
            return this.ResolveLocation(location, this.LessonIDOf(current));
        }

        public virtual CourseMap GetMapFromCollection(LessonDescriptionCollection descriptions, bool appendMissing = false)
        {
            // descriptions must not be null, because ToLessonIDArray is called on it directly.
            // appendMissing is passed unchanged to the base XML builder, and the resulting XML is
            // wrapped in a new CourseMap.
            return new CourseMap(this.GetMapXmlFromIDArray(descriptions.ToLessonIDArray(null, true), appendMissing));
        }

        public virtual CourseMap GetMapFromLessonIDArray(string[] lessonIDs)
        {
            // Works like GetMapFromCollection, but with appendMissing fixed to false and the IDs
            // supplied directly.
            return new CourseMap(this.GetMapXmlFromIDArray(lessonIDs, false));
        }

        public virtual CourseMap GetMapOfAncestors(LessonDescription current)
        {
            return this.GetMapOfAncestors(this.LessonIDOf(current));
        }

        public virtual CourseMap GetMapOfAncestors(Lesson current)
        {
            return this.GetMapOfAncestors(this.LessonIDOf(current));
        }

        public virtual CourseMap GetMapOfAncestors(string current)
        {
            // The ancestor, descendant, children and linear maps are all new CourseMap objects
            // built around XML from the base class; this map's own root is not replaced.
            return new CourseMap(this.GetMapXmlOfAncestors(current));
        }

        public virtual CourseMap GetMapOfDescendants(LessonDescription parent)
        {
            return this.GetMapOfDescendants(this.LessonIDOf(parent));
        }

        public virtual CourseMap GetMapOfDescendants(Lesson parent)
        {
            return this.GetMapOfDescendants(this.LessonIDOf(parent));
        }

        public virtual CourseMap GetMapOfDescendants(string parent)
        {

            return new CourseMap(this.GetMapXmlOfDescendants(parent));
        }

        public virtual CourseMap GetMapOfChildren(LessonDescription parent, bool deep = true)
        {
            return this.GetMapOfChildren(this.LessonIDOf(parent), deep);
        }

        public virtual CourseMap GetMapOfChildren(Lesson parent, bool deep = true)
        {
            return this.GetMapOfChildren(this.LessonIDOf(parent), deep);
        }

        public virtual CourseMap GetMapOfChildren(string parent, bool deep = true)
        {
            // deep defaults to true in every GetMapOfChildren overload and is passed through
            // unchanged.
            return new CourseMap(this.GetMapXmlOfChildren(parent, deep));
        }

        public virtual CourseMap GetLinearMap()
        {
            return new CourseMap(this.GetLinearMapXml());
        }

        public virtual void Append(LessonDescription item)
        {
            // Appending uses only the lesson's ID; a null item is passed on as the empty ID that
            // LessonIDOf returns for null.
            this.Append(this.LessonIDOf(item));
        }

        public virtual void Append(Lesson item)
        {
            this.Append(this.LessonIDOf(item));
        }

        public virtual void Append(CourseMap item)
        {
            // The cast selects the inherited ItemMap overload; Append(item) without it would bind
            // to this same method again.
            this.Append((ItemMap)item);
        }

        public virtual void InsertBefore(LessonDescription current, LessonDescription item)
        {
            // Both sides are reduced to IDs, and the string pair overload does the insertion.
            this.InsertBefore(this.LessonIDOf(current), this.LessonIDOf(item));
        }

        public virtual void InsertBefore(LessonDescription current, Lesson item)
        {
            this.InsertBefore(this.LessonIDOf(current), this.LessonIDOf(item));
        }

        public virtual void InsertBefore(LessonDescription current, CourseMap item)
        {
            // A CourseMap item goes to InsertBefore(string, CourseMap), which casts it so that the
            // base ItemMap overload receives it.
            this.InsertBefore(this.LessonIDOf(current), item);
        }

        public virtual void InsertBefore(LessonDescription current, string[] item)
        {
            // Only current is converted; the ID array is forwarded as it is.
            this.InsertBefore(this.LessonIDOf(current), item);
        }

        public virtual void InsertBefore(LessonDescription current, string item)
        {
            this.InsertBefore(this.LessonIDOf(current), item);
        }

        public virtual void InsertBefore(Lesson current, LessonDescription item)
        {
            this.InsertBefore(this.LessonIDOf(current), this.LessonIDOf(item));
        }

        public virtual void InsertBefore(Lesson current, Lesson item)
        {
            this.InsertBefore(this.LessonIDOf(current), this.LessonIDOf(item));
        }

        public virtual void InsertBefore(Lesson current, CourseMap item)
        {
            this.InsertBefore(this.LessonIDOf(current), item);
        }

        public virtual void InsertBefore(Lesson current, string[] item)
        {
            this.InsertBefore(this.LessonIDOf(current), item);
        }

        public virtual void InsertBefore(Lesson current, string item)
        {
            this.InsertBefore(this.LessonIDOf(current), item);
        }

        public virtual void InsertBefore(string current, LessonDescription item)
        {
            this.InsertBefore(current, this.LessonIDOf(item));
        }

        public virtual void InsertBefore(string current, Lesson item)
        {
            this.InsertBefore(current, this.LessonIDOf(item));
        }

        public virtual void InsertBefore(string current, CourseMap item)
        {
            // The cast is needed for the same reason as in Append(CourseMap), to avoid calling
            // this method again.
            this.InsertBefore(current, (ItemMap)item);
        }

        public virtual void InsertAfter(LessonDescription current, LessonDescription item)
        {
            // InsertAfter mirrors the InsertBefore overload set and uses the same conversions and
            // the same CourseMap cast.
            this.InsertAfter(this.LessonIDOf(current), this.LessonIDOf(item));
        }

        public virtual void InsertAfter(LessonDescription current, Lesson item)
        {
            this.InsertAfter(this.LessonIDOf(current), this.LessonIDOf(item));
        }

        public virtual void InsertAfter(LessonDescription current, CourseMap item)
        {
            this.InsertAfter(this.LessonIDOf(current), item);
        }

        public virtual void InsertAfter(LessonDescription current, string[] item)
        {
            this.InsertAfter(this.LessonIDOf(current), item);
        }

        public virtual void InsertAfter(LessonDescription current, string item)
        {
            this.InsertAfter(this.LessonIDOf(current), item);
        }

        public virtual void InsertAfter(Lesson current, LessonDescription item)
        {
            this.InsertAfter(this.LessonIDOf(current), this.LessonIDOf(item));
        }

        public virtual void InsertAfter(Lesson current, Lesson item)
        {
            this.InsertAfter(this.LessonIDOf(current), this.LessonIDOf(item));
        }

        public virtual void InsertAfter(Lesson current, CourseMap item)
        {
            this.InsertAfter(this.LessonIDOf(current), item);
        }

        public virtual void InsertAfter(Lesson current, string[] item)
        {
            this.InsertAfter(this.LessonIDOf(current), item);
        }

        public virtual void InsertAfter(Lesson current, string item)
        {
            this.InsertAfter(this.LessonIDOf(current), item);
        }

        public virtual void InsertAfter(string current, LessonDescription item)
        {
            this.InsertAfter(current, this.LessonIDOf(item));
        }

        public virtual void InsertAfter(string current, Lesson item)
        {
            this.InsertAfter(current, this.LessonIDOf(item));
        }

        public virtual void InsertAfter(string current, CourseMap item)
        {
            // The cast selects the ItemMap overload and stops this method from calling itself.
            this.InsertAfter(current, (ItemMap)item);
        }

        public virtual void AppendChild(LessonDescription parent, LessonDescription child)
        {
            // The parent and the child are both reduced to IDs, and the string pair overload does
            // the work.
            this.AppendChild(this.LessonIDOf(parent), this.LessonIDOf(child));
        }

        public virtual void AppendChild(LessonDescription parent, Lesson child)
        {
            this.AppendChild(this.LessonIDOf(parent), this.LessonIDOf(child));
        }

        public virtual void AppendChild(LessonDescription parent, CourseMap child)
        {
            // CourseMap children go through AppendChild(string, CourseMap), which casts them to
            // ItemMap.
            this.AppendChild(this.LessonIDOf(parent), child);
        }

        public virtual void AppendChild(LessonDescription parent, string[] child)
        {
            this.AppendChild(this.LessonIDOf(parent), child);
        }

        public virtual void AppendChild(LessonDescription parent, string child)
        {
            this.AppendChild(this.LessonIDOf(parent), child);
        }

        public virtual void AppendChild(Lesson parent, LessonDescription child)
        {
            this.AppendChild(this.LessonIDOf(parent), this.LessonIDOf(child));
        }

        public virtual void AppendChild(Lesson parent, Lesson child)
        {
            this.AppendChild(this.LessonIDOf(parent), this.LessonIDOf(child));
        }

        public virtual void AppendChild(Lesson parent, CourseMap child)
        {
            this.AppendChild(this.LessonIDOf(parent), child);
        }

        public virtual void AppendChild(Lesson parent, string[] child)
        {
            this.AppendChild(this.LessonIDOf(parent), child);
        }

        public virtual void AppendChild(Lesson parent, string child)
        {
            this.AppendChild(this.LessonIDOf(parent), child);
        }

        public virtual void AppendChild(string parent, LessonDescription child)
        {
            this.AppendChild(parent, this.LessonIDOf(child));
        }

        public virtual void AppendChild(string parent, Lesson child)
        {
            this.AppendChild(parent, this.LessonIDOf(child));
        }

        public virtual void AppendChild(string parent, CourseMap child)
        {
            // The cast selects the ItemMap overload and stops this method from calling itself.
            this.AppendChild(parent, (ItemMap)child);
        }

        public virtual void PrependChild(LessonDescription parent, LessonDescription child)
        {
            // PrependChild mirrors the AppendChild overload set, with the same conversions and the
            // same CourseMap cast.
            this.PrependChild(this.LessonIDOf(parent), this.LessonIDOf(child));
        }

        public virtual void PrependChild(LessonDescription parent, Lesson child)
        {
            this.PrependChild(this.LessonIDOf(parent), this.LessonIDOf(child));
        }

        public virtual void PrependChild(LessonDescription parent, CourseMap child)
        {
            this.PrependChild(this.LessonIDOf(parent), child);
        }

        public virtual void PrependChild(LessonDescription parent, string[] child)
        {
            this.PrependChild(this.LessonIDOf(parent), child);
        }

        public virtual void PrependChild(LessonDescription parent, string child)
        {
            this.PrependChild(this.LessonIDOf(parent), child);
        }

        public virtual void PrependChild(Lesson parent, LessonDescription child)
        {
            this.PrependChild(this.LessonIDOf(parent), this.LessonIDOf(child));
        }

        public virtual void PrependChild(Lesson parent, Lesson child)
        {
            this.PrependChild(this.LessonIDOf(parent), this.LessonIDOf(child));
        }

        public virtual void PrependChild(Lesson parent, CourseMap child)
        {
            this.PrependChild(this.LessonIDOf(parent), child);
        }

        public virtual void PrependChild(Lesson parent, string[] child)
        {
            this.PrependChild(this.LessonIDOf(parent), child);
        }

        public virtual void PrependChild(Lesson parent, string child)
        {
            this.PrependChild(this.LessonIDOf(parent), child);
        }

        public virtual void PrependChild(string parent, LessonDescription child)
        {
            this.PrependChild(parent, this.LessonIDOf(child));
        }

        public virtual void PrependChild(string parent, Lesson child)
        {
            this.PrependChild(parent, this.LessonIDOf(child));
        }

        public virtual void PrependChild(string parent, CourseMap child)
        {
            // The cast selects the ItemMap overload and stops this method from calling itself.
            this.PrependChild(parent, (ItemMap)child);
        }

        public virtual void Remove(LessonDescription item, bool deep = false)
        {
            // Remove looks up the element first, so an item that is not in the map reaches the
            // base Remove as a null element; deep defaults to false.
            this.Remove(this.ElementOf(item), deep);
        }

        public virtual void Remove(Lesson item, bool deep = false)
        {
            this.Remove(this.ElementOf(item), deep);
        }

        public virtual void Remove(CourseMap item, bool deep = false)
        {
            // The cast selects the ItemMap overload and stops this method from calling itself.
            this.Remove((ItemMap)item, deep);
        }

        public virtual LessonDescription[] ToArray(LessonDescriptionCollection descriptions)
        {
            List<LessonDescription> lessonList = new List<LessonDescription>();

            // An empty map or null descriptions skip the loop and lead to the null return below.
            if ((this.Length > 0) && descriptions != null)
            {
                // ".//item" selects item elements at any depth in document order, so a parent item
                // always comes before any item nested inside it.
                foreach (XmlNode node in this.MapRoot.SelectNodes(".//item"))
                {
                    // IDs with no matching description are skipped, and an ID that appears twice
                    // in the map adds the same description twice.
                    if (node is XmlElement && descriptions.Contains(this.LessonIDOf(node as XmlElement)))
                    {
                        lessonList.Add(descriptions[this.LessonIDOf(node as XmlElement)]);
                    }
                }
            }
                
            // When nothing matches, the method returns null rather than an empty array, so callers
            // must check for null.
            return ((lessonList.Count > 0) ? lessonList.ToArray() : null);
        }

        public virtual LessonDescriptionCollection ToCollection(LessonDescriptionCollection descriptions)
        {
            // Unlike ToArray, this method returns an empty collection, never null, when nothing
            // matches.
            LessonDescriptionCollection lessonDescriptions = new LessonDescriptionCollection();

            if ((this.Length > 0) && descriptions != null)
            {
                foreach (XmlNode node in this.MapRoot.SelectNodes(".//item"))
                {
                    if (node is XmlElement && descriptions.Contains(this.LessonIDOf(node as XmlElement)))
                    {
                        // Descriptions are added in the same document order that ToArray uses.
                        lessonDescriptions.Add(descriptions[this.LessonIDOf(node as XmlElement)]);
                    }
                }
            }

            return lessonDescriptions;
        }
        #endregion

        #region IClonable Members

        public override object Clone()
        {
            // Cloning goes through FromXml, which deep-copies the root, so Clone throws
            // ArgumentException for a root not named courseMap and returns an empty map when
            // MapRoot is null.
            return CourseMap.FromXml(this.MapRoot);
        }

        #endregion

        #region Serialization

        public static CourseMap FromXml(string value)
        {
            // Null or empty text gives a new empty map named New Map, while malformed XML makes
            // LoadXml throw an XmlException.
            if (String.IsNullOrEmpty(value))
            {
                return new CourseMap();
            }

            XmlDocument document = new XmlDocument();
            document.LoadXml(value);

            return CourseMap.FromXml(document.DocumentElement);
        }

        public static CourseMap FromXml(XmlElement value)
        {
            if (value == null)
            {
                // A null element gives an empty map rather than an exception.
                return new CourseMap();
            }

            if (value.Name != "courseMap")
            {
                throw new ArgumentException("Value is not a <courseMap> element");
            }

            // The default constructor first builds a root that the initializer then replaces with
            // a deep copy of value. CloneNode(true) returns a copy with no parent that still
            // belongs to value's document, and its name attribute is the one value carried.
            return new CourseMap() { MapRoot = (XmlElement)value.CloneNode(true) };
        }

        #endregion
    }
}
