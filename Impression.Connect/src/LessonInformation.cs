using Impression.Persistence;
using Newtonsoft.Json.Linq;

namespace Impression.Connect
{
    /// <summary>
    /// Provides the current information for a lesson.
    /// </summary>
    public class LessonInformation
    {
        /// <summary>
        /// The lesson identifier.
        /// </summary>
        public string LessonId { get; protected set; }

        /// <summary>
        /// Whether or not the lesson currently exists.
        /// </summary>
        public bool Exists { get; protected set; }

        /// <summary>
        /// The storyboard identifier.
        /// </summary>
        public string Sbid { get; protected set; }

        /// <summary>
        /// The media package identifier.
        /// </summary>
        public string MediaId { get; protected set; }

        /// <summary>
        /// The media package path.
        /// </summary>
        public string MediaPath { get; protected set; }

        /// <summary>
        /// Whether or not there is a write lock on the lesson.
        /// </summary>
        public bool HasWriteLock { get; protected set; }

        /// <summary>
        /// Whether or not there is a read lock on the lesson.
        /// </summary>
        public bool HasReadLock { get; protected set; }

        /// <summary>
        /// A comma separated list of the connection IDs holding read locks.
        /// </summary>
        public string SessionLocks { get; protected set; }

        /// <summary>
        /// Tokens for other Impression data in the lesson - clients should not attempt to read or write values in Impression data directly.
        /// </summary>
        public PersistedPropertiesCollection Tokens { get; protected set; }

        /// <summary>
        /// The generated Json information.
        /// </summary>
        protected JObject jsonSource = new JObject();

        /// <summary>
        /// For internal use - cannot be instantiated by other classes.
        /// </summary>
        protected internal LessonInformation(JObject source)
        {
            // A null source keeps the empty object, so every lookup below finds nothing and each
            // property falls back to null or false.
            if (source != null) jsonSource = source;

            LessonId = (string)jsonSource["lessonid"];
            // A missing key reads as false; a key present with a non-boolean value still throws on
            // the cast.
            Exists = jsonSource["exists"] != null ? (bool)jsonSource["exists"] : false;

            Sbid = (string)jsonSource["sbid"];
            MediaId = (string)jsonSource["mediaid"];
            MediaPath = (string)jsonSource["mediapath"];

            HasWriteLock = jsonSource["haswritelock"] != null ? (bool)jsonSource["haswritelock"] : false;
            HasReadLock = jsonSource["hasreadlock"] != null ? (bool)jsonSource["hasreadlock"] : false;
            SessionLocks = (string)jsonSource["sessionlocks"];

            // The collection is always created, so Tokens is never null, even when the source has
            // no "tokens" entry.
            Tokens = new PersistedPropertiesCollection("properties");

            if (jsonSource["tokens"] != null)
            {
                // Assumes "tokens" is a JSON object; any other token type fails this cast. Each
                // entry is stored as a string under its own name.
                foreach (var property in ((JObject)jsonSource["tokens"]).Children<JProperty>())
                {
                    Tokens.SetString(property.Name, (string)property.Value);
                }
            }
        }

        /// <summary>
        /// Gets a copy of the Json data.
        /// </summary>
        /// <returns>A copy of the Json data.</returns>
        public JObject GetSourceJson()
        {
            // Returns a deep copy so callers cannot change the JSON this object was built from.
            return (JObject)jsonSource.DeepClone();
        }
    }
}
