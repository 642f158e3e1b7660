namespace Impression.Persistence
{
    public class LessonMapControllerLabelTokens
	{
		/// <summary>
		/// Prints either the item's TITLE, if available, or its identifier, if there is no title. This is currently the default label format.
		/// </summary>
		public const string TITLE_OR_SBID = "%TITLE_OR_SBID%";

		/// <summary>
		/// Prints the item's TITLE only. This label will be empty if the item does not have a title.
		/// </summary>
		public const string TITLE = "%TITLE%";

		/// <summary>
		/// Prints the item's SBID (Storyboard identifier), or the Component ID in the case of components.
		/// </summary>
		public const string IDENTIFIER = "%IDENTIFIER%";

		/// <summary>
		/// Prints the item's SBID (Storyboard identifier) only. If the item is a Component, this label will be empty.
		/// </summary>
		public const string SBID = "%SBID%";

		/// <summary>
		/// Prints the item's Absolute Position within its parent (0-indexed).
		/// E.g. In a flat list with four components, the first component's Absolute Position would be 0, the second's 1, the third's 2 and the fourth's 3.
		/// </summary>
		public const string ABSPOS = "%ABSPOS%";

		/// <summary>
		/// Prints the Absolute Position of the last child of the item's parent.
		/// E.g. In a flat list with four components, the last component's Absolute Count would be 3.
		/// </summary>
		public const string ABSCOUNT = "%ABSCOUNT%";

		/// <summary>
		/// Prints the item's Relative Position within its parent (1-indexed).
		/// E.g. In a flat list with four components, the first component's Relative Position would be 1, the second's 2, the third's 3 and the fourth's 4.
		/// </summary>
		public const string RELPOS = "%RELPOS%";

		/// <summary>
		/// Prints the Relative Position of the last child of the item's parent (1-indexed).
		/// E.g. In a flat list with four components, the last component's Relative Count would be 4.
		/// </summary>
		public const string RELCOUNT = "%RELCOUNT%";

		/// <summary>
		/// Prints the item's Relative Path within the lesson (1-indexed).
		/// E.g. The third answer unit within the second question unit within a lesson would have the path "2.3".
		/// </summary>
		public const string RELPATH = "%RELPATH%";
    }
}
