/*
 * Wraps one LessonMap, a storyboard collection and a current storyboard, and answers navigation
 * and position questions relative to that storyboard. Most members forward to the map and return
 * -1, "", null or a new empty LessonMap when Map is null. Relative moves pass fixed keyword
 * strings such as "_nextSibling" to Map.RelativeOf together with the storyboard collection. Only
 * the CurrentStoryboard setter and Renotify raise ControllerStoryboardChange; the constructors and
 * the SetCurrent overloads change the current storyboard without notifying. LabelMap walks the
 * map's XML depth-first and writes a templated label attribute on each element.
 */
using System;
using System.Xml;

namespace Impression.Persistence
{
	public class LessonMapController : ICloneable
	{
		/// <summary>
		/// Written directly by SetCurrent and the constructors, so those changes raise no event.
		/// </summary>
		protected Storyboard _current;


		public LessonMapController(LessonMap map, StoryboardCollection storyboards, Storyboard current)
		{
			this.Map = map;
			this.Storyboards = storyboards;
			this._current = current;
		}
		public LessonMapController(LessonMap map, StoryboardCollection storyboards, string current)
		{
			this.Map = map;
			this.Storyboards = storyboards;
			// _current is still null at this point, so a relative location string resolves against
			// a null storyboard.
			SetCurrent(current);
		}



		public virtual LessonMap Map { get; set; }
		public virtual StoryboardCollection Storyboards { get; set; }
		public virtual Storyboard CurrentStoryboard
		{
			get { return _current; }
			// The event fires on every assignment, even when the same storyboard is assigned
			// again.
			set { _current = value; OnControllerStoryboardChange(new LessonMapControllerEventArgs(_current)); }
		}
		public virtual void SetCurrent(Storyboard current) { _current = current; }
		public virtual void SetCurrent(XmlElement current)
		{
			// The element is mapped to its SBID through the map and then looked up in the
			// collection; if Map or Storyboards is missing, the current storyboard is cleared.
			if (Map != null && Storyboards != null) { _current = Storyboards[Map.SBIDOf(current)]; }
			else { _current = null; }
		}
		/// <summary>
		/// An exact SBID match is tried first, and relative keywords are tried only after that. For
		/// example, "_nextSibling" moves from the present current storyboard to its next sibling.
		/// Any other string clears the current storyboard.
		/// </summary>
		public virtual void SetCurrent(string current)
		{
			// Try to resolve SBID
			if (Storyboards != null && Storyboards.Contains(current)) { _current = Storyboards[current]; return; }

			// If that failed, then try to resolve relative
			if (RelativeLocations.IsRelativeLocation(current))
			{
				// The result goes to SetCurrent(Storyboard), so this move raises no event either.
				if (Map != null) { SetCurrent(Map.RelativeOf(CurrentStoryboard, current, Storyboards)); }
				else { _current = null; }
			}
			else { _current = null; }
		}

		public virtual event LessonMapControllerEventHandler ControllerStoryboardChange;
		public virtual void Renotify() { OnControllerStoryboardChange(new LessonMapControllerEventArgs(_current)); }
		/// <summary>
		/// Handlers run synchronously on the caller's thread; with no subscribers this does
		/// nothing.
		/// </summary>
		protected virtual void OnControllerStoryboardChange(LessonMapControllerEventArgs e) { if (ControllerStoryboardChange != null) { ControllerStoryboardChange(this, e); } }



		// Navigation shortcut methods (all relative to current storyboard) ----------------------------------------------------------
		public virtual Storyboard GetRelative(string relativeLocation) { return RelativeOf(CurrentStoryboard, relativeLocation); }
		public virtual Storyboard RelativeOf(Storyboard sb, string relativeLocation)
		{
			// Any missing input yields null instead of throwing.
			if (Map == null || Storyboards == null || relativeLocation == null) { return null; }
			return Map.RelativeOf(sb, relativeLocation, Storyboards);
		}

		/// <summary>
		/// Each property is recomputed on every read from CurrentStoryboard and is null when Map or
		/// Storyboards is missing.
		/// </summary>
		public virtual Storyboard FirstSibling { get { return GetRelative("_firstSibling"); } }
		public virtual Storyboard LastSibling { get { return GetRelative("_lastSibling"); } }
		public virtual Storyboard NextSibling { get { return GetRelative("_nextSibling"); } }
		public virtual Storyboard PreviousSibling { get { return GetRelative("_previousSibling"); } }
		public virtual Storyboard FirstChild { get { return GetRelative("_firstChild"); } }
		public virtual Storyboard LastChild { get { return GetRelative("_lastChild"); } }
		public virtual Storyboard Parent { get { return GetRelative("_parent"); } }
		public virtual Storyboard TopAncestor { get { return GetRelative("_topAncestor"); } }
		public virtual Storyboard LastDescendant { get { return GetRelative("_lastDescendant"); } }
		public virtual Storyboard FirstStoryboard { get { return GetRelative("_firstStoryboard"); } }
		public virtual Storyboard LastStoryboard { get { return GetRelative("_lastStoryboard"); } }
		public virtual Storyboard NextLinear { get { return GetRelative("_nextLinear"); } }
		public virtual Storyboard PreviousLinear { get { return GetRelative("_previousLinear"); } }

		/// <summary>
		/// -1 signals that no map is loaded; AbsoluteCount reports the map's Length.
		/// </summary>
		public virtual int AbsolutePosition { get { if (Map == null) { return -1; } return Map.AbsolutePositionOf(CurrentStoryboard); } }
		public virtual int AbsoluteCount { get { if (Map == null) { return -1; } return Map.Length; } }
		public virtual int RelativePosition { get { if (Map == null) { return -1; } return Map.RelativePositionOf(CurrentStoryboard); } }
		public virtual int RelativeCount { get { if (Map == null) { return -1; } return Map.RelativeCountOf(CurrentStoryboard); } }
		public virtual string RelativePath { get { if (Map == null) { return ""; } return Map.RelativePathOf(CurrentStoryboard); } }



		// Standalone navigation methods, for other storyboards ----------------------------------------------------------------------
		public virtual Storyboard FirstSiblingOf(Storyboard sb) { return RelativeOf(sb, "_firstSibling"); }
		public virtual Storyboard LastSiblingOf(Storyboard sb) { return RelativeOf(sb, "_lastSibling"); }
		public virtual Storyboard NextSiblingOf(Storyboard sb) { return RelativeOf(sb, "_nextSibling"); }
		public virtual Storyboard PreviousSiblingOf(Storyboard sb) { return RelativeOf(sb, "_previousSibling"); }
		public virtual Storyboard FirstChildOf(Storyboard sb) { return RelativeOf(sb, "_firstChild"); }
		public virtual Storyboard LastChildOf(Storyboard sb) { return RelativeOf(sb, "_lastChild"); }
		public virtual Storyboard ParentOf(Storyboard sb) { return RelativeOf(sb, "_parent"); }
		public virtual Storyboard TopAncestorOf(Storyboard sb) { return RelativeOf(sb, "_topAncestor"); }
		public virtual Storyboard LastDescendantOf(Storyboard sb) { return RelativeOf(sb, "_lastDescendant"); }
		public virtual Storyboard NextLinearOf(Storyboard sb) { return RelativeOf(sb, "_nextLinear"); }
		public virtual Storyboard PreviousLinearOf(Storyboard sb) { return RelativeOf(sb, "_previousLinear"); }

		public virtual int AbsolutePositionOf(Storyboard sb) { if (Map == null) { return -1; } return Map.AbsolutePositionOf(sb); }
		public virtual int RelativePositionOf(Storyboard sb) { if (Map == null) { return -1; } return Map.RelativePositionOf(sb); }
		public virtual int RelativeCountOf(Storyboard sb) { if (Map == null) { return -1; } return Map.RelativeCountOf(sb); }
		public virtual string RelativePathOf(Storyboard sb) { if (Map == null) { return ""; } return Map.RelativePathOf(sb); }



		// Other methods -------------------------------------------------------------------------------------------------------------
		public virtual LocationData ResolveLocation(LocationData location)
		{
			// With no map, the same instance is returned unresolved, not a copy.
			if (Map == null) { return location; }
			return Map.ResolveLocation(location, CurrentStoryboard);
		}
		public virtual string GetLocationStatus(LocationData location)
		{
			// This text equals LocationStatusTypes.NotAvailable.
			if (Map == null) { return "not available"; }
			return Map.GetLocationStatus(location, CurrentStoryboard, Storyboards);
		}
		public virtual LessonMap GetMapFromLocation(LocationData location)
		{
			if (Map == null) { return new LessonMap(); }
			return Map.GetMapFromLocation(location, CurrentStoryboard); // In this case, current map is this map, and current storyboard defines what to get from it, not the other way around.
		}
		public virtual LessonMap GetMapFromCollection(bool appendMissing = false)
		{
			if (Map == null) { return new LessonMap(); }
			return Map.GetMapFromStoryboardCollection(Storyboards, appendMissing);
		}
		public virtual LessonMap GetMapOfAncestors()
		{
			if (Map == null) { return new LessonMap(); }
			return Map.GetMapOfAncestors(CurrentStoryboard);
		}
		public virtual LessonMap GetMapOfDescendants()
		{
			if (Map == null) { return new LessonMap(); }
			return Map.GetMapOfDescendants(CurrentStoryboard);
		}
		public virtual LessonMap GetMapOfChildren(bool deep = true)
		{
			if (Map == null) { return new LessonMap(); }
			return Map.GetMapOfChildren(CurrentStoryboard, deep);
		}
		public virtual LessonMap GetLinearMap()
		{
			if (Map == null) { return new LessonMap(); }
			return Map.GetLinearMap();
		}



		// Shortcuts to map methods that don't pay attention to storyboards
		public virtual string[] ToSbidArray()
		{
			// These return null when there is no map, unlike the methods above, which return an
			// empty LessonMap.
			if (Map == null) { return null; }
			return Map.ToArray();
		}
		public virtual Storyboard[] ToStoryboardArray()
		{
			if (Map == null) { return null; }
			return Map.ToArray(Storyboards);
		}
		public virtual StoryboardCollection ToStoryboardCollection()
		{
			if (Map == null) { return null; }
			return Map.ToCollection(Storyboards);
		}



		// Misc. Other ---------------------------------------------------------------------------------------------------------------
		public virtual object Clone() { return new LessonMapController(Map, Storyboards, CurrentStoryboard); }

		/// <summary>
		/// Writes a label on every element under the map root, numbered in document order. Tokens
		/// such as %TITLE%, %SBID%, %ABSPOS%, %RELPATH% are replaced without regard to case. "sbid"
		/// is refused because that attribute identifies each item. The root receives the map's name
		/// under the same attribute.
		/// </summary>
		public virtual void LabelMap(string label = "%TITLE_OR_SBID%", string attribute = "label")
		{
			if (Map == null) { return; }
			if (attribute == "sbid") { throw new ArgumentException("Cannot use 'sbid' as map label."); }
			// Absolute numbering starts at 1.
			int absPos = 1;
			int absCount = Map.Length;
			// Top-level items get their sibling count from the first SBID in the map.
			int relCount = Map.RelativeCountOf(Map.FirstSBID());
			// Each call returns the next unused absolute position, so numbering continues across
			// sibling subtrees.
			foreach (XmlNode child in Map.MapRoot.ChildNodes) { if (child is XmlElement) { absPos = SetItemLabel((XmlElement)child, label, attribute, absPos, absCount, relCount, ""); } }
			Map.MapRoot.SetAttribute(attribute, Map.Name);
		}
		protected virtual int SetItemLabel(XmlElement item, string label, string attribute, int absPos, int absCount, int relCount, string relPathParent)
		{
			string result = label;
			string currentSBID = item.GetAttribute("sbid");
			string currentTitle = "";
			string currentIdentifier = "";
			// If the SBID is not in the collection, title and identifier stay empty, and
			// %TITLE_OR_SBID% then falls back to the SBID.
			if (Storyboards != null && Storyboards.Contains(currentSBID)) { currentTitle = Storyboards[currentSBID].Title; currentIdentifier = Storyboards[currentSBID].Identifier; }
			int relPos = GenericMethods.GetRelativePosition(item);
			string relPath = relPos.ToString();
			// Positions are joined with dots: parent path "2" and position 3 give "2.3"; at the
			// top level the path is just "3".
			if (relPathParent != "") { relPath = relPathParent + "." + relPos.ToString(); }

			if (currentTitle != "") { result = GenericMethods.ReplaceAll(result, "%TITLE_OR_SBID%", currentTitle, System.StringComparison.CurrentCultureIgnoreCase); }
			else { result = GenericMethods.ReplaceAll(result, "%TITLE_OR_SBID%", currentSBID, System.StringComparison.CurrentCultureIgnoreCase); }
			result = GenericMethods.ReplaceAll(result, "%TITLE%", currentTitle, System.StringComparison.CurrentCultureIgnoreCase);
			result = GenericMethods.ReplaceAll(result, "%IDENTIFIER%", currentIdentifier, System.StringComparison.CurrentCultureIgnoreCase);
			result = GenericMethods.ReplaceAll(result, "%SBID%", currentSBID, System.StringComparison.CurrentCultureIgnoreCase);
			result = GenericMethods.ReplaceAll(result, "%ABSPOS%", absPos.ToString(), System.StringComparison.CurrentCultureIgnoreCase);
			result = GenericMethods.ReplaceAll(result, "%ABSCOUNT%", absCount.ToString(), System.StringComparison.CurrentCultureIgnoreCase);
			result = GenericMethods.ReplaceAll(result, "%RELPOS%", relPos.ToString(), System.StringComparison.CurrentCultureIgnoreCase);
			result = GenericMethods.ReplaceAll(result, "%RELCOUNT%", relCount.ToString(), System.StringComparison.CurrentCultureIgnoreCase);
			result = GenericMethods.ReplaceAll(result, "%RELPATH%", relPath, System.StringComparison.CurrentCultureIgnoreCase);

			// Any existing value of the attribute is overwritten.
			item.SetAttribute(attribute, result);

			// Prep for recursion
			absPos++;
			// Children receive this item's element-child count as their %RELCOUNT%.
			relCount = item.SelectNodes("*").Count;
			foreach (XmlNode child in item.ChildNodes)
			{
				if (child is XmlElement) { absPos = SetItemLabel((XmlElement)child, label, attribute, absPos, absCount, relCount, relPath); }
			}
			// The depth-first position counter is returned. For example, an item labelled 1 with
			// two leaf children gives the children 2 and 3 and returns 4.
			return absPos;
		}
	}

	public delegate void LessonMapControllerEventHandler(object sender, LessonMapControllerEventArgs e);
	public class LessonMapControllerEventArgs
	{
		/// <summary>
		/// The storyboard that was current when the event was raised; it may be null.
		/// </summary>
		public Storyboard Storyboard { get; protected set; }
		public LessonMapControllerEventArgs(Storyboard sb) { this.Storyboard = sb; }
	}
}
