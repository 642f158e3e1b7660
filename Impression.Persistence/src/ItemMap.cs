/*
 * Keeps an ordered tree of "item" elements under an XmlElement root and answers position and
 * navigation questions about it, using an id attribute whose name can be changed. Items are found
 * by id through XPath, and most overloads pass through ElementOf and RelativeElementOf, so many
 * element arguments are looked up again through their id. Methods that move a single id make a
 * shallow copy, remove the original with its element children lifted into the old place, then
 * insert the copy, so the item moves without its subtree. The subset methods build detached trees
 * in new documents that keep the nesting among the selected items. A subclass must assign MapRoot
 * before any member that reads it is called.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Impression.Persistence
{
    /// <summary>
    /// Subclasses supply MapRoot and Clone. They can override XmlNodeName and IdAttribute to rename
    /// the roots made by NewRootElement and the attribute used in every id lookup.
    /// </summary>
    public abstract class ItemMap : ICloneable
    {
        public abstract object Clone();

        /// <summary>
        /// Element name given to roots made by NewRootElement; items themselves are always created
        /// as "item".
        /// </summary>
        protected virtual string XmlNodeName { get; set; }
        /// <summary>
        /// Holds the name of the id attribute. It is spliced into every XPath lookup, so it must be
        /// a valid XML attribute name.
        /// </summary>
        protected virtual string IdAttribute { get; set; }

        /// <summary>
        /// The constructor leaves MapRoot unset, so Name, Length and all lookups fail until a
        /// subclass assigns it.
        /// </summary>
        protected ItemMap()
        {
            XmlNodeName = "itemMap";
            IdAttribute = "id";
        }

        //Map Data
        public virtual string Name
        {
            // The name is stored in the "name" attribute of MapRoot; GetAttribute returns an empty
            // string when the attribute is absent.
            get => MapRoot.GetAttribute("name");
            set => MapRoot.SetAttribute("name", value);
        }

        public virtual XmlElement MapRoot { get; protected set; }

        /// <summary>
        /// "//item" is an absolute path, so the count starts from the top of the tree MapRoot
        /// belongs to rather than from MapRoot itself, and nested items count at every depth.
        /// </summary>
        public virtual int Length => MapRoot.SelectNodes("//item").Count;

        //Item Data
        public virtual bool Contains(XmlElement item)
        {
            // The check goes through the element's id, so a different element that carries an id
            // present in this map also counts as contained.
            return ElementOf(item) != null;
        }

        public virtual bool Contains(string item)
        {
            return ElementOf(item) != null;
        }

        public virtual string IDOf(XmlElement item)
        {
            // A null element yields an empty string, which every id lookup treats as not found.
            return item != null ? item.GetAttribute(IdAttribute) : "";
        }

        /// <summary>
        /// A string already is an id, which lets string and element overloads share code by calling
        /// IDOf on either.
        /// </summary>
        public virtual string IDOf(string item)
        {
            return item;
        }

        public virtual XmlElement ElementOf(XmlElement item)
        {
            // Looks the element up again by id, so an element from another tree maps to this map's
            // element with the same id, or to null.
            return ElementOf(IDOf(item));
        }

        public virtual XmlElement ElementOf(string item)
        {
            // Null or empty ids never match; FirstID and LastID rely on this to hand a null item
            // to RelativeElementOf.
            if (string.IsNullOrEmpty(item))
            {
                return null;
            }

            // XPathLiteral quotes the id, so ids that contain quotes still form a valid predicate.
            // With duplicate ids, only the first match in document order is returned.
            var found = MapRoot.SelectNodes(
                "//item[@" + IdAttribute + " = " + XPathLiteral(item) + "]");

            return found.Count < 1 ? null : found.Item(0) as XmlElement;
        }

        protected virtual XmlElement GetParent(XmlElement element)
        {
            // The cast makes the result null when the parent is the document itself or there is no
            // parent; top-level items get MapRoot.
            return element.ParentNode as XmlElement;
        }

        public virtual int AbsolutePositionOf(XmlElement item)
        {
            return AbsolutePositionOf(IDOf(item));
        }

        /// <summary>
        /// Returns a 1-based index in document (pre-order) order across all nesting levels. For A
        /// containing B, followed by C, the positions are A=1, B=2, C=3. Unknown or empty ids give
        /// -1.
        /// </summary>
        public virtual int AbsolutePositionOf(string item)
        {
            // The Contains check returns -1 for unknown ids before any scan of all items.
            if (string.IsNullOrEmpty(item) || !Contains(item))
            {
                return -1;
            }

            var nodes = MapRoot.SelectNodes("//item");

            for (var i = 0; i < nodes.Count; i++)
            {
                if (nodes.Item(i) is XmlElement &&
                    (nodes.Item(i) as XmlElement)
                    .GetAttribute(IdAttribute) == item)
                {
                    return i + 1;
                }
            }

            return -1;
        }

        public virtual int RelativePositionOf(string item)
        {
            return RelativePositionOf(ElementOf(item));
        }

        /// <summary>
        /// Counts 1-based among the element siblings under the same parent, including elements that
        /// are not items; text and comment nodes are skipped. A null item, or one without an
        /// element parent, gives -1.
        /// </summary>
        public virtual int RelativePositionOf(XmlElement item)
        {
            if (item == null || GetParent(item) == null)
            {
                return -1;
            }

            var result = 1;

            // Siblings are compared by reference, so item must be the very node in this tree, not
            // a copy.
            foreach (var node in GetParent(item).ChildNodes)
            {
                if (!(node is XmlElement))
                {
                    continue;
                }

                if (node == item)
                {
                    return result;
                }

                result++;
            }

            return -1;
        }

        public virtual int RelativeCountOf(string item)
        {
            return RelativeCountOf(ElementOf(item));
        }

        public virtual int RelativeCountOf(XmlElement item)
        {
            // The count is the position of the last element sibling, reached through that
            // sibling's id; if that sibling has no id, the result is -1.
            return RelativePositionOf(RelativeOf(item, "_lastSibling"));
        }

        public virtual string RelativePathOf(string item)
        {
            return RelativePathOf(ElementOf(item));
        }

        /// <summary>
        /// Builds a dotted 1-based path by recursing up through the parents' ids until it reaches a
        /// top-level item; the first child of the second top-level item yields "2.1". Unknown
        /// items, or items with no element parent, give the string "-1".
        /// </summary>
        public virtual string RelativePathOf(XmlElement item)
        {
            var found = ElementOf(item);

            if (found == null)
            {
                return "-1";
            }

            if (GetParent(found) == null)
            {
                return "-1";
            }

            // If a parent has no id, the recursive call receives "" and returns "-1", which then
            // prefixes the path as "-1.n".
            return GetParent(found) == MapRoot
                ? RelativePositionOf(item).ToString()
                : RelativePathOf(IDOf(GetParent(found)))
                + "." + RelativePositionOf(item);
        }

        public virtual string FirstID()
        {
            // An empty id resolves to a null element, and the storyboard locations ignore the
            // item, so this reads MapRoot's first child directly.
            return RelativeOf("", "_firstStoryboard");
        }

        public virtual string LastID()
        {
            // Unlike FirstID, this returns the deepest last descendant, which is the last item in
            // document order.
            return RelativeOf("", "_lastStoryboard");
        }

        public virtual string FirstSiblingOf(string item)
        {
            return RelativeOf(item, "_firstSibling");
        }

        public virtual string FirstSiblingOf(XmlElement item)
        {
            return RelativeOf(item, "_firstSibling");
        }

        public virtual string LastSiblingOf(string item)
        {
            return RelativeOf(item, "_lastSibling");
        }

        public virtual string LastSiblingOf(XmlElement item)
        {
            return RelativeOf(item, "_lastSibling");
        }

        public virtual string NextSiblingOf(string item)
        {
            return RelativeOf(item, "_nextSibling");
        }

        public virtual string NextSiblingOf(XmlElement item)
        {
            return RelativeOf(item, "_nextSibling");
        }

        public virtual string PreviousSiblingOf(string item)
        {
            return RelativeOf(item, "_previousSibling");
        }

        public virtual string PreviousSiblingOf(XmlElement item)
        {
            return RelativeOf(item, "_previousSibling");
        }

        public virtual string FirstChildOf(string item)
        {
            return RelativeOf(item, "_firstChild");
        }

        public virtual string FirstChildOf(XmlElement item)
        {
            return RelativeOf(item, "_firstChild");
        }

        public virtual string LastChildOf(string item)
        {
            return RelativeOf(item, "_lastChild");
        }

        public virtual string LastChildOf(XmlElement item)
        {
            return RelativeOf(item, "_lastChild");
        }

        public virtual string ParentOf(string item)
        {
            return RelativeOf(item, "_parent");
        }

        public virtual string ParentOf(XmlElement item)
        {
            return RelativeOf(item, "_parent");
        }

        public virtual string TopAncestorOf(string item)
        {
            return RelativeOf(item, "_topAncestor");
        }

        public virtual string TopAncestorOf(XmlElement item)
        {
            return RelativeOf(item, "_topAncestor");
        }
        
        public virtual string LastDescendantOf(string item)
        {
            return RelativeOf(item, "_lastDescendant");
        }

        public virtual string LastDescendantOf(XmlElement item)
        {
            return RelativeOf(item, "_lastDescendant");
        }

        public virtual string NextLinearOf(string item)
        {
            return RelativeOf(item, "_nextLinear");
        }

        public virtual string NextLinearOf(XmlElement item)
        {
            return RelativeOf(item, "_nextLinear");
        }

        public virtual string PreviousLinearOf(string item)
        {
            return RelativeOf(item, "_previousLinear");
        }

        public virtual string PreviousLinearOf(XmlElement item)
        {
            return RelativeOf(item, "_previousLinear");
        }

        /// <summary>
        /// Both overloads look the argument up in this map, navigate from it, and return the found
        /// element's id, or an empty string when nothing is there.
        /// </summary>
        public virtual string RelativeOf(string item, string relativeLocation)
        {
            return IDOf(RelativeElementOf(ElementOf(item), relativeLocation));
        }

        public virtual string RelativeOf(XmlElement item, string relativeLocation)
        {
            return IDOf(RelativeElementOf(ElementOf(item), relativeLocation));
        }

        /// <summary>
        /// Navigation runs in two passes. The first switch handles locations that need no item,
        /// since the storyboard ones read MapRoot, and returns null for any other location when
        /// item is null, so the second switch can safely use item. A location name neither switch
        /// knows yields null.
        /// </summary>
        public virtual XmlElement RelativeElementOf(XmlElement item, string relativeLocation)
        {
            XmlElement founditem = null;
            XmlElement stepparent = null;

            switch (relativeLocation)
            {
                case "_firstStoryboard":
                    if (MapRoot.HasChildNodes)
                    {
                        founditem = (XmlElement)MapRoot.FirstChild;
                    }

                    break;

                case "_lastStoryboard":
                    if (MapRoot.HasChildNodes)
                    {
                        founditem = (XmlElement)MapRoot.LastChild;
                    }

                    // Following last children down from the last top-level item reaches the last
                    // node in document order.
                    while (founditem != null && founditem.HasChildNodes)
                    {
                        founditem = (XmlElement)founditem.LastChild;
                    }

                    break;

                case "_current":
                    // Returns item unchanged, without checking that it belongs to this map.
                    return item;

                default:
                    if (item == null)
                    {
                        return null;
                    }

                    break;
            }

            switch (relativeLocation)
            {
                case "_previousSibling":
                    founditem = (XmlElement)item.PreviousSibling;
                    break;

                case "_nextSibling":
                    founditem = (XmlElement)item.NextSibling;
                    break;

                // The first and last sibling include the item itself when it sits at that end.
                case "_firstSibling":
                    if (GetParent(item) != null)
                    {
                        founditem = GetParent(item).FirstChild as XmlElement;
                    }

                    break;

                case "_lastSibling":
                    if (GetParent(item) != null)
                    {
                        founditem = GetParent(item).LastChild as XmlElement;
                    }

                    break;

                case "_firstChild":
                    founditem = (XmlElement)item.FirstChild;
                    break;

                case "_lastChild":
                    founditem = (XmlElement)item.LastChild;
                    break;

                case "_parent":
                    // Top-level items report no parent. MapRoot is never returned, so every upward
                    // walk built on _parent stops below the root.
                    if (GetParent(item) != null && GetParent(item) != MapRoot)
                    {
                        founditem = GetParent(item);
                    }
                    else
                    {
                        founditem = null;
                    }

                    break;

                // Climbs while a parent exists, and a top-level item returns null rather than
                // itself. For A containing B containing C, both C and B give A, and A gives null.
                case "_topAncestor":
                    founditem = RelativeElementOf(item, "_parent");

                    while (RelativeElementOf(founditem, "_parent") != null)
                    {
                        founditem = RelativeElementOf(founditem, "_parent");
                    }

                    break;

                // Follows last children down, and a leaf returns null. For A containing B and C,
                // where C contains D, A gives D.
                case "_lastDescendant":
                    founditem = RelativeElementOf(item, "_lastChild");

                    while (RelativeElementOf(founditem, "_lastChild") != null)
                    {
                        founditem = RelativeElementOf(founditem, "_lastChild");
                    }

                    break;

                // Finds the pre-order successor: the first child, else the next sibling, else the
                // next sibling of the nearest ancestor that has one. For A containing B, followed
                // by C, B's successor is C, found through A; the last item gives null.
                case "_nextLinear":
                    founditem = RelativeElementOf(item, "_firstChild");
                    
                    if (founditem != null)
                    {
                        break;
                    }
                    
                    founditem = RelativeElementOf(item, "_nextSibling");
                    
                    if (founditem != null)
                    {
                        break;
                    }
                    
                    stepparent = RelativeElementOf(item, "_parent");

                    // The loop ends at a top-level item, because _parent returns null there.
                    while (stepparent != null)
                    {
                        founditem = RelativeElementOf(stepparent, "_nextSibling");
                        
                        if (founditem != null)
                        {
                            break;
                        }

                        stepparent = RelativeElementOf(stepparent, "_parent");
                    }

                    break;

                // Finds the pre-order predecessor: the last descendant of the previous sibling,
                // else the previous sibling itself when it is a leaf, else the parent. For A
                // containing B, followed by C, C's predecessor is B.
                case "_previousLinear":
                    founditem = RelativeElementOf(
                        RelativeElementOf(item, "_previousSibling"),
                        "_lastDescendant");
                    
                    if (founditem != null)
                    {
                        break;
                    }
                    
                    founditem = RelativeElementOf(item, "_previousSibling");
                    
                    if (founditem != null)
                    {
                        break;
                    }
                    
                    // For the first top-level item, this is null.
                    founditem = RelativeElementOf(item, "_parent");
                    
                    break;
            }

            return founditem;
        }

        public virtual bool IsAncestorOf(string item, string relative)
        {
            return IsAncestorOf(ElementOf(item), ElementOf(relative));
        }

        public virtual bool IsAncestorOf(string item, XmlElement relative)
        {
            return IsAncestorOf(ElementOf(item), ElementOf(relative));
        }

        public virtual bool IsAncestorOf(XmlElement item, string relative)
        {
            return IsAncestorOf(ElementOf(item), ElementOf(relative));
        }

        /// <summary>
        /// Walks up relative's ancestor chain by reference and compares each ancestor to item. An
        /// element is never its own ancestor.
        /// </summary>
        public virtual bool IsAncestorOf(XmlElement item, XmlElement relative)
        {
            if (item == null || relative == null)
            {
                return false;
            }

            while (GetParent(relative) != null)
            {
                if (GetParent(relative) == item)
                {
                    return true;
                }

                relative = GetParent(relative);
            }

            return false;
        }

        /// <summary>
        /// The arguments are swapped: item descends from relative exactly when relative is an
        /// ancestor of item.
        /// </summary>
        public virtual bool IsDescendantOf(string item, string relative)
        {
            return IsAncestorOf(relative, item);
        }

        public virtual bool IsDescendantOf(string item, XmlElement relative)
        {
            return IsAncestorOf(relative, item);
        }

        public virtual bool IsDescendantOf(XmlElement item, string relative)
        {
            return IsAncestorOf(relative, item);
        }

        public virtual bool IsDescendantOf(XmlElement item, XmlElement relative)
        {
            return IsAncestorOf(relative, item);
        }

        public virtual bool IsChildOf(string item, string relative)
        {
            return IsChildOf(ElementOf(item), ElementOf(relative));
        }

        public virtual bool IsChildOf(string item, XmlElement relative)
        {
            return IsChildOf(ElementOf(item), ElementOf(relative));
        }

        public virtual bool IsChildOf(XmlElement item, string relative)
        {
            return IsChildOf(ElementOf(item), ElementOf(relative));
        }

        public virtual bool IsChildOf(XmlElement item, XmlElement relative)
        {
            if (item == null || relative == null)
            {
                return false;
            }

            // Checks the direct parent only, compared by reference.
            return GetParent(item) == relative;
        }

        public virtual bool IsSiblingOf(string item, string relative)
        {
            return IsSiblingOf(ElementOf(item), ElementOf(relative));
        }

        public virtual bool IsSiblingOf(string item, XmlElement relative)
        {
            return IsSiblingOf(ElementOf(item), ElementOf(relative));
        }

        public virtual bool IsSiblingOf(XmlElement item, string relative)
        {
            return IsSiblingOf(ElementOf(item), ElementOf(relative));
        }

        public virtual bool IsSiblingOf(XmlElement item, XmlElement relative)
        {
            if (item == null || relative == null)
            {
                return false;
            }

            // Compares parents by reference, so an item counts as its own sibling, and all
            // top-level items are siblings through MapRoot.
            return GetParent(item) == GetParent(relative);
        }

        public virtual LocationData ResolveLocation(LocationData location)
        {
            return ResolveLocation(location, "");
        }

        public virtual LocationData ResolveLocation(LocationData location, XmlElement current)
        {
            return ResolveLocation(location, IDOf(current));
        }

        /// <summary>
        /// Turns a location into concrete ids of this map: relative names are resolved against
        /// current, unknown ids are cleared, and the endpoints are put in order. With A containing
        /// B, followed by C, a start of "C" and an end of "B" become start "B" and end "C", because
        /// their positions are 3 and 2.
        /// </summary>
        public virtual LocationData ResolveLocation(LocationData location, string current)
        {
            // A null location gives an all-empty location rather than null, so callers can use the
            // result directly.
            if (location == null)
            {
                return new LocationData("", "", "");
            }

            var startPoint = location.StartPoint;
            var endPoint = location.EndPoint;
            var mapName = location.MapName;

            // When neither flag is set, the map name is replaced with this map's own Name.
            if (!location.UseCurrentMap && !location.UseDefaultMap)
            {
                mapName = Name;
            }

            // Names that RelativeLocations treats as relative are navigated from current. With an
            // empty current the item is null, so only the storyboard names yield ids.
            if (RelativeLocations.IsRelativeLocation(location.StartPoint))
            {
                startPoint = RelativeOf(current, location.StartPoint);
            }

            if (RelativeLocations.IsRelativeLocation(location.EndPoint))
            {
                endPoint = RelativeOf(current, location.EndPoint);
            }

            // Only ids that exist survive. If just one end exists, it becomes the start and the
            // end is emptied; if neither exists, both are cleared.
            if (Contains(startPoint))
            {
                if (Contains(endPoint))
                {
                    // Ordering by absolute position keeps start before end in document order,
                    // which lets GetMapXmlFromLocation walk forward from start to end.
                    if (AbsolutePositionOf(startPoint) > AbsolutePositionOf(endPoint))
                    {
                        var swap = endPoint;
                        endPoint = startPoint;
                        startPoint = swap;
                    }
                }
                else
                {
                    endPoint = "";
                }
            }
            else if (Contains(endPoint))
            {
                startPoint = endPoint;
                endPoint = "";
            }
            else
            {
                startPoint = "";
                endPoint = "";
            }

            return new LocationData(startPoint, endPoint, mapName);
        }

        //Mapping
        protected virtual void Append(ItemMap item)
        {
            if (item == null)
            {
                return;
            }

            // The other map's ids are removed first, with their element children lifted into
            // place, so the copies below do not duplicate ids.
            Remove(item);

            foreach (var node in item.MapRoot.ChildNodes)
            {
                if (!(node is XmlElement))
                {
                    continue;
                }

                // Each top-level element is copied with its whole subtree and imported into this
                // map's document.
                AppendElementCopy(node as XmlElement, MapRoot, true);
            }
        }

        public virtual void Append(string[] item)
        {
            if (item == null)
            {
                return;
            }

            // Each id goes through Append(string), so array order becomes document order at the
            // end of the map.
            for (var i = 0; i < item.Length; i++)
            {
                Append(item[i]);
            }
        }

        public virtual void Append(string item)
        {
            if (string.IsNullOrEmpty(item))
            {
                return;
            }

            // An existing item is moved, not copied: the shallow clone keeps its attributes but
            // not its children, and the non-deep removal leaves those children in the item's old
            // place.
            var element = ElementOf(item);

            if (element == null)
            {
                // A new item is a bare element that carries only the id attribute.
                element = NewItemElement(item);
            }
            else
            {
                element = element.CloneNode(false) as XmlElement;
                Remove(ElementOf(item));
            }

            MapRoot.AppendChild(element);
        }

        protected virtual void InsertBefore(string current, ItemMap item)
        {
            if (item == null)
            {
                return;
            }

            Remove(item);

            // The import happens after the removal, so an id shared by both maps appears only once
            // in the result.
            var addMap = ImportMapRoot(item.MapRoot);

            XmlElement refParent = null;
            // The reference is looked up after the removal, so if current is one of the moved ids
            // it is already gone, and insertion falls back to the start of the map.
            var refItem = ElementOf(current);

            if (refItem == null)
            {
                refParent = MapRoot;
                refItem = RelativeElementOf(null, "_firstStoryboard");
            }
            else
            {
                refParent = GetParent(refItem);

                if (refParent == null)
                {
                    refParent = MapRoot;
                    refItem = RelativeElementOf(null, "_firstStoryboard");
                }
            }

            // Every child node is inserted before the same reference, so the moved content keeps
            // its order. A null reference, which happens when the map is empty, makes InsertBefore
            // append.
            foreach (XmlNode node in addMap.ChildNodes)
            {
                refParent.InsertBefore(node.CloneNode(true), refItem);
            }
        }

        public virtual void InsertBefore(string current, string[] item)
        {
            if (item == null)
            {
                return;
            }

            // Each id is inserted directly before current, so the array keeps its order ahead of
            // current.
            for (var i = 0; i < item.Length; i++)
            {
                InsertBefore(current, item[i]);
            }
        }

        public virtual void InsertBefore(string current, string item)
        {
            if (string.IsNullOrEmpty(item))
            {
                return;
            }

            // Moves like Append does, by shallow clone and non-deep removal. The removal comes
            // before the reference lookup, so inserting an item before itself puts it at the start
            // of the map.
            var addItem = ElementOf(item);

            if (addItem == null)
            {
                addItem = NewItemElement(item);
            }
            else
            {
                addItem = addItem.CloneNode(false) as XmlElement;
                Remove(item);
            }

            XmlElement refParent = null;
            var refItem = ElementOf(current);

            if (refItem == null)
            {
                refParent = MapRoot;
                refItem = RelativeElementOf(null, "_firstStoryboard");
            }
            else
            {
                refParent = GetParent(refItem);

                if (refParent == null)
                {
                    refParent = MapRoot;
                    refItem = RelativeElementOf(null, "_firstStoryboard");
                }
            }

            refParent.InsertBefore(addItem, refItem);
        }

        protected virtual void InsertAfter(string current, ItemMap item)
        {
            if (item == null)
            {
                return;
            }

            var refItem = ElementOf(current);

            if (refItem == null)
            {
                // With no reference item, the whole map goes to the end of this map.
                Append(item);
                return;
            }

            Remove(item);

            // Without a next sibling the reference is last in its parent, so the content is
            // appended to that parent, or to MapRoot when current is top-level and _parent is
            // empty.
            if (RelativeElementOf(refItem, "_nextSibling") == null)
            {
                AppendChild(RelativeOf(current, "_parent"), item);
                return;
            }

            InsertBefore(RelativeOf(current, "_nextSibling"), item);
        }

        public virtual void InsertAfter(string current, string[] item)
        {
            if (item == null)
            {
                return;
            }

            // Going backwards and inserting each id right after current leaves the array in its
            // original order: for [x, y], y goes after c, then x goes between c and y.
            for (var i = item.Length - 1; i >= 0; i--)
            {
                InsertAfter(current, item[i]);
            }
        }

        public virtual void InsertAfter(string current, string item)
        {
            if (string.IsNullOrEmpty(item))
            {
                return;
            }

            var refItem = ElementOf(current);

            if (refItem == null)
            {
                Append(item);
                return;
            }

            // Holds the id of current's following element; inserting before it places item
            // directly after current.
            var next = RelativeOf(current, "_nextSibling");

            // If item already follows current, it is about to be removed and its children lifted
            // into its place, so the reference becomes its first child, or else its own next
            // sibling. For c, x containing k, then d, moving x after c inserts before k and yields
            // c, x, k, d.
            if (next == item)
            {
                next = RelativeOf(item, "_firstChild");
                next = next == "" ? RelativeOf(item, "_nextSibling") : next;
            }

            // An empty value means current is last among its siblings, or its next sibling has no
            // id. Then item is appended to current's parent, or to MapRoot when current is
            // top-level.
            if (next == "")
            {
                AppendChild(RelativeOf(current, "_parent"), item);
                return;
            }

            InsertBefore(next, item);
        }

        protected virtual void AppendChild(string parent, ItemMap child)
        {
            if (child == null)
            {
                return;
            }

            // An unknown or empty parent id falls back to MapRoot.
            var refParent = ElementOf(parent);

            if (refParent == null)
            {
                refParent = MapRoot;
            }

            Remove(child);

            // Only the element children of the other map's root are imported, each with its full
            // subtree, after their ids were removed here.
            foreach (XmlNode node in child.MapRoot.ChildNodes)
            {
                if (!(node is XmlElement))
                {
                    continue;
                }

                refParent.AppendChild(MapRoot.OwnerDocument.ImportNode(node, true));
            }
        }

        public virtual void AppendChild(string parent, string[] child)
        {
            if (child == null)
            {
                return;
            }

            for (var i = 0; i < child.Length; i++)
            {
                AppendChild(parent, child[i]);
            }
        }

        public virtual void AppendChild(string parent, string child)
        {
            if (string.IsNullOrEmpty(child))
            {
                return;
            }

            var refItem = ElementOf(parent);

            if (refItem == null)
            {
                refItem = MapRoot;
            }

            // Moves by shallow clone and non-deep removal, so the child's own children stay where
            // it was.
            var addItem = ElementOf(child);

            if (addItem == null)
            {
                addItem = NewItemElement(child);
            }
            else
            {
                addItem = addItem.CloneNode(false) as XmlElement;
                Remove(ElementOf(child));
            }

            refItem.AppendChild(addItem);
        }

        protected virtual void PrependChild(string parent, ItemMap child)
        {
            if (child == null)
            {
                return;
            }

            var refParent = ElementOf(parent);

            if (refParent == null)
            {
                refParent = MapRoot;
            }

            Remove(child);

            // The first child is captured once, after the removal. Every imported element goes
            // before it, so the other map keeps its order at the head of the parent; an empty
            // parent gets the elements appended in order.
            var firstNode = refParent.FirstChild;

            foreach (XmlNode node in child.MapRoot.ChildNodes)
            {
                if (!(node is XmlElement))
                {
                    continue;
                }

                if (firstNode == null)
                {
                    refParent.AppendChild(MapRoot.OwnerDocument.ImportNode(
                        node, true));
                }
                else
                {
                    refParent.InsertBefore(MapRoot.OwnerDocument.ImportNode(
                        node, true), firstNode);
                }
            }
        }

        public virtual void PrependChild(string parent, string[] child)
        {
            if (child == null)
            {
                return;
            }
            // Going in reverse and prepending each id keeps the array order: for [x, y], y is
            // prepended first, then x goes before it.
            for (var i = child.Length - 1; i >= 0; i--)
            {
                PrependChild(parent, child[i]);
            }
        }

        public virtual void PrependChild(string parent, string child)
        {
            if (string.IsNullOrEmpty(child))
            {
                return;
            }

            var refItem = ElementOf(parent);

            if (refItem == null)
            {
                refItem = MapRoot;
            }

            var addItem = ElementOf(child);

            if (addItem == null)
            {
                addItem = NewItemElement(child);
            }
            else
            {
                addItem = addItem.CloneNode(false) as XmlElement;
                Remove(ElementOf(child));
            }

            // An empty parent has no first child, and InsertBefore with a null reference appends.
            var firstNode = refItem.FirstChild;

            refItem.InsertBefore(addItem, firstNode);
        }

        protected virtual void Remove(ItemMap item, bool deep = false)
        {
            if (item == null)
            {
                return;
            }

            // Gets the ids of every item in the other map at every depth, in document order; an
            // empty map gives null and nothing is removed.
            var ids = item.ToArray();

            if (ids == null)
            {
                return;
            }

            for (var i = 0; i < ids.Length; i++)
            {
                // Each id is removed separately with the same deep flag. With non-deep removal, a
                // listed child of a listed parent is first lifted and then removed itself.
                Remove(ids[i], deep);
            }
        }

        public virtual void Remove(string[] item, bool deep = false)
        {
            if (item == null)
            {
                return;
            }

            for (var i = 0; i < item.Length; i++)
            {
                Remove(ElementOf(item[i]), deep);
            }
        }

        public virtual void Remove(string item, bool deep = false)
        {
            Remove(ElementOf(item), deep);
        }

        public virtual void Remove(XmlElement item, bool deep = false)
        {
            if (item == null)
            {
                return;
            }

            // Elements without an element parent, such as MapRoot itself or detached nodes, are
            // left alone.
            var parent = GetParent(item);

            if (parent == null)
            {
                return;
            }

            if (!deep && item.HasChildNodes)
            {
                // The children are copied into a list first, because moving them out changes the
                // live ChildNodes list.
                var children = new List<XmlNode>();

                foreach (XmlNode child in item.ChildNodes)
                {
                    children.Add(child);
                }

                foreach (var node in children)
                {
                    if (!(node is XmlElement))
                    {
                        continue;
                    }

                    // Each element child moves in front of the item in its original order and
                    // takes its place; non-element children go away with the item. For P
                    // containing x, which holds a and b, removing x leaves P containing a and b.
                    parent.InsertBefore(node as XmlElement, item);
                }
            }

            parent.RemoveChild(item);
        }

        //Export
        public virtual string[] ToArray()
        {
            // An empty map returns null rather than an empty array.
            if (Length <= 0)
            {
                return null;
            }

            // The array is sized by Length and filled from ".//item" under MapRoot, in document
            // order.
            var result = new string[Length];
            var index = 0;

            foreach (var node in MapRoot.SelectNodes(".//item"))
            {
                if (!(node is XmlElement))
                {
                    continue;
                }

                result[index] = IDOf(node as XmlElement);
                index++;
            }

            return result;
        }

        public virtual string ToXmlString()
        {
            // Serialises a deep copy through a throwaway document.
            return ToXml(new XmlDocument()).OuterXml;
        }

        public virtual XmlElement ToXml(XmlDocument document = null)
        {
            if (document == null)
            {
                document = new XmlDocument();
            }

            // ImportNode only gives the copy an owner; it is not appended to the document, and
            // MapRoot is not changed.
            return document.ImportNode(MapRoot.CloneNode(true), true) as XmlElement;
        }

        protected virtual XmlElement GetMapXmlFromIDArray(string[] IDs, bool appendMissing = false)
        {
            // The subset root lives in a fresh document; a null or empty id list returns it empty.
            var requestMap = NewRootElement("Subset of " + Name);

            if (IDs == null || IDs.Length == 0)
            {
                return requestMap;
            }

            // Each top-level item is walked recursively, copying the listed items while keeping
            // the nesting among them. For A containing B, which contains C, the ids [A, C] give A
            // containing C.
            foreach (var node in MapRoot.SelectNodes("./item"))
            {
                AddChildrenCopiesInStringArray(node as XmlElement, IDs, requestMap);
            }

            //Detect missing matches in the source map
            if (appendMissing)
            {
                foreach (var id in IDs)
                {
                    // An id that matched nothing gets a bare item at the end of the subset; the
                    // lookup searches the subset's own tree.
                    if (ElementOf(requestMap, id) == null)
                    {
                        requestMap.AppendChild(NewItemElement(requestMap.OwnerDocument, id));
                    }
                }
            }

            return requestMap;
        }

        protected virtual XmlElement GetMapXmlOfAncestors(string current)
        {
            var el_current = ElementOf(current);

            if (el_current == null)
            {
                return NewRootElement("Ancestors of [null] in " + Name);
            }

            var IDs = new List<string>();

            // Collects ids from the nearest parent upward. The walk stops below MapRoot, because
            // _parent returns null for top-level items.
            while (RelativeElementOf(el_current, "_parent") != null)
            {
                el_current = RelativeElementOf(el_current, "_parent");

                if (string.IsNullOrEmpty(IDOf(el_current)))
                {
                    continue;
                }

                IDs.Add(IDOf(el_current));
            }

            if (IDs.Count == 0)
            {
                return NewRootElement("Ancestors of " + IDOf(current) + " in " + Name);
            }

            // The subset keeps nesting, so the result is one chain from the top-level ancestor
            // down to the direct parent, skipping any ancestor without an id.
            var requestMap = GetMapXmlFromIDArray(IDs.ToArray());

            requestMap.SetAttribute("name", "Ancestors of " + IDOf(current) + " in " + Name);

            return requestMap;
        }

        protected virtual XmlElement GetMapXmlOfChildren(string parent, bool deep = true)
        {
            XmlElement requestMap = NewRootElement("");

            if (deep)
            {
                // The deep listing reuses the descendants subset and only renames it; every
                // "Descendants" in the name is replaced.
                requestMap = GetMapXmlOfDescendants(parent);

                requestMap.SetAttribute("name", requestMap.GetAttribute("name")
                    .Replace("Descendants", "Children"));

                return requestMap;
            }

            var el_parent = ElementOf(parent);

            if (el_parent == null)
            {
                requestMap.SetAttribute("name", "Children of [null] in " + Name);

                return requestMap;
            }

            foreach (var node in el_parent.ChildNodes)
            {
                // A non-element casts to null, and IDOf(null) is empty, so text nodes are skipped
                // along with id-less elements. Each child is copied without its subtree.
                if (string.IsNullOrEmpty(IDOf(node as XmlElement)))
                {
                    continue;
                }
                
                AppendElementCopy(node as XmlElement, requestMap, false);
            }

            requestMap.SetAttribute("name", "Children of " + IDOf(parent) + " in " + Name);

            return requestMap;
        }

        protected virtual XmlElement GetMapXmlOfDescendants(string parent)
        {
            if (string.IsNullOrEmpty(parent) || !Contains(parent))
            {
                return NewRootElement("Descendants of [null] in " + Name);
            }

            // The range runs from the parent's first child to its last descendant, both resolved
            // relative to parent, which covers its whole subtree in document order.
            var requestMap = GetMapXmlFromLocation(
                new LocationData("_firstChild", 
                    "_lastDescendant", ""), parent);

            requestMap.SetAttribute("name", "Descendants of " + IDOf(parent) + " in " + Name);

            return requestMap;
        }

        protected virtual XmlElement GetLinearMapXml()
        {
            var requestMap = NewRootElement(Name + " (linear)");

            // Every item at every depth becomes a flat, childless copy, in document order.
            foreach (var node in MapRoot.SelectNodes("//item"))
            {
                if (string.IsNullOrEmpty(IDOf(node as XmlElement)))
                {
                    continue;
                }

                AppendElementCopy(node as XmlElement, requestMap, false);
            }

            return requestMap;
        }

        protected virtual XmlElement GetMapXmlFromLocation(LocationData location, string current)
        {
            var requestMap = NewRootElement("Subset of " + Name);

            if (location == null)
            {
                return requestMap;
            }
            
            // Resolving checks the ids and orders start before end, so the walk below moves
            // forward.
            location = ResolveLocation(location, current);

            if (location.IsEmpty)
            {
                return requestMap;
            }

            // A single point copies just that item, without its children.
            if (!location.IsRange)
            {
                AppendElementCopy(ElementOf(location.JumpPoint), requestMap, false);
                return requestMap;
            }

            var el_start = ElementOf(location.StartPoint);
            var el_stop = ElementOf(location.EndPoint);

            var el_getID = new List<string>();

            // Collects ids in pre-order from start up to stop, without stop; if stop is never
            // reached, the walk ends after the last item. The stop id is added afterwards. For A
            // containing B, followed by C, a start of A and an end of C give A, B, C.
            while (el_start != null && el_start != el_stop)
            {
                var el_ID = IDOf(el_start);

                if (!string.IsNullOrEmpty(el_ID))
                {
                    el_getID.Add(el_ID);
                }

                el_start = RelativeElementOf(el_start, "_nextLinear");
            }

            if (!string.IsNullOrEmpty(IDOf(el_stop)))
            {
                el_getID.Add(IDOf(el_stop));
            }

            var els_IDs = el_getID.ToArray();

            //Make the most effort to include all topmost parents of target nodes to new map xml
            foreach (var node in MapRoot.SelectNodes("./item"))
            {
                if (!(node is XmlElement))
                {
                    continue;
                }

                AddChildrenCopiesInStringArray(node as XmlElement, els_IDs, requestMap);
            }

            return requestMap;
        }

        /// <summary>
        /// Copies source shallowly under parent when its id is listed, then recurses into its child
        /// items with that copy as the new parent. An unlisted item is not copied, but its children
        /// are still visited and attach to the nearest listed ancestor's copy.
        /// </summary>
        protected virtual void AddChildrenCopiesInStringArray(XmlElement source, string[] idArray, XmlElement parent)
        {
            if (source == null || idArray == null
                || idArray.Length == 0 || parent == null)
            {
                return;
            }

            for (var i = 0; i < idArray.Length; i++)
            {
                if (idArray[i] == IDOf(source))
                {
                    //Maintain parent-child arrangement with only one level of copying
                    parent = AppendElementCopy(source, parent, false);
                    break;
                }
            }

            // Only direct children named item are visited, so other elements stop the descent.
            foreach (var node in source.SelectNodes("./item"))
            {
                AddChildrenCopiesInStringArray(node as XmlElement, idArray, parent);
            }
        }

        //Common
        protected virtual XmlElement NewRootElement(string mapName)
        {
            // Each root gets its own document and is not appended to it, so a returned subset is
            // detached and independent of MapRoot's document.
            var newDoc = new XmlDocument();

            var newMap = newDoc.CreateElement(XmlNodeName);
            newMap.SetAttribute("name", mapName);

            return newMap;
        }

        protected virtual XmlElement NewItemElement(string itemID)
        {
            // The element is created in MapRoot's document, so it can be inserted into this map
            // without an import.
            var element = MapRoot.OwnerDocument.CreateElement("item");
            element.SetAttribute(IdAttribute, itemID);

            return element;
        }

        protected virtual XmlElement NewItemElement(XmlDocument owner, string itemID)
        {
            // Builds an item in another document, such as a subset root's.
            var element = owner.CreateElement("item");
            element.SetAttribute(IdAttribute, itemID);

            return element;
        }

        protected virtual XmlElement ElementOf(XmlElement root, string item)
        {
            if (root == null || string.IsNullOrEmpty(item))
            {
                return null;
            }

            // "//" searches the whole tree that root belongs to, not only the part under root.
            var found = root.SelectNodes(
                "//item[@" + IdAttribute + " = " + XPathLiteral(item) + "]");

            return found.Count < 1 ? null : found.Item(0) as XmlElement;
        }

        protected virtual XmlElement AppendElementCopy
            (XmlElement source, XmlElement parent, bool deep)
        {
            if (source == null || parent == null)
            {
                return null;
            }

            // The clone decides the depth; the deep import only carries whatever the clone holds
            // into parent's document.
            var copy = source.CloneNode(deep) as XmlElement;

            copy = parent.OwnerDocument.ImportNode(copy, true) as XmlElement;

            return parent.AppendChild(copy) as XmlElement;
        }

        protected virtual XmlElement ImportMapRoot(XmlElement mapRoot)
        {
            // Imports deeply into this map's document; the result is not attached anywhere.
            return MapRoot.OwnerDocument.ImportNode(mapRoot, true) as XmlElement;
        }

        private static string XPathLiteral(string value)
        {
            // Quotes a string for XPath: with double quotes when it has none, else with single
            // quotes when it has none, else as a concat() split at each double quote.
            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }

            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }

            // Each double quote becomes its own '"' argument, so a"b'c becomes concat("a", '"',
            // "b'c").
            return "concat(\"" + value.Replace("\"", "\", '\"', \"") + "\")";
        }
    }
}
