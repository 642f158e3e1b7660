using System;
using System.Collections.Generic;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Impression.Persistence
{
    public class LessonMap : ItemMap
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LessonMap"/> class.
        /// </summary>
        public LessonMap() : this(new XmlDocument(), "New Map")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LessonMap"/> class.
        /// </summary>
        /// <param name="mapName">The name of the map.</param>
        public LessonMap(string mapName) : this(new XmlDocument(), mapName)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LessonMap"/> class.
        /// </summary>
        /// <param name="document">The document.</param>
        public LessonMap(XmlDocument document) : this(document, "New Map")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LessonMap"/> class.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="mapName">The name of the map.</param>
        public LessonMap(XmlDocument document, string mapName)
        {
            XmlNodeName = "map";
            IdAttribute = "sbid";
            if (document == null)
            {
                document = new XmlDocument();
            }

            MapRoot = document.CreateElement(XmlNodeName);
            MapRoot.SetAttribute("name", mapName);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LessonMap"/> class.
        /// </summary>
        /// <param name="root">The root.</param>
        protected LessonMap(XmlElement root)
        {
            XmlNodeName = "map";
            IdAttribute = "sbid";
            MapRoot = root;
        }

        /// <summary>
        /// Determines whether this map contains the element of the specified storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns><c>true</c> if this map contains the element of the specified storyboard; otherwise, <c>false</c>.</returns>
        public virtual bool Contains(Storyboard item)
        {
            return ElementOf(item) != null;
        }

        /// <summary>
        /// Gets the SBID by the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>System.String.</returns>
        public virtual string SBIDOf(Storyboard item)
        {
            if (item != null)
            {
                return item.SBID;
            }

            return "";
        }

        /// <summary>
        /// Gets the SBID by the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>System.String.</returns>
        public virtual string SBIDOf(XmlElement item)
        {
            return IDOf(item);
        }

        /// <summary>
        /// Gets the SBID by the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>System.String.</returns>
        public virtual string SBIDOf(string item)
        {
            return item;
        }

        /// <summary>
        /// Gets the element by the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>XmlElement.</returns>
        public virtual XmlElement ElementOf(Storyboard item)
        {
            return ElementOf(SBIDOf(item));
        }

        /// <summary>
        /// Gets the absolute position of the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>System.Int32.</returns>
        public virtual int AbsolutePositionOf(Storyboard item)
        {
            return AbsolutePositionOf(SBIDOf(item));
        }

        /// <summary>
        /// Gets the relative position of the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>System.Int32.</returns>
        public virtual int RelativePositionOf(Storyboard item)
        {
            return RelativePositionOf(ElementOf(item));
        }

        /// <summary>
        /// Gets the relative count of the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>System.Int32.</returns>
        public virtual int RelativeCountOf(Storyboard item)
        {
            return RelativeCountOf(ElementOf(item));
        }

        /// <summary>
        /// Gets the relative path of the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>System.String.</returns>
        public virtual string RelativePathOf(Storyboard item)
        {
            return RelativePathOf(ElementOf(item));
        }

        /// <summary>
        /// Gets the SBID of the first storyboard on this map.
        /// </summary>
        /// <returns>System.String.</returns>
        public virtual string FirstSBID()
        {
            return RelativeOf(new Storyboard(), "_firstStoryboard");
        }

        /// <summary>
        /// Gets the SBID of the last storyboard on this map.
        /// </summary>
        /// <returns>System.String.</returns>
        public virtual string LastSBID()
        {
            return RelativeOf(new Storyboard(), "_lastStoryboard");
        }

        /// <summary>
        /// The first Storyboard of this map.
        /// </summary>
        /// <param name="storyboards"></param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard FirstStoryboard(StoryboardCollection storyboards)
        {
            return RelativeOf(new Storyboard(), "_firstStoryboard", storyboards);
        }

        /// <summary>
        /// The last Storyboard of this map.
        /// </summary>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard LastStoryboard(StoryboardCollection storyboards)
        {
            return RelativeOf(new Storyboard(), "_lastStoryboard", storyboards);
        }

        /// <summary>
        /// The first storyboard share the same parent as the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>System.String.</returns>
        public virtual string FirstSiblingOf(Storyboard item)
        {
            return RelativeOf(item, "_firstSibling");
        }

        /// <summary>
        /// The first storyboard share the same parent as the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard FirstSiblingOf(Storyboard item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_firstSibling", storyboards);
        }

        /// <summary>
        /// The first storyboard share the same parent as the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard FirstSiblingOf(string item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_firstSibling", storyboards);
        }

        /// <summary>
        /// The first storyboard share the same parent as the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard FirstSiblingOf(XmlElement item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_firstSibling", storyboards);
        }

        /// <summary>
        /// The last storyboard share the same parent as the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>System.String.</returns>
        public virtual string LastSiblingOf(Storyboard item)
        {
            return RelativeOf(item, "_lastSibling");
        }

        /// <summary>
        /// The last storyboard share the same parent as the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard LastSiblingOf(Storyboard item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_lastSibling", storyboards);
        }

        /// <summary>
        /// The last storyboard share the same parent as the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard LastSiblingOf(string item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_lastSibling", storyboards);
        }

        /// <summary>
        /// The last storyboard share the same parent as the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard LastSiblingOf(XmlElement item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_lastSibling", storyboards);
        }

        /// <summary>
        /// The next storyboard that share the same parent as the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>System.String.</returns>
        public virtual string NextSiblingOf(Storyboard item)
        {
            return RelativeOf(item, "_nextSibling");
        }

        /// <summary>
        /// The next storyboard that share the same parent as the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard NextSiblingOf(Storyboard item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_nextSibling", storyboards);
        }

        /// <summary>
        /// The next storyboard that share the same parent as the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard NextSiblingOf(string item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_nextSibling", storyboards);
        }

        /// <summary>
        /// The next storyboard that share the same parent as the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard NextSiblingOf(XmlElement item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_nextSibling", storyboards);
        }

        /// <summary>
        /// The previous storyboard that share the same parent as the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>System.String.</returns>
        public virtual string PreviousSiblingOf(Storyboard item)
        {
            return RelativeOf(item, "_previousSibling");
        }

        /// <summary>
        /// The previous storyboard that share the same parent as the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard PreviousSiblingOf(Storyboard item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_previousSibling", storyboards);
        }

        /// <summary>
        /// The previous storyboard that share the same parent as the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard PreviousSiblingOf(string item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_previousSibling", storyboards);
        }

        /// <summary>
        /// The previous storyboard that share the same parent as the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard PreviousSiblingOf(XmlElement item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_previousSibling", storyboards);
        }

        /// <summary>
        /// The first child of this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>System.String.</returns>
        public virtual string FirstChildOf(Storyboard item)
        {
            return RelativeOf(item, "_firstChild");
        }

        /// <summary>
        /// The first child of this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard FirstChildOf(Storyboard item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_firstChild", storyboards);
        }

        /// <summary>
        /// The first child of this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard FirstChildOf(string item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_firstChild", storyboards);
        }

        /// <summary>
        /// The first child of this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard FirstChildOf(XmlElement item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_firstChild", storyboards);
        }

        /// <summary>
        /// The last child of this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>System.String.</returns>
        public virtual string LastChildOf(Storyboard item)
        {
            return RelativeOf(item, "_lastChild");
        }

        /// <summary>
        /// The last child of this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard LastChildOf(Storyboard item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_lastChild", storyboards);
        }

        /// <summary>
        /// The last child of this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard LastChildOf(string item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_lastChild", storyboards);
        }

        /// <summary>
        /// The last child of this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard LastChildOf(XmlElement item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_lastChild", storyboards);
        }

        /// <summary>
        /// The parent or aggregated storyboard of this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>System.String.</returns>
        public virtual string ParentOf(Storyboard item)
        {
            return RelativeOf(item, "_parent");
        }

        /// <summary>
        /// The parent or aggregated storyboard of this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard ParentOf(Storyboard item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_parent", storyboards);
        }

        /// <summary>
        /// The parent or aggregated storyboard of this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard ParentOf(string item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_parent", storyboards);
        }

        /// <summary>
        /// The parent or aggregated storyboard of this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard ParentOf(XmlElement item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_parent", storyboards);
        }

        /// <summary>
        /// The farthest ancestor of this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>System.String.</returns>
        public virtual string TopAncestorOf(Storyboard item)
        {
            return RelativeOf(item, "_topAncestor");
        }

        /// <summary>
        /// The farthest ancestor of this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard TopAncestorOf(Storyboard item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_topAncestor", storyboards);
        }

        /// <summary>
        /// The farthest ancestor of this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard TopAncestorOf(string item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_topAncestor", storyboards);
        }

        /// <summary>
        /// The farthest ancestor of this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard TopAncestorOf(XmlElement item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_topAncestor", storyboards);
        }

        /// <summary>
        /// The very last descendant of this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>System.String.</returns>
        public virtual string LastDescendantOf(Storyboard item)
        {
            return RelativeOf(item, "_lastDescendant");
        }

        /// <summary>
        /// The very last descendant of this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard LastDescendantOf(Storyboard item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_lastDescendant", storyboards);
        }

        /// <summary>
        /// The very last descendant of this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard LastDescendantOf(string item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_lastDescendant", storyboards);
        }

        /// <summary>
        /// The very last descendant of this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard LastDescendantOf(XmlElement item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_lastDescendant", storyboards);
        }

        /// <summary>
        /// The very next storyboard that share the same root ancestor as this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>System.String.</returns>
        public virtual string NextLinearOf(Storyboard item)
        {
            return RelativeOf(item, "_nextLinear");
        }

        /// <summary>
        /// The very next storyboard that share the same root ancestor as this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard NextLinearOf(Storyboard item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_nextLinear", storyboards);
        }

        /// <summary>
        /// The very next storyboard that share the same root ancestor as this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard NextLinearOf(string item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_nextLinear", storyboards);
        }

        /// <summary>
        /// The very next storyboard that share the same root ancestor as this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard NextLinearOf(XmlElement item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_nextLinear", storyboards);
        }

        /// <summary>
        /// The very previous storyboard that share the same root ancestor as this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>System.String.</returns>
        public virtual string PreviousLinearOf(Storyboard item)
        {
            return RelativeOf(item, "_previousLinear");
        }

        /// <summary>
        /// The very previous storyboard that share the same root ancestor as this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard PreviousLinearOf(Storyboard item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_previousLinear", storyboards);
        }

        /// <summary>
        /// The very previous storyboard that share the same root ancestor as this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard PreviousLinearOf(string item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_previousLinear", storyboards);
        }

        /// <summary>
        /// The very previous storyboard that share the same root ancestor as this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard PreviousLinearOf(XmlElement item, StoryboardCollection storyboards)
        {
            return RelativeOf(item, "_previousLinear", storyboards);
        }

        /// <summary>
        /// The relative of this storyboard.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="relativeLocation">The relative location.</param>
        /// <returns>System.String.</returns>
        public virtual string RelativeOf(Storyboard item, string relativeLocation)
        {
            return SBIDOf(RelativeElementOf(ElementOf(item), relativeLocation));
        }

        /// <summary>
        /// The relative of this storyboard.
        /// </summary>
        /// <param name="item">The SBID whose relative is requested.</param>
        /// <param name="relativeLocation">The relative location.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard RelativeOf(string item, string relativeLocation, StoryboardCollection storyboards)
        {
            return RelativeOf(ElementOf(item), relativeLocation, storyboards);
        }

        /// <summary>
        /// The relative of this storyboard.
        /// </summary>
        /// <param name="item">The Storyboard whose relative is requested.</param>
        /// <param name="relativeLocation">The relative location.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard RelativeOf(Storyboard item, string relativeLocation, StoryboardCollection storyboards)
        {
            return RelativeOf(ElementOf(item), relativeLocation, storyboards);
        }

        /// <summary>
        /// The relative of this storyboard.
        /// </summary>
        /// <param name="item">The element whose relative is requested.</param>
        /// <param name="relativeLocation">The relative location.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard.</returns>
        public virtual Storyboard RelativeOf(XmlElement item, string relativeLocation, StoryboardCollection storyboards)
        {
            if (storyboards == null)
            {
                return null;
            }

            return storyboards[RelativeOf(item, relativeLocation)];
        }

        /// <summary>
        /// Determines whether the specified item is ancestor of the specified relative.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="relative">The relative.</param>
        /// <returns><c>true</c> if the specified item is ancestor of the specified relative; otherwise, <c>false</c>.</returns>
        public virtual bool IsAncestorOf(string item, Storyboard relative)
        {
            return IsAncestorOf(ElementOf(item), ElementOf(relative));
        }

        /// <summary>
        /// Determines whether the specified item is ancestor of the specified relative.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="relative">The relative.</param>
        /// <returns><c>true</c> if the specified item is ancestor of the specified relative; otherwise, <c>false</c>.</returns>
        public virtual bool IsAncestorOf(Storyboard item, string relative)
        {
            return IsAncestorOf(ElementOf(item), ElementOf(relative));
        }

        /// <summary>
        /// Determines whether the specified item is ancestor of the specified relative.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="relative">The relative.</param>
        /// <returns><c>true</c> if the specified item is ancestor of the specified relative; otherwise, <c>false</c>.</returns>
        public virtual bool IsAncestorOf(Storyboard item, Storyboard relative)
        {
            return IsAncestorOf(ElementOf(item), ElementOf(relative));
        }

        /// <summary>
        /// Determines whether the specified item is ancestor of the specified relative.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="relative">The relative.</param>
        /// <returns><c>true</c> if the specified item is ancestor of the specified relative; otherwise, <c>false</c>.</returns>
        public virtual bool IsAncestorOf(Storyboard item, XmlElement relative)
        {
            return IsAncestorOf(ElementOf(item), ElementOf(relative));
        }

        /// <summary>
        /// Determines whether the specified item is ancestor of the specified relative.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="relative">The relative.</param>
        /// <returns><c>true</c> if the specified item is ancestor of the specified relative; otherwise, <c>false</c>.</returns>
        public virtual bool IsAncestorOf(XmlElement item, Storyboard relative)
        {
            return IsAncestorOf(ElementOf(item), ElementOf(relative));
        }

        /// <summary>
        /// Determines whether the specified item is descendant of the specified relative.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="relative">The relative.</param>
        /// <returns><c>true</c> if item is descendant of the specified relative; otherwise, <c>false</c>.</returns>
        public virtual bool IsDescendantOf(string item, Storyboard relative)
        {
            return IsAncestorOf(relative, item);
        }

        /// <summary>
        /// Determines whether the specified item is descendant of the specified relative.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="relative">The relative.</param>
        /// <returns><c>true</c> if item is descendant of the specified relative; otherwise, <c>false</c>.</returns>
        public virtual bool IsDescendantOf(Storyboard item, string relative)
        {
            return IsAncestorOf(relative, item);
        }

        /// <summary>
        /// Determines whether the specified item is descendant of the specified relative.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="relative">The relative.</param>
        /// <returns><c>true</c> if item is descendant of the specified relative; otherwise, <c>false</c>.</returns>
        public virtual bool IsDescendantOf(Storyboard item, Storyboard relative)
        {
            return IsAncestorOf(relative, item);
        }

        /// <summary>
        /// Determines whether the specified item is descendant of the specified relative.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="relative">The relative.</param>
        /// <returns><c>true</c> if item is descendant of the specified relative; otherwise, <c>false</c>.</returns>
        public virtual bool IsDescendantOf(Storyboard item, XmlElement relative)
        {
            return IsAncestorOf(relative, item);
        }

        /// <summary>
        /// Determines whether the specified item is descendant of the specified relative.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="relative">The relative.</param>
        /// <returns><c>true</c> if item is descendant of the specified relative; otherwise, <c>false</c>.</returns>
        public virtual bool IsDescendantOf(XmlElement item, Storyboard relative)
        {
            return IsAncestorOf(relative, item);
        }

        /// <summary>
        /// Determines whether the specified item is child of the specified relative.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="relative">The relative.</param>
        /// <returns><c>true</c> if the specified item is child of the specified relative; otherwise, <c>false</c>.</returns>
        public virtual bool IsChildOf(string item, Storyboard relative)
        {
            return IsChildOf(ElementOf(item), ElementOf(relative));
        }

        /// <summary>
        /// Determines whether the specified item is child of the specified relative.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="relative">The relative.</param>
        /// <returns><c>true</c> if the specified item is child of the specified relative; otherwise, <c>false</c>.</returns>
        public virtual bool IsChildOf(Storyboard item, string relative)
        {
            return IsChildOf(ElementOf(item), ElementOf(relative));
        }

        /// <summary>
        /// Determines whether the specified item is child of the specified relative.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="relative">The relative.</param>
        /// <returns><c>true</c> if the specified item is child of the specified relative; otherwise, <c>false</c>.</returns>
        public virtual bool IsChildOf(Storyboard item, Storyboard relative)
        {
            return IsChildOf(ElementOf(item), ElementOf(relative));
        }

        /// <summary>
        /// Determines whether the specified item is child of the specified relative.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="relative">The relative.</param>
        /// <returns><c>true</c> if the specified item is child of the specified relative; otherwise, <c>false</c>.</returns>
        public virtual bool IsChildOf(Storyboard item, XmlElement relative)
        {
            return IsChildOf(ElementOf(item), ElementOf(relative));
        }

        /// <summary>
        /// Determines whether the specified item is child of the specified relative.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="relative">The relative.</param>
        /// <returns><c>true</c> if the specified item is child of the specified relative; otherwise, <c>false</c>.</returns>
        public virtual bool IsChildOf(XmlElement item, Storyboard relative)
        {
            return IsChildOf(ElementOf(item), ElementOf(relative));
        }

        /// <summary>
        /// Determines whether the specified item is sibling of the specified relative.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="relative">The relative.</param>
        /// <returns><c>true</c> if the specified item is sibling of the specified relative; otherwise, <c>false</c>.</returns>
        public virtual bool IsSiblingOf(string item, Storyboard relative)
        {
            return IsSiblingOf(ElementOf(item), ElementOf(relative));
        }

        /// <summary>
        /// Determines whether the specified item is sibling of the specified relative.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="relative">The relative.</param>
        /// <returns><c>true</c> if the specified item is sibling of the specified relative; otherwise, <c>false</c>.</returns>
        public virtual bool IsSiblingOf(Storyboard item, string relative)
        {
            return IsSiblingOf(ElementOf(item), ElementOf(relative));
        }

        /// <summary>
        /// Determines whether the specified item is sibling of the specified relative.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="relative">The relative.</param>
        /// <returns><c>true</c> if the specified item is sibling of the specified relative; otherwise, <c>false</c>.</returns>
        public virtual bool IsSiblingOf(Storyboard item, Storyboard relative)
        {
            return IsSiblingOf(ElementOf(item), ElementOf(relative));
        }

        /// <summary>
        /// Determines whether the specified item is sibling of the specified relative.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="relative">The relative.</param>
        /// <returns><c>true</c> if the specified item is sibling of the specified relative; otherwise, <c>false</c>.</returns>
        public virtual bool IsSiblingOf(Storyboard item, XmlElement relative)
        {
            return IsSiblingOf(ElementOf(item), ElementOf(relative));
        }

        /// <summary>
        /// Determines whether the specified item is sibling of the specified relative.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="relative">The relative.</param>
        /// <returns><c>true</c> if the specified item is sibling of the specified relative; otherwise, <c>false</c>.</returns>
        public virtual bool IsSiblingOf(XmlElement item, Storyboard relative)
        {
            return IsSiblingOf(ElementOf(item), ElementOf(relative));
        }

        /// <summary>
        /// Gets the resolved location of the specified location based on the specified current storyboard.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="current">The current storyboard.</param>
        /// <returns>LocationData.</returns>
        public virtual LocationData ResolveLocation(LocationData location, Storyboard current)
        {
            return ResolveLocation(location, SBIDOf(current));
        }

        /// <summary>
        /// Gets the location status based on the specified location and current storyboard.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="current">The current storyboard.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>System.String.</returns>
        public virtual string GetLocationStatus(LocationData location, Storyboard current, StoryboardCollection storyboards)
        {
            return GetLocationStatus(location, SBIDOf(current), storyboards);
        }

        /// <summary>
        /// Gets the location status based on the specified location and current storyboard.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="current">The current storyboard.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>System.String.</returns>
        public virtual string GetLocationStatus(LocationData location, XmlElement current, StoryboardCollection storyboards)
        {
            return GetLocationStatus(location, SBIDOf(current), storyboards);
        }

        /// <summary>
        /// Gets the location status based on the specified location and current storyboard.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="current">The current storyboard.</param>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>System.String.</returns>
        public virtual string GetLocationStatus(LocationData location, string current, StoryboardCollection storyboards)
        {
            if (storyboards == null || location == null)
            {
                return "unknown";
            }

            var map = GetMapFromLocation(location, current).ToCollection(storyboards);
            var available = false;
            var initialized = false;
            var complete = true;

            foreach (var storyboard in map)
            {
                available = true;
                if (storyboard.Properties.GetBoolean("initialized", false))
                {
                    initialized = true;
                }

                if (!storyboard.Properties.GetBoolean("complete", false))
                {
                    complete = false;
                }

                if (initialized && !complete)
                {
                    // No need to continue the loop
                    return "initialized";
                }
            }

            if (available && complete)
            {
                return "complete";
            }

            if (initialized)
            {
                return "initialized";
            }

            if (available)
            {
                // One or more storyboard is available but none is initialized or complete.
                return "";
            }

            return "not available";
        }

        /// <summary>
        /// Gets the map from location and current storyboard.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="current">The current storyboard.</param>
        /// <returns>LessonMap.</returns>
        public virtual LessonMap GetMapFromLocation(LocationData location, Storyboard current)
        {
            return GetMapFromLocation(location, SBIDOf(current));
        }

        /// <summary>
        /// Gets the map from location and current element.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="current">The current storyboard.</param>
        /// <returns>LessonMap.</returns>
        public virtual LessonMap GetMapFromLocation(LocationData location, XmlElement current)
        {
            return GetMapFromLocation(location, SBIDOf(current));
        }

        /// <summary>
        /// Gets the XML map from the specified location, based on the specified current storyboard.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="current">The current storyboard.</param>
        /// <returns>LessonMap.</returns>
        /// <example>Invoking [Global-Role]:[Global-Role.children] location in a storyboard with SBID=page1 will
        /// retrieve a LessonMap of the children of the global-role which contains page1</example>
        public virtual LessonMap GetMapFromLocation(LocationData location, string current)
        {

            return new LessonMap(GetMapXmlFromLocation(location, current));
        }

        /// <summary>
        /// Gets the map from storyboard collection.
        /// </summary>
        /// <param name="storyboards">The storyboards.</param>
        /// <param name="appendMissing">if set to <c>true</c> append missing.</param>
        /// <returns>LessonMap.</returns>
        public virtual LessonMap GetMapFromStoryboardCollection(StoryboardCollection storyboards, bool appendMissing = false)
        {
            return new LessonMap(GetMapXmlFromIDArray(storyboards.ToSBIDArray(null, true), appendMissing));
        }

        /// <summary>
        /// Gets the XML map from the specified list of SBIDs.
        /// </summary>
        /// <param name="SBIDs">The SBIDs.</param>
        /// <returns>LessonMap.</returns>
        public virtual LessonMap GetMapFromSBIDArray(string[] SBIDs)
        {
            return new LessonMap(GetMapXmlFromIDArray(SBIDs, false));
        }

        /// <summary>
        /// Gets the XML map of the ancestors of the specified SBID.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <remarks>The direct parent of this item is the first child node of this map.</remarks>
        /// <returns>LessonMap.</returns>
        public virtual LessonMap GetMapOfAncestors(Storyboard current)
        {
            return GetMapOfAncestors(SBIDOf(current));
        }

        /// <summary>
        /// Gets the XML map of the ancestors of the specified SBID.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <remarks>The direct parent of this item is the first child node of this map.</remarks>
        /// <returns>LessonMap.</returns>
        public virtual LessonMap GetMapOfAncestors(string current)
        {
            return new LessonMap(GetMapXmlOfAncestors(current));
        }

        /// <summary>
        /// Gets the XML map of the descendants of the specified SBID.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns>LessonMap.</returns>
        public virtual LessonMap GetMapOfDescendants(Storyboard parent)
        {
            return GetMapOfDescendants(SBIDOf(parent));
        }

        /// <summary>
        /// Gets the XML map of the descendants of the specified SBID.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns>LessonMap.</returns>
        public virtual LessonMap GetMapOfDescendants(string parent)
        {
            return new LessonMap(GetMapXmlOfDescendants(parent));
        }

        /// <summary>
        /// Gets the XML map of all the immediate children of the specified SBID.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="deep">if set to <c>true</c> get all the descendants.</param>
        /// <returns>LessonMap.</returns>
        public virtual LessonMap GetMapOfChildren(Storyboard parent, bool deep = true)
        {
            return GetMapOfChildren(SBIDOf(parent), deep);
        }

        /// <summary>
        /// Gets the XML map of all the immediate children of the specified SBID.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="deep">if set to <c>true</c> get all the descendants.</param>
        /// <returns>LessonMap.</returns>
        public virtual LessonMap GetMapOfChildren(string parent, bool deep = true)

        {
            return new LessonMap(GetMapXmlOfChildren(parent, deep));
        }

        /// <summary>
        /// Gets the XML map of all the descendants.
        /// </summary>
        /// <returns>LessonMap.</returns>
        public virtual LessonMap GetLinearMap()
        {
            return new LessonMap(GetLinearMapXml());
        }

        /// <summary>
        /// Appends the specified item to the list.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <remarks>This method is identical to Add.</remarks>
        public virtual void Append(Storyboard item)
        {
            Append(SBIDOf(item));
        }

        /// <summary>
        /// Appends the specified items to the list.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <remarks>This method is identical to Add.</remarks>
        public virtual void Append(StoryboardCollection item)
        {
            if (item != null)
            {
                Append(item.ToSBIDArray(null, true));
            }
        }

        /// <summary>
        /// Appends the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <remarks>This method is identical to Add.</remarks>
        public virtual void Append(LessonMap item)
        {
            Append((ItemMap)item);
        }

        /// <summary>
        /// Inserts before the specified item and list.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="item">The item.</param>
        public virtual void InsertBefore(Storyboard current, Storyboard item)
        {
            InsertBefore(SBIDOf(current), SBIDOf(item));
        }

        /// <summary>
        /// Inserts before the specified item and list.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="item">The item.</param>
        public virtual void InsertBefore(Storyboard current, StoryboardCollection item)
        {
            InsertBefore(SBIDOf(current), item);
        }

        /// <summary>
        /// Inserts before the specified item and list.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="item">The item.</param>
        public virtual void InsertBefore(Storyboard current, LessonMap item)
        {
            InsertBefore(SBIDOf(current), item);
        }

        /// <summary>
        /// Inserts before the specified item and list.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="item">The item.</param>
        public virtual void InsertBefore(Storyboard current, string[] item)
        {
            InsertBefore(SBIDOf(current), item);
        }

        /// <summary>
        /// Inserts before the specified item and list.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="item">The item.</param>
        public virtual void InsertBefore(Storyboard current, string item)
        {
            InsertBefore(SBIDOf(current), item);
        }

        /// <summary>
        /// Inserts before the specified item and list.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="item">The item.</param>
        public virtual void InsertBefore(string current, Storyboard item)
        {
            InsertBefore(current, SBIDOf(item));
        }

        /// <summary>
        /// Inserts before the specified item and list.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="item">The item.</param>
        public virtual void InsertBefore(string current, StoryboardCollection item)
        {
            if (item != null)
            {
                InsertBefore(current, item.ToSBIDArray(null, true));
            }
        }

        /// <summary>
        /// Inserts before the specified item and list.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="item">The item.</param>
        public virtual void InsertBefore(string current, LessonMap item)
        {
            InsertBefore(current, (ItemMap) item);
        }

        /// <summary>
        /// Inserts after the specified item and list.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="item">The item.</param>
        public virtual void InsertAfter(Storyboard current, Storyboard item)
        {
            InsertAfter(SBIDOf(current), SBIDOf(item));
        }

        /// <summary>
        /// Inserts after the specified item and list.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="item">The item.</param>
        public virtual void InsertAfter(Storyboard current, StoryboardCollection item)
        {
            InsertAfter(SBIDOf(current), item);
        }

        /// <summary>
        /// Inserts after the specified item and list.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="item">The item.</param>
        public virtual void InsertAfter(Storyboard current, LessonMap item)
        {
            InsertAfter(SBIDOf(current), item);
        }

        /// <summary>
        /// Inserts after the specified item and list.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="item">The item.</param>
        public virtual void InsertAfter(Storyboard current, string[] item)
        {
            InsertAfter(SBIDOf(current), item);
        }

        /// <summary>
        /// Inserts after the specified item and list.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="item">The item.</param>
        public virtual void InsertAfter(Storyboard current, string item)
        {
            InsertAfter(SBIDOf(current), item);
        }

        /// <summary>
        /// Inserts after the specified item and list.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="item">The item.</param>
        public virtual void InsertAfter(string current, Storyboard item)
        {
            InsertAfter(current, SBIDOf(item));
        }

        /// <summary>
        /// Inserts after the specified item and list.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="item">The item.</param>
        public virtual void InsertAfter(string current, StoryboardCollection item)
        {
            if (item != null)
            {
                InsertAfter(current, item.ToSBIDArray(null, true));
            }
        }

        /// <summary>
        /// Inserts after the specified item and list.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="item">The item.</param>
        public virtual void InsertAfter(string current, LessonMap item)
        {
            InsertAfter(current, (ItemMap) item);
        }

        /// <summary>
        /// Appends the child.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="child">The child.</param>
        public virtual void AppendChild(Storyboard parent, Storyboard child)
        {
            AppendChild(SBIDOf(parent), SBIDOf(child));
        }

        /// <summary>
        /// Appends the child.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="child">The child.</param>
        public virtual void AppendChild(Storyboard parent, StoryboardCollection child)
        {
            AppendChild(SBIDOf(parent), child);
        }

        /// <summary>
        /// Appends the child.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="child">The child.</param>
        public virtual void AppendChild(Storyboard parent, LessonMap child)
        {
            AppendChild(SBIDOf(parent), child);
        }

        /// <summary>
        /// Appends the child.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="child">The child.</param>
        public virtual void AppendChild(Storyboard parent, string[] child)
        {
            AppendChild(SBIDOf(parent), child);
        }

        /// <summary>
        /// Appends the child.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="child">The child.</param>
        public virtual void AppendChild(Storyboard parent, string child)
        {
            AppendChild(SBIDOf(parent), child);
        }

        /// <summary>
        /// Appends the child.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="child">The child.</param>
        public virtual void AppendChild(string parent, Storyboard child)
        {
            AppendChild(parent, SBIDOf(child));
        }

        /// <summary>
        /// Appends the child.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="child">The child.</param>
        public virtual void AppendChild(string parent, StoryboardCollection child)
        {
            if (child != null)
            {
                AppendChild(parent, child.ToSBIDArray(null, true));
            }
        }

        /// <summary>
        /// Appends the child.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="child">The child.</param>
        public virtual void AppendChild(string parent, LessonMap child)
        {
            AppendChild(parent, (ItemMap) child);
        }

        /// <summary>
        /// Adds the as first child.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="child">The child.</param>
        public virtual void PrependChild(Storyboard parent, Storyboard child)
        {
            PrependChild(SBIDOf(parent), SBIDOf(child));
        }

        /// <summary>
        /// Adds the as first child.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="child">The child.</param>
        public virtual void PrependChild(Storyboard parent, StoryboardCollection child)
        {
            PrependChild(SBIDOf(parent), child);
        }

        /// <summary>
        /// Adds the as first child.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="child">The child.</param>
        public virtual void PrependChild(Storyboard parent, LessonMap child)
        {
            PrependChild(SBIDOf(parent), child);
        }

        /// <summary>
        /// Adds the as first child.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="child">The child.</param>
        public virtual void PrependChild(Storyboard parent, string[] child)
        {
            PrependChild(SBIDOf(parent), child);
        }

        /// <summary>
        /// Adds the as first child.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="child">The child.</param>
        public virtual void PrependChild(Storyboard parent, string child)
        {
            PrependChild(SBIDOf(parent), child);
        }

        /// <summary>
        /// Adds the as first child.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="child">The child.</param>
        public virtual void PrependChild(string parent, Storyboard child)
        {
            PrependChild(parent, SBIDOf(child));
        }

        /// <summary>
        /// Adds the as first child.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="child">The child.</param>
        public virtual void PrependChild(string parent, StoryboardCollection child)
        {
            if (child != null)
            {
                PrependChild(parent, child.ToSBIDArray(null, true));
            }
        }

        /// <summary>
        /// Adds the as first child.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="child">The child.</param>
        public virtual void PrependChild(string parent, LessonMap child)
        {
            PrependChild(parent, (ItemMap) child);
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="deep">if set to <c>true</c> remove descendants of the specified item, too.</param>
        public virtual void Remove(LessonMap item, bool deep = false)
        {
            Remove((ItemMap)item, deep);
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="deep">if set to <c>true</c> remove descendants of the specified item, too.</param>
        public virtual void Remove(Storyboard item, bool deep = false)
        {
            Remove(ElementOf(item), deep);
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="deep">if set to <c>true</c> remove descendants of the specified item, too.</param>
        public virtual void Remove(StoryboardCollection item, bool deep = false)
        {
            if (item != null)
            {
                Remove(item.ToSBIDArray(null, true), deep);
            }
        }

        /// <summary>
        /// Converts the map of storyboards to an array of Storyboard.
        /// </summary>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>Storyboard[].</returns>
        public virtual Storyboard[] ToArray(StoryboardCollection storyboards)
        {
            var items = new List<Storyboard>();
            if (Length > 0 && storyboards != null)
            {
                foreach (XmlNode node in MapRoot.SelectNodes(".//item"))
                {
                    if (!(node is XmlElement))
                    {
                        continue;
                    }


                    if (storyboards.Contains(SBIDOf(node as XmlElement)))
                    {
                        items.Add(storyboards[SBIDOf(node as XmlElement)]);
                    }
                }
            }

            if (items.Count > 0)
            {
                return items.ToArray();
            }

            return null;
        }

        /// <summary>
        /// Converts the map to a collection of storyboards.
        /// </summary>
        /// <param name="storyboards">The storyboards.</param>
        /// <returns>StoryboardCollection.</returns>
        public virtual StoryboardCollection ToCollection(StoryboardCollection storyboards)
        {
            var items = new StoryboardCollection();
            if (Length > 0 && storyboards != null)
            {
                foreach (XmlNode node in MapRoot.SelectNodes(".//item"))
                {
                    if (!(node is XmlElement))
                    {
                        continue;
                    }

                    if (storyboards.Contains(SBIDOf(node as XmlElement)))
                    {
                        items.Add(storyboards[SBIDOf(node as XmlElement)]);
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Returns a copy of the object.
        /// </summary>
        /// <remarks>This is a deep copy.</remarks>
        /// <returns>System.Object.</returns>
        public override object Clone()
        {
            return FromXml(MapRoot);
        }

        /// <summary>
        /// Returns an instance of this type from the specified XML string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>LessonMap.</returns>
        public static LessonMap FromXml(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return new LessonMap();
            }

            XmlDocument root = new XmlDocument();
            root.LoadXml(value);
            return FromXml(root.DocumentElement);
        }

        /// <summary>
        /// Returns an instance of this type from the specified XmlElement.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>LessonMap.</returns>
        public static LessonMap FromXml(XmlElement value)
        {
            if (value == null)
            {
                return new LessonMap();
            }

            if (value.Name != "map")
            {
                throw new ArgumentException("Value is not a <map> element");
            }

            return new LessonMap() { MapRoot = (XmlElement)value.CloneNode(true) };
        }

        /// <summary>
        /// Serializes this map to a JSON string.
        /// </summary>
        /// <param name="formatting">Json formatting option.</param>
        /// <returns>System.String.</returns>
        public virtual string ToJsonString(Newtonsoft.Json.Formatting formatting = Newtonsoft.Json.Formatting.None)
        {
            return ToJson().ToString(formatting);
        }

        /// <summary>
        /// Serializes this map to a JSON object.
        /// </summary>
        /// <returns>JObject.</returns>
        public virtual JObject ToJson()
        {
            var obj = new JObject
            {
                ["name"] = Name ?? ""
            };

            var items = new JArray();
            var root = MapRoot;
            if (root != null)
            {
                foreach (XmlNode child in root.ChildNodes)
                {
                    if (child is XmlElement el && el.Name == "item")
                    {
                        items.Add(MapItemToJson(el));
                    }
                }
            }

            obj["items"] = items;
            return obj;
        }

        private static JObject MapItemToJson(XmlElement item)
        {
            var obj = new JObject
            {
                ["sbid"] = item.GetAttribute("sbid") ?? ""
            };

            var children = new JArray();
            foreach (XmlNode child in item.ChildNodes)
            {
                if (child is XmlElement el && el.Name == "item")
                {
                    children.Add(MapItemToJson(el));
                }
            }

            if (children.Count > 0)
            {
                obj["children"] = children;
            }

            return obj;
        }

        /// <summary>
        /// Deserializes a map from a JSON string.
        /// </summary>
        /// <param name="json">The json string.</param>
        /// <returns>LessonMap.</returns>
        public static LessonMap FromJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return new LessonMap();
            }

            return FromJson(JObject.Parse(json));
        }

        /// <summary>
        /// Deserializes a map from a JSON object.
        /// </summary>
        /// <param name="obj">The JSON object.</param>
        /// <returns>LessonMap.</returns>
        public static LessonMap FromJson(JObject obj)
        {
            if (obj == null)
            {
                return new LessonMap();
            }

            var name = obj.Value<string>("name") ?? "New Map";
            var doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            var map = new LessonMap(doc, name);
            var itemsArr = obj["items"] as JArray;
            if (itemsArr != null)
            {
                foreach (var token in itemsArr)
                {
                    if (token is JObject itemObj)
                    {
                        map.MapRoot.AppendChild(JsonToMapItem(doc, itemObj));
                    }
                }
            }

            return map;
        }

        private static XmlElement JsonToMapItem(XmlDocument doc, JObject obj)
        {
            var element = doc.CreateElement("item");
            element.SetAttribute("sbid", obj.Value<string>("sbid") ?? "");
            var children = obj["children"] as JArray;
            if (children != null)
            {
                foreach (var token in children)
                {
                    if (token is JObject childObj)
                    {
                        element.AppendChild(JsonToMapItem(doc, childObj));
                    }
                }
            }

            return element;
        }
    }
}
