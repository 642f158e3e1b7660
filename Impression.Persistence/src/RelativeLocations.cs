namespace Impression.Persistence
{
    public class RelativeLocations
    {
        /// <summary>
        /// Matches the current element
        /// </summary>
    	public const string Current = "_current";
        /// <summary>
        /// Matches the first child element of the current element
        /// </summary>
        public const string FirstChild = "_firstChild";
        /// <summary>
        /// Matches the sibling element positioned before the current element.
        /// </summary>
        public const string FirstSibling = "_firstSibling";
        /// <summary>
        /// Matches the sibling storyboard positioned before the current storyboard.
        /// </summary>
		public const string FirstStoryboard = "_firstStoryboard";
        /// <summary>
        /// Matches the last child element of the current element
        /// </summary>
        public const string LastChild = "_lastChild";
        /// <summary>
        /// Matches the last descendant element beneath the current element
        /// </summary>
		public const string LastDescendant = "_lastDescendant";
        /// <summary>
        /// Matches the storyboard positioned immediately after the final linear storyboard
        /// </summary>
        public const string LastSibling = "_lastSibling";
        /// <summary>
        /// Matches the storyboard positioned immediately after the final linear storyboard
        /// </summary>
		public const string LastStoryboard = "_lastStoryboard";
        /// <summary>
        /// Matches the logically linear next element
        /// </summary>
        public const string NextLinear = "_nextLinear";
        /// <summary>
        /// Matches the sibling element positioned after the current element.
        /// </summary>
        public const string NextSibling = "_nextSibling";
        /// <summary>
        /// Matches the direct parent of the current element
        /// </summary>
        public const string Parent = "_parent";
        /// <summary>
        /// Matches the logically linear previous element
        /// </summary>
		public const string PreviousLinear = "_previousLinear";
        /// <summary>
        /// Matches the sibling element positioned immediately before the current element.
        /// </summary>
		public const string PreviousSibling = "_previousSibling";
        /// <summary>
        /// Matches the highest element direct kin of the current element
        /// (i.e. an element without a parent)
        /// </summary>
        public const string TopAncestor = "_topAncestor";
        /// <summary>
        /// Matches model's default map
        /// </summary>
        public const string DefaultMap = "_default";
        /// <summary>
        /// Constant to refer to a map at the same level as the current element.
        /// </summary>
        public const string CurrentMap = "";

		public static bool IsRelativeLocation(string locationName)
		{
			switch (locationName)
			{
				case RelativeLocations.Current:
				case RelativeLocations.FirstChild:
				case RelativeLocations.NextLinear:
				case RelativeLocations.FirstSibling:
				case RelativeLocations.FirstStoryboard:
				case RelativeLocations.PreviousSibling:
				case RelativeLocations.LastChild:
				case RelativeLocations.LastDescendant:
				case RelativeLocations.LastStoryboard:
				case RelativeLocations.PreviousLinear:
				case RelativeLocations.LastSibling:
				case RelativeLocations.NextSibling:
				case RelativeLocations.TopAncestor:
				case RelativeLocations.Parent:
					return true;
				default:
					return false;
            }
        }
    }
}
