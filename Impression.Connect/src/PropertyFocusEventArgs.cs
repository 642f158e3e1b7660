using Newtonsoft.Json.Linq;
using System;

namespace Impression.Connect
{
    /// <summary>
    /// Provides information about an Impression lesson property focus event that occurred.
    /// </summary>
    public class PropertyFocusEventArgs : EventArgs
    {
        /// <summary>
        /// The lesson identifier for the lesson that the focus change occurred in.
        /// </summary>
        public string LessonID { get; protected set; }

        /// <summary>
        /// The storyboard identifier for the storyboard that the focus change occurred in.
        /// </summary>
        public string SBID { get; protected set; }

        /// <summary>
        /// Whether or not the storyboard currently has focus, and the property with the scope and name specified here have focus.
        /// </summary>
        public bool HasFocus { get; protected set; }

        /// <summary>
        /// The name of the property that has or had focus.
        /// </summary>
        public string PropertyName { get; protected set; }

        /// <summary>
        /// The scope of the property the focus event has occurred in.
        /// </summary>
        public string Scope { get; protected set; }

        /// <summary>
        /// The content type of the property scope (if the scope is for view content such as a page item, the content type will be 'view').
        /// </summary>
        public string ContentType { get; protected set; }

        /// <summary>
        /// The ID of a child element which has lost focus or are about to lose focus as a result of this lesson focus change.
        /// </summary>
        public string ChildElementID { get; protected set; }

        /// <summary>
        /// The name of the child element involved in this lesson focus change.
        /// </summary>
        public string ChildElementName { get; protected set; }

        /// <summary>
        /// The primary property control element name.
        /// </summary>
        public string PPCName { get; protected set; }

        /// <summary>
        /// The primary property control element type.
        /// </summary>
        public string PPCType { get; protected set; }

        /// <summary>
        /// The primary property control element definition JSON.
        /// </summary>
        public JObject PPC { get; protected set; }

        /// <summary>
        /// The raw focus command data.
        /// </summary>
        public JObject Focus { get; protected set; }

        /// <summary>
        /// The raw focus command data as a JSON string.
        /// </summary>
        public string FocusJson
        {
            get
            {
                // A null Focus yields an empty string rather than null.
                if (Focus == null) return "";

                // Formatting.None gives compact single-line JSON.
                return Focus.ToString(Newtonsoft.Json.Formatting.None);
            }
        }

        /// <summary>
        /// The primary property control element definition as a JSON string.
        /// </summary>
        public string PPCJson
        {
            get
            {
                // A null PPC yields an empty string rather than null.
                if (PPC == null) return "";

                return PPC.ToString(Newtonsoft.Json.Formatting.None);
            }
        }

        /// <summary>
        /// For internal use. Creates event arguments.
        /// </summary>
        /// <param name="lessonID">The ID of the lesson the event has occurred in.</param>
        /// <param name="sbid">The storyboard id of the storyboard the event has occcured in.</param>
        /// <param name="focus">The focus event command data.</param>
        public PropertyFocusEventArgs(string lessonID, string sbid, JObject focus)
        {
            LessonID = lessonID;
            SBID = sbid;
            // A null focus is replaced with an empty object, so the lookups below never
            // dereference null and Focus itself is never null after construction.
            Focus = focus ?? new JObject();

            // A missing "hasFocus" key gives false; a non-boolean value throws on the cast.
            HasFocus = (bool?)Focus["hasFocus"] ?? false;

            // Every string property below falls back to an empty string, so handlers can compare
            // them without null checks.
            PropertyName = (string)Focus["propertyName"] ?? "";

            Scope = (string)Focus["scope"] ?? "";

            ContentType = (string)Focus["contentType"] ?? "";

            ChildElementID = (string)Focus["childElementId"] ?? "";

            ChildElementName = (string)Focus["childElementName"] ?? "";

            PPCName = (string)Focus["ppcName"] ?? "";

            PPCType = (string)Focus["ppcType"] ?? "";

            // The "as" cast makes a missing or non-object "ppc" value yield an empty object, so
            // PPC is never null here and PPCJson returns "{}" in that case.
            PPC = (Focus["ppc"] as JObject) ?? new JObject();
        }
    }
}
