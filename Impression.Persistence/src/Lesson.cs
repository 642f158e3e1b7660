/*
 * Holds one lesson document: identity strings, a classification, a property collection, named maps
 * whose XML item trees point at storyboards through sbid attributes, and the storyboards
 * themselves. ToXml/FromXml and ToJson/FromJson convert the whole lesson to and from a <lesson>
 * element or a JSON object, handing each nested part to its collection's own serializer. Clone
 * copies the lesson as is. Duplicate clones it under new IDs, then rewrites every storyboard ID,
 * and each reference to it in storyboard properties and map trees, through one old-to-new table.
 * Both serializers write a fresh document ID unless preserveDocumentID is set. JSON import checks
 * the document's shape before mapping it and gathers non-fatal problems in an issues list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Impression.Persistence {
    public class Lesson : ICloneable {
        /// <summary>
        /// Backing fields for Properties, Maps and Storyboards. The constructor replaces them
        /// through the setters, so each lesson starts with its own empty collections.
        /// </summary>
        protected PersistedPropertiesCollection  props    = new PersistedPropertiesCollection("properties");
        protected LessonMapCollection            maps     = new LessonMapCollection();
        protected StoryboardCollection           storyboards = new StoryboardCollection();

        /// <summary>
        /// Every other constructor chains here, so a lesson always begins with new hyphenated ("D"
        /// format) GUIDs as LessonID and DocumentID, the title "New Lesson", and empty identifier
        /// and classification. The chaining constructors may then overwrite any of these.
        /// </summary>
        public Lesson() {
            LessonID = System.Guid.NewGuid().ToString("D");
            Title    = "New Lesson";
            Identifier = "";
            DocumentID = System.Guid.NewGuid().ToString("D");
            Classification = "";
            Properties = new PersistedPropertiesCollection("properties");
            Maps       = new LessonMapCollection();
            Storyboards = new StoryboardCollection();
        }

        public Lesson( string title ) : this() {
            Title = title;
        }

        /// <summary>
        /// For use in an editor, which assumes a primary map.
        /// </summary>
        public Lesson( bool createDefaultMap ) : this() {
            // this() has already left Maps empty, so when requested the "primary" map becomes its
            // single entry.
            if (createDefaultMap) {
                Maps.Add(new LessonMap("primary"));
            }
        }

        public Lesson( string title, bool createDefaultMap ) : this() {
            Title = title;
            if (createDefaultMap) {
                Maps.Add(new LessonMap("primary"));
            }
        }

        /// <summary>
        /// Clone and both deserializers build lessons through this overload. The given lessonID and
        /// documentID replace the GUIDs made by this() and are kept as passed, even when empty.
        /// </summary>
        public Lesson( string title, string identifier, string lessonID, string documentID, bool createDefaultMap ) : this() {
            LessonID = lessonID;
            Title    = title;
            Identifier = identifier;
            DocumentID = documentID;
            if (createDefaultMap) {
                Maps.Add(new LessonMap("primary"));
            }
        }

        public virtual string                      LessonID       { get; set; }
        public virtual string                      Title          { get; set; }
        public virtual string                      Identifier     { get; set; }
        public virtual string                      DocumentID     { get; set; }
        public virtual string                      Classification { get; set; }
        /// <summary>
        /// Assigning null to Properties, Maps or Storyboards stores a new empty collection instead,
        /// so code reading these properties after a null assignment still gets a usable object.
        /// </summary>
        public virtual PersistedPropertiesCollection Properties   {
            get { return props; }
            set { props = (value != null ? value : new PersistedPropertiesCollection("properties")); }
        }
        public virtual LessonMapCollection         Maps           {
            get { return maps; }
            set { maps = (value != null ? value : new LessonMapCollection()); }
        }
        public virtual StoryboardCollection        Storyboards    {
            get { return storyboards; }
            set { storyboards = (value != null ? value : new StoryboardCollection()); }
        }

        /// <summary>
        /// Builds a summary typed LessonTypes.Lesson with the same LessonID, title, identifier and
        /// classification. It receives a clone of the properties rather than this lesson's own
        /// collection, and maps and storyboards are not carried over.
        /// </summary>
        public virtual LessonDescription ToLessonDescription() {
            LessonDescription ld = new LessonDescription(Title, Identifier, LessonID, LessonTypes.Lesson, Properties.Clone() as PersistedPropertiesCollection );
            ld.Classification = Classification;
            return ld;
        }

        public virtual object Clone() {
            // ICloneable entry point: a deep copy that keeps both of this lesson's IDs.
            return Clone(LessonID, DocumentID, true);
        }

        /// <summary>
        /// A null or empty lessonID or documentID falls back to this lesson's current value, so
        /// Clone(null, null, deep) copies the identity unchanged.
        /// </summary>
        public virtual Lesson Clone( string lessonID, string documentID, bool deep ) {
            if (string.IsNullOrEmpty(lessonID))
                lessonID = LessonID;
            if (string.IsNullOrEmpty(documentID))
                documentID = DocumentID;

            // Passing false leaves out the default map, since Maps is replaced by the cloned
            // collection anyway. props is set on the field directly, while Maps and Storyboards go
            // through their setters with the collections' own Clone(deep) results.
            return new Lesson(Title, Identifier, lessonID, documentID, false) {
                Classification = Classification,
                props = (PersistedPropertiesCollection)props.Clone(),
                Maps = Maps.Clone(deep),
                Storyboards = Storyboards.Clone(deep)
            };
        }

        /// <summary>
        /// Duplicate is a special kind of clone.
        /// Clone is a literal duplication of the lesson, whereas Duplicate generates a new unrelated
        /// lesson based on the lesson.  In other words, it sets unique lesson and document IDs, but then
        /// it ensures that all item IDs in the map data match the associated storyboard data.
        /// </summary>
        public virtual Lesson Duplicate() {
            // Starts from a deep clone under two new GUIDs; all the renaming and rewriting below
            // is applied to that clone's collections.
            Lesson result = Clone(Guid.NewGuid().ToString("D"), Guid.NewGuid().ToString("D"), true);
            var crossmap   = new Dictionary<string, string>();
            
            var newStoryboards = new StoryboardCollection();

            // make new SBIDs for all storyboard properties and remember the mappings:
            foreach (var sb in result.Storyboards) {
                var newSBID = Guid.NewGuid().ToString("D");
                // crossmap records old SBID to new SBID for the later passes. Two storyboards
                // sharing one SBID would make Dictionary.Add throw ArgumentException here.
                crossmap.Add(sb.SBID, newSBID);
                sb.SBID = newSBID;
                newStoryboards.Add(sb);
            }
            // The renamed storyboards replace the cloned collection through the Storyboards
            // setter, in the order they were enumerated.
            result.Storyboards = newStoryboards;

            // change each internal reference (within the storyboard properties) to use the new SBIDs:
            foreach (var sb in result.Storyboards) {
                // Second pass, run only once crossmap is complete. Each storyboard's own
                // properties and every child's property collection get StartPoint/EndPoint
                // translated, and then each map's item tree gets its sbid attributes translated
                // the same way. These passes must follow the first loop because a reference can
                // point at any storyboard, including one renamed later in that loop.
                FixupLocationProps(sb.Properties, crossmap);
                for (int i=0; i<sb.Children.Length; i++)
                    FixupLocationProps(sb.Children[i], crossmap);
            }
            // change the SBID references within the maps to use the new SBIDs:
            for (int i=0; i<result.Maps.Length; i++)
                FixupMapNodes(result.Maps[i].MapRoot, crossmap);

            return result;
        }

        protected virtual void FixupLocationProps( PersistedPropertiesCollection ppc, Dictionary<string, string> translationTable ) {
            // Iterates over a snapshot of the property names, copied into an array, because the
            // loop calls SetValue on ppc itself while going through its names.
            foreach (string name in new ArrayList((ICollection)ppc.PropertyNames).ToArray()) {
                if (ppc.GetValue(name) is LocationData) {
                    // For a LocationData value, StartPoint and EndPoint are translated
                    // independently, and a point not found in the table is left as is. Example:
                    // with table {A→B}, StartPoint A and EndPoint C become B and C, and the value
                    // is written back under the same name.
                    LocationData data = ppc.GetLocation(name, new LocationData("", "", ""));
                    // Don't just rebuild the LocationData, because it may contain other values that we're unaware of.
                    if (translationTable.ContainsKey(data.StartPoint))
                        data.StartPoint = translationTable[data.StartPoint];
                    if (translationTable.ContainsKey(data.EndPoint))
                        data.EndPoint = translationTable[data.EndPoint];

                    ppc.SetValue(name, data, EncodingTypes.None);
                }
                else if (ppc.GetValue(name) is PersistedPropertiesCollection) {
                    // Nested property collections, and every element of a child element
                    // collection, are searched recursively, so location data at any depth is
                    // translated.
                    FixupLocationProps(ppc.GetPPC(name, new PersistedPropertiesCollection("properties")), translationTable);
                }
                else if (ppc.GetValue(name) is ChildElementCollection) {
                    ChildElementCollection cec = ppc.GetCEC(name, new ChildElementCollection("children"));
                    for (int i=0; i<cec.Length; i++)
                        FixupLocationProps(cec[i], translationTable);
                }
            }
        }

        /// <summary>
        /// Depth-first walk over every element below root, rewriting any sbid attribute whose value
        /// is a key in the table. Elements lacking the attribute, or holding an ID not in the
        /// table, keep their value. Non-element nodes such as text and comments are skipped.
        /// </summary>
        protected virtual void FixupMapNodes( XmlElement root, Dictionary<string, string> translationTable ) {
            foreach (var node in root.ChildNodes) {
                if (node is XmlElement) {
                    XmlElement el   = (XmlElement)node;
                    string     sbid = el.GetAttribute("sbid");
                    if (!string.IsNullOrEmpty(sbid) && translationTable.ContainsKey(sbid))
                        el.SetAttribute("sbid", translationTable[sbid]);

                    FixupMapNodes(el, translationTable);
                }
            }
        }

        /// <summary>
        /// A null or empty string yields a fresh default lesson with new IDs instead of an error.
        /// Otherwise malformed XML makes LoadXml throw, and the root element is parsed by the
        /// XmlElement overload.
        /// </summary>
        public static Lesson FromXml( string value ) {
            if (string.IsNullOrEmpty(value))
                return new Lesson();

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(value);
            return FromXml(doc.DocumentElement);
        }

        public static Lesson FromXml( XmlElement value ) {
            if (value == null)
                return new Lesson();
            // A null element also yields a default lesson, but any element not named exactly
            // "lesson" is rejected.
            if (value.Name != "lesson")
                throw new ArgumentException("Value is not a <lesson> element");

            // Missing attributes come back from GetAttribute as empty strings, so a <lesson> with
            // no lessonid gives an empty LessonID rather than a generated one.
            Lesson result = new Lesson(value.GetAttribute("title"), value.GetAttribute("identifier"), value.GetAttribute("lessonid"), value.GetAttribute("documentid"), false);
            result.Classification = value.GetAttribute("classification");

            // Only ppc, maps and storyboards child elements are read, each by its collection's
            // FromXml. Other elements, comments and text are ignored, and if a name appears more
            // than once, the last occurrence wins.
            foreach (XmlNode child in value.ChildNodes) {
                if (child is XmlElement) {
                    switch (child.Name) {
                        case "ppc":
                            result.props = PersistedPropertiesCollection.FromXml((XmlElement)child);
                            break;
                        case "maps":
                            result.Maps = LessonMapCollection.FromXml((XmlElement)child);
                            break;
                        case "storyboards":
                            result.Storyboards = StoryboardCollection.FromXml((XmlElement)child);
                            break;
                    }
                }
            }

            return result;
        }

        public virtual string ToXmlString( bool preserveDocumentID = false, bool useEncodingValues = true ) {
            return ToXml(new XmlDocument(), preserveDocumentID, useEncodingValues).OuterXml;
        }

        /// <summary>
        /// Creates a detached &lt;lesson&gt; element owned by the given or a new document. The
        /// caller appends it where needed, and ToXmlString just takes its OuterXml.
        /// </summary>
        public virtual XmlElement ToXml( XmlDocument document = null, bool preserveDocumentID = false, bool useEncodingValues = true ) {
            if (document == null)
                document = new XmlDocument();
            // Turns on PreserveWhitespace for the whole document, including one supplied by the
            // caller.
            document.PreserveWhitespace = true;

            XmlElement result = document.CreateElement("lesson");

            result.SetAttribute("lessonid", LessonID);
            result.SetAttribute("title",    Title);
            if (!string.IsNullOrEmpty(Identifier))
                result.SetAttribute("identifier", Identifier);
            // By default each serialization writes a new random documentid. With
            // preserveDocumentID the stored DocumentID is written instead, and the attribute is
            // omitted entirely when that ID is empty.
            if (!preserveDocumentID) {
                result.SetAttribute("documentid", Guid.NewGuid().ToString("D"));
            } else if (!string.IsNullOrEmpty(DocumentID)) {
                result.SetAttribute("documentid", DocumentID);
            }

            // A non-empty Classification is written as an attribute and also as an identical XML
            // comment banner, e.g. " ************ X ************ ", both before and after the
            // child content. With no classification, neither banner appears.
            bool   safeClassification = !string.IsNullOrEmpty(Classification);
            string comment            = string.Format(" ************ {0} ************ ", Classification);

            if (safeClassification) {
                result.SetAttribute("classification", Classification);
                result.AppendChild(document.CreateComment(comment));
            }

            // Children always appear in the order ppc, maps, storyboards, matching the names
            // FromXml looks for. useEncodingValues is passed to the property and storyboard
            // serializers but not to the maps.
            result.AppendChild(props.ToXml(document, useEncodingValues));
            result.AppendChild(Maps.ToXml(document));
            result.AppendChild(Storyboards.ToXml(document, useEncodingValues));

            if (safeClassification)
                result.AppendChild(document.CreateComment(comment));

            return result;
        }

        public virtual string ToJsonString( bool preserveDocumentID = false, bool includeEncodingMetadata = false, Newtonsoft.Json.Formatting formatting = Newtonsoft.Json.Formatting.None ) {
            return ToJson(preserveDocumentID, includeEncodingMetadata).ToString(formatting);
        }

        /// <summary>
        /// Unlike ToXml, every string field is present, with null written as an empty string. A
        /// non-preserved documentid is again a new GUID, and a null Properties becomes an empty
        /// object.
        /// </summary>
        public virtual JObject ToJson( bool preserveDocumentID = false, bool includeEncodingMetadata = false ) {
            JObject obj = new JObject {
                ["lessonid"]       = LessonID ?? "",
                ["title"]          = Title ?? "",
                ["identifier"]     = Identifier ?? "",
                ["documentid"]     = (preserveDocumentID ? (DocumentID ?? "") : Guid.NewGuid().ToString("D")),
                ["classification"] = Classification ?? "",
                ["properties"]     = Properties?.ToJson(includeEncodingMetadata) ?? new JObject()
            };

            // Maps + default map name
            JObject mapsObj = new JObject();
            // The default map name is read by reflection from a property named DefaultMapName, or
            // else Default, on the maps collection. If neither exists, the "default" key is left
            // out; a non-string value gives an empty string; and any exception from the lookup is
            // swallowed so the export continues.
            try {
                PropertyInfo pi = Maps.GetType().GetProperty("DefaultMapName")
                               ?? Maps.GetType().GetProperty("Default");
                if (pi != null) {
                    object val = pi.GetValue(Maps, null);
                    mapsObj["default"] = (val as string) ?? "";
                }
            } catch { /* ignore */ }

            JArray mapsArr = new JArray();
            for (int i = 0; i < Maps.Length; i++) {
                LessonMap m = Maps[i];
                // Null map entries are skipped, so the array can be shorter than Maps.Length.
                if (m == null) continue;

                JObject mo = new JObject();
                mo["name"] = m.Name ?? "";

                XmlElement root = m.MapRoot;
                if (root != null) {
                    // Top-level nodes are <item>; preserve them as an array of nested item objects
                    JArray items = new JArray();
                    foreach (XmlNode n in root.ChildNodes) {
                        // Only top-level elements named item become JSON objects; any other
                        // element or text directly under the map root is dropped from the JSON.
                        if (n is XmlElement el && el.Name == "item") {
                            items.Add(MapItemToJson(el));
                        }
                    }
                    mo["items"] = items;
                } else {
                    mo["items"] = new JArray();
                }

                mapsArr.Add(mo);
            }
            mapsObj["maps"] = mapsArr;
            obj["maps"] = mapsObj;

            // Storyboards — use existing Storyboard JSON surface
            JArray sbArr = new JArray();
            // Each storyboard serializes itself through its own ToJson with the same
            // includeEncodingMetadata flag, in the collection's enumeration order.
            foreach (var sb in Storyboards) {
                sbArr.Add(sb?.ToJson(includeEncodingMetadata));
            }
            obj["storyboards"] = sbArr;

            return obj;
        }

        // JSON shape: { "sbid": "...", "children": [ { "sbid": "...", "children": [...] } ] }
        private static JObject MapItemToJson(XmlElement item) {
            // Converts one <item> element and, recursively, its nested <item> elements. Example:
            // <item sbid="a"><item sbid="b"/></item> gives {"sbid":"a","children":[{"sbid":"b"}]}.
            // The leaf has no children key because the key is added only when at least one nested
            // item exists.
            JObject jo = new JObject {
                ["sbid"] = item.GetAttribute("sbid") ?? ""
            };

            JArray kids = new JArray();
            foreach (XmlNode n in item.ChildNodes) {
                if (n is XmlElement el && el.Name == "item") {
                    kids.Add(MapItemToJson(el));
                }
            }
            if (kids.Count > 0) jo["children"] = kids;

            return jo;
        }

        /// <summary>
        /// Convenience overload that discards the issues list; exceptions still propagate to the
        /// caller.
        /// </summary>
        public static Lesson FromJson( string json ) {
            List<string> issues;
            return FromJson(json, out issues);
        }

        /// <summary>
        /// Throws rather than returning a default lesson. Blank input raises ArgumentException, and
        /// invalid JSON rethrows the parser's exception after recording it in issues. A blank
        /// lessonid, a maps value that is not an object, or a storyboards value that is not an
        /// array raises FormatException.
        /// </summary>
        public static Lesson FromJson( string json, out List<string> issues ) {
            issues = new List<string>();

            if (string.IsNullOrWhiteSpace(json))
                throw new ArgumentException("Lesson JSON was empty.", "json");

            JObject obj;
            try {
                obj = JObject.Parse(json);
            } catch (Exception ex) {
                issues.Add("Lesson JSON parse failed: " + ex.Message);
                throw;
            }

            // Required (document-shape) fields for imports
            if (string.IsNullOrWhiteSpace(obj.Value<string>("lessonid")))
                throw new FormatException("Lesson JSON missing required field 'lessonid'.");
            if (!(obj["maps"] is JObject))
                throw new FormatException("Lesson JSON missing required object field 'maps'.");
            if (!(obj["storyboards"] is JArray))
                throw new FormatException("Lesson JSON missing required array field 'storyboards'.");

            return FromJson(obj, issues);
        }

        /// <summary>
        /// Runs the same checks as FromJson, but reports each failure as a message in issues and
        /// returns false with lesson null. After the checks, only a mapping exception is caught.
        /// Problems the mapper tolerates stay in issues alongside a true result.
        /// </summary>
        public static bool TryFromJson( string json, out Lesson lesson, out List<string> issues ) {
            issues = new List<string>();
            lesson = null;

            if (string.IsNullOrWhiteSpace(json)) {
                issues.Add("Lesson JSON was empty.");
                return false;
            }

            JObject obj;
            try {
                obj = JObject.Parse(json);
            } catch (Exception ex) {
                issues.Add("Lesson JSON parse failed: " + ex.Message);
                return false;
            }

            if (string.IsNullOrWhiteSpace(obj.Value<string>("lessonid"))) {
                issues.Add("Lesson JSON missing required field 'lessonid'.");
                return false;
            }

            if (!(obj["maps"] is JObject)) {
                issues.Add("Lesson JSON missing required object field 'maps'.");
                return false;
            }

            if (!(obj["storyboards"] is JArray)) {
                issues.Add("Lesson JSON missing required array field 'storyboards'.");
                return false;
            }

            try {
                lesson = FromJson(obj, issues);
                return true;
            } catch (Exception ex) {
                issues.Add("Lesson JSON mapping failed: " + ex.Message);
                lesson = null;
                return false;
            }
        }

        /// <summary>
        /// Public JObject entry point. It passes a null issues list, so tolerated problems are not
        /// reported anywhere, while shape errors still throw.
        /// </summary>
        public static Lesson FromJson( JObject obj ) {
            return FromJson(obj, null);
        }

        /// <summary>
        /// Shared mapper behind every JSON entry point. It repeats the shape checks so the JObject
        /// overload is covered too. issues may be null, so every recording step tests it first.
        /// </summary>
        private static Lesson FromJson( JObject obj, List<string> issues ) {
            if (obj == null)
                throw new ArgumentNullException("obj");

            // Match XML behavior (crash on invalid import) and add basic shape checks
            if (string.IsNullOrWhiteSpace(obj.Value<string>("lessonid")))
                throw new FormatException("Lesson JSON missing required field 'lessonid'.");

            if (!(obj["maps"] is JObject))
                throw new FormatException("Lesson JSON missing required field 'maps' (object).");

            if (!(obj["storyboards"] is JArray))
                throw new FormatException("Lesson JSON missing required field 'storyboards' (array).");

            // Core fields (defaults similar to XML where possible)
            string title = obj.Value<string>("title")        ?? "New Lesson";
            // A missing or null title falls back to "New Lesson", and the other strings fall back
            // to empty values or new GUIDs, as in the parameterless constructor.
            string id    = obj.Value<string>("identifier")   ?? "";
            string lid   = obj.Value<string>("lessonid")     ?? System.Guid.NewGuid().ToString("D");
            string docID = obj.Value<string>("documentid")   ?? System.Guid.NewGuid().ToString("D");

            Lesson result = new Lesson(title, id, lid, docID, false);
            result.Classification = obj.Value<string>("classification") ?? "";

            // Properties
            try {
                // Properties and maps are each parsed inside their own try. A failure replaces
                // that part with an empty collection and records a message, so one bad section
                // does not stop the rest of the lesson from loading.
                result.Properties = PersistedPropertiesCollection.FromJson(obj["properties"] as JObject);
            } catch (Exception ex) {
                result.Properties = new PersistedPropertiesCollection("properties");
                if (issues != null) issues.Add("Lesson properties parse failed: " + ex.Message);
            }

            // Maps
            try {
                JObject mapsObj = obj["maps"] as JObject;
                if (mapsObj != null)
                    result.Maps = LessonMapCollection.FromJson(mapsObj);
                else {
                    result.Maps = new LessonMapCollection();
                    if (issues != null) issues.Add("Lesson maps missing or not an object.");
                }
            } catch (Exception ex) {
                result.Maps = new LessonMapCollection();
                if (issues != null) issues.Add("Lesson maps parse failed: " + ex.Message);
            }

            // Storyboards
            StoryboardCollection sbs = new StoryboardCollection();
            JArray sbArr = obj["storyboards"] as JArray;
            if (sbArr != null) {
                foreach (JToken t in sbArr) {
                    JObject so = t as JObject;
                    // Storyboard entries that are not JSON objects are skipped without a message.
                    // A storyboard whose parse throws is recorded and left out, so the result can
                    // hold fewer storyboards than the array.
                    if (so == null) continue;
                    try {
                        sbs.Add(Storyboard.FromJson(so, issues, "lesson.storyboards"));
                    } catch (Exception ex) {
                        if (issues != null) issues.Add("Storyboard parse failed: " + ex.Message);
                    }
                }
            }
            result.Storyboards = sbs;

            return result;
        }

        /// <summary>
        /// Inverse of MapItemToJson: builds an &lt;item&gt; element carrying the sbid, empty when
        /// absent, and appends a nested item for each object in children, skipping entries that are
        /// not objects. The element belongs to doc but is not attached to it.
        /// </summary>
        private static XmlElement JsonToMapItem( XmlDocument doc, JObject obj ) {
            XmlElement item = doc.CreateElement("item");
            item.SetAttribute("sbid", obj.Value<string>("sbid") ?? "");

            JArray kids = obj["children"] as JArray;
            if (kids != null) {
                foreach (JToken kt in kids) {
                    JObject ko = kt as JObject;
                    if (ko != null) item.AppendChild(JsonToMapItem(doc, ko));
                }
            }
            return item;
        }
    }
}
