using System;

namespace Impression.Connect
{
    /// <summary>
    /// Provides information about an Impression storyboard event that occurred.
    /// </summary>
    public class StoryboardEventArgs : EventArgs
    {
        /// <summary>
        /// The storyboard identifier.
        /// </summary>
        public string SBID { get; protected set; }

        /// <summary>
        /// For internal use. Creates event arguments.
        /// </summary>
        /// <param name="sbid">The storyboard where the event occurred.</param>
        public StoryboardEventArgs(string sbid)
        {
            // The identifier is stored as given; null is not rejected.
            SBID = sbid;
        }
    }
}
