/*
 * Exercises LessonMap editing, where placing an id already in the map moves it instead of adding
 * it twice. It also runs tree queries on the sample main map, where S1 holds S2 and S4, S4 holds
 * S5, and S3 follows at top level. Further tests cover sub-maps, location resolution and status,
 * the map collection's default map, and the controller that walks a map and writes labels.
 */
using Impression.Persistence;
using Xunit;

namespace Impression.Tests;

public class MapTests
{
    static LessonMap MainMap(Lesson lesson) => lesson.Maps["main"];

    [Fact]
    public void LessonMapEditingAndNavigation()
    {
        var map = new LessonMap("edit");
        map.Append("A");
        map.Append("B");
        map.AppendChild("A", "A1");
        map.PrependChild("A", "A0");
        map.InsertBefore("B", "X");
        map.InsertAfter("B", "Y");
        map.InsertAfter("A1", "A2");
        // Traced: A holds A0, A1 and A2, with X before B and Y after it; A2 is A's third child, so
        // its path is 1.3.
        Assert.Equal(new[] { "A", "A0", "A1", "A2", "X", "B", "Y" }, map.ToArray());
        Assert.Equal("1.3", map.RelativePathOf("A2"));

        // Removing A alone keeps its children, which move up to top level, so A0 becomes path 1.
        map.Remove("A");
        Assert.Equal(new[] { "A0", "A1", "A2", "X", "B", "Y" }, map.ToArray());
        Assert.Equal("1", map.RelativePathOf("A0"));
        // A0 and A1 move under B, and removing B with true drops B together with its descendants.
        map.AppendChild("B", new[] { "A0", "A1" });
        map.Remove("B", true);
        Assert.Equal(new[] { "A2", "X", "Y" }, map.ToArray());
        // Inserting X, or a map of Y, where they already sit changes nothing.
        map.InsertAfter("A2", "X");
        map.InsertAfter("X", map.GetMapFromSBIDArray(new[] { "Y" }));
        Assert.Equal(new[] { "A2", "X", "Y" }, map.ToArray());
        map.InsertAfter("A2", new[] { "P", "Q" });
        map.PrependChild("Y", new[] { "Y1", "Y2" });
        Assert.Equal(new[] { "A2", "P", "Q", "X", "Y", "Y1", "Y2" }, map.ToArray());

        LessonMap main = MainMap(Samples.Lesson());
        Assert.Equal(("S2", "S4", "S4", "S2"), (main.FirstSiblingOf("S4"), main.LastSiblingOf("S2"), main.NextSiblingOf("S2"), main.PreviousSiblingOf("S4")));
        Assert.Equal(("S2", "S4", "S4", "S1", "S5"), (main.FirstChildOf("S1"), main.LastChildOf("S1"), main.ParentOf("S5"), main.TopAncestorOf("S5"), main.LastDescendantOf("S1")));
        Assert.Equal(("S3", "S5", "S1", "S3", "S2"), (main.NextLinearOf("S5"), main.PreviousLinearOf("S3"), main.FirstSBID(), main.LastSBID(), main.RelativeOf("S2", RelativeLocations.Current)));
        // Queries with no answer return an empty string: S1 has no parent, S3 no next sibling, and
        // nothing precedes S1.
        Assert.Equal(("", "", ""), (main.ParentOf("S1"), main.NextSiblingOf("S3"), main.PreviousLinearOf("S1")));
        // Positions count from 1: S4 is third in linear order and second among S1's children; S2
        // has two siblings, counting itself.
        Assert.Equal((5, 3, 2, 2, "1.2.1"), (main.Length, main.AbsolutePositionOf("S4"), main.RelativePositionOf("S4"), main.RelativeCountOf("S2"), main.RelativePathOf("S5")));
        Assert.Equal((-1, "-1"), (main.AbsolutePositionOf("nope"), main.RelativePathOf("nope")));
        Assert.True(main.IsAncestorOf("S1", "S5") && main.IsDescendantOf("S5", "S1") && main.IsChildOf("S4", "S1") && main.IsSiblingOf("S2", "S4"));
        Assert.False(main.IsAncestorOf("S5", "S1") || main.IsChildOf("S5", "S1") || main.IsSiblingOf("S2", "S3"));
        // Given a storyboard collection, the query returns the Storyboard rather than its id.
        Assert.Equal("Part", main.NextSiblingOf("S2", Samples.Lesson().Storyboards).Title);
    }

    [Fact]
    public void InsertingBeforeAnUnknownItemPutsItFirstAndAfterAnUnknownOneAppends()
    {
        // Traced: F goes first because its anchor is unknown, L goes last, and appending A moves
        // it from the front to the end, giving F B L A.
        var map = new LessonMap();
        map.Append(new[] { "A", "B" });
        map.InsertBefore("nope", "F");
        map.InsertAfter("nope", "L");
        map.Append("A");
        Assert.Equal(new[] { "F", "B", "L", "A" }, map.ToArray());
    }

    [Fact]
    public void WholeMapsAreInsertedAndAnItemAlreadyFirstCanBePrependedAgain()
    {
        var map = new LessonMap("m");
        map.Append(new[] { "A", "B" });
        var sub = new LessonMap("s");
        sub.Append("X");
        sub.AppendChild("X", "X1");
        // Inserting sub puts X with X1 before B; appending a clone under A moves X there, so X1
        // gets path 1.1.1.
        map.InsertBefore("B", sub);
        map.AppendChild("A", (LessonMap)sub.Clone());
        Assert.Equal(new[] { "A", "X", "X1", "B" }, map.ToArray());
        Assert.Equal("1.1.1", map.RelativePathOf("X1"));

        // Prepending X where it is already A's first child changes nothing, and appending the
        // clone moves X with X1 to the end.
        map.PrependChild("A", (LessonMap)sub.Clone());
        map.PrependChild("A", "X");
        map.Append((LessonMap)sub.Clone());
        Assert.Equal(new[] { "A", "B", "X", "X1" }, map.ToArray());
    }

    [Fact]
    public void SubMapsLocationsAndStatus()
    {
        Lesson lesson = Samples.Lesson();
        LessonMap main = MainMap(lesson);

        // Ancestors come top-down; descendants keep their shape, so S5 has path 2.1 in that map.
        Assert.Equal(new[] { "S1", "S4" }, main.GetMapOfAncestors("S5").ToArray());
        LessonMap descendants = main.GetMapOfDescendants("S1");
        Assert.Equal(new[] { "S2", "S4", "S5" }, descendants.ToArray());
        Assert.Equal("2.1", descendants.RelativePathOf("S5"));
        // false limits the result to direct children; by default deeper descendants are included
        // too.
        Assert.Equal(new[] { "S2", "S4" }, main.GetMapOfChildren("S1", false).ToArray());
        Assert.Equal(new[] { "S2", "S4", "S5" }, main.GetMapOfChildren("S1").ToArray());
        // The linear map flattens the tree, so S4, third in order, gets path 3.
        LessonMap linear = main.GetLinearMap();
        Assert.Equal(new[] { "S1", "S2", "S4", "S5", "S3" }, linear.ToArray());
        Assert.Equal("3", linear.RelativePathOf("S4"));
        // A location from S2 to S3 covers everything between them in linear order, ends included;
        // an id array comes back in map order, not array order.
        Assert.Equal(new[] { "S2", "S4", "S5", "S3" }, main.GetMapFromLocation(new LocationData("S2", "S3"), "").ToArray());
        Assert.Equal(new[] { "S5", "S3" }, main.GetMapFromSBIDArray(new[] { "S3", "S5" }).ToArray());

        // SX is not in the map: it is left out unless true asks for unmapped storyboards, which
        // are then added at the end.
        lesson.Storyboards.Add(new Storyboard { SBID = "SX" });
        Assert.Null(main.GetMapFromStoryboardCollection(lesson.Storyboards).ElementOf("SX"));
        Assert.Equal("SX", main.GetMapFromStoryboardCollection(lesson.Storyboards, true).LastSBID());

        // The relative points resolve against S1 to S2 and S5, and the map name becomes this map's
        // name.
        LocationData resolved = main.ResolveLocation(new LocationData(RelativeLocations.LastDescendant, RelativeLocations.FirstChild, "other"), "S1");
        Assert.Equal(("S2", "S5", "main"), (resolved.StartPoint, resolved.EndPoint, resolved.MapName));
        // An unknown start leaves a location that starts at S3 with no end; the parent of
        // top-level S1 gives an empty location.
        resolved = main.ResolveLocation(new LocationData("nope", "S3"), "");
        Assert.Equal(("S3", ""), (resolved.StartPoint, resolved.EndPoint));
        Assert.True(main.ResolveLocation(new LocationData(RelativeLocations.Parent), "S1").IsEmpty);

        StoryboardCollection sbs = lesson.Storyboards;
        // A single known id is Complete, a range is Initialized, a relative point is Default and
        // an unknown id is NotAvailable; with no storyboard collection the status is Unknown.
        Assert.Equal(LocationStatusTypes.Complete, main.GetLocationStatus(new LocationData("S1"), "", sbs));
        Assert.Equal(LocationStatusTypes.Initialized, main.GetLocationStatus(new LocationData("S1", "S2"), "", sbs));
        Assert.Equal(LocationStatusTypes.Default, main.GetLocationStatus(new LocationData(RelativeLocations.NextSibling), "S1", sbs));
        Assert.Equal(LocationStatusTypes.NotAvailable, main.GetLocationStatus(new LocationData("nope"), "", sbs));
        Assert.Equal(LocationStatusTypes.Unknown, main.GetLocationStatus(new LocationData("S1"), "", null));
    }

    [Fact]
    public void MapCollections()
    {
        LessonMapCollection maps = Samples.Lesson().Maps;
        Assert.Equal("main", maps.DefaultMap.Name);
        Assert.Equal((1, true, false), (maps.IndexOf("main"), maps.Contains("alt"), maps.Contains("nope")));

        // A location naming alt keeps alt as its map name even though the current map is main.
        LocationData across = maps.ResolveLocation(new LocationData("S1", "", "alt"), "S3", "main");
        Assert.Equal(("S1", "alt"), (across.StartPoint, across.MapName));
        // Naming the default map runs the step in main, where S4 follows S2; without a name it
        // runs in the current map alt, where S1 follows S3.
        Assert.Equal(new[] { "S4" }, maps.GetMapFromLocation(new LocationData(RelativeLocations.NextSibling, "", RelativeLocations.DefaultMap), "S2", "alt").ToArray());
        Assert.Equal(new[] { "S1" }, maps.GetMapFromLocation(new LocationData(RelativeLocations.NextSibling), "S3", "alt").ToArray());
        Assert.Equal(new[] { "S3" }, maps.GetMapFromLocation(new LocationData("S3", "", "gone"), "", "alt").ToArray());

        string xml = maps.ToXmlString();
        Assert.Equal(xml, LessonMapCollection.FromXml(xml).ToXmlString());
        Assert.Equal(xml, LessonMapCollection.FromJson(maps.ToJsonString()).ToXmlString());

        // Removing the default map makes the remaining map the default, and clearing leaves no
        // default.
        maps.Remove("main");
        Assert.Equal("alt", maps.DefaultMapName);
        maps.Clear();
        Assert.Null(maps.DefaultMap);
    }

    [Fact]
    public void MapController()
    {
        Lesson lesson = Samples.Lesson();
        // The controller starts at S4, the last child of S1, which itself holds S5; so NextSibling
        // is null and NextLinear is S5.
        var controller = new LessonMapController(lesson.Maps.DefaultMap, lesson.Storyboards, "S4");

        Assert.Equal("Part", controller.CurrentStoryboard.Title);
        Assert.Equal(("S2", "S2", "S4", "S1", "S5", "S5", "S1"), (controller.PreviousSibling.SBID, controller.FirstSibling.SBID, controller.LastSibling.SBID,
            controller.Parent.SBID, controller.FirstChild.SBID, controller.NextLinear.SBID, controller.TopAncestor.SBID));
        Assert.Equal(("S5", "S2", "S1", "S3"), (controller.LastDescendant.SBID, controller.PreviousLinear.SBID, controller.FirstStoryboard.SBID, controller.LastStoryboard.SBID));
        Assert.Null(controller.NextSibling);
        Assert.Equal((3, 5, 2, 2, "1.2"), (controller.AbsolutePosition, controller.AbsoluteCount, controller.RelativePosition, controller.RelativeCount, controller.RelativePath));

        Storyboard changedTo = null;
        controller.ControllerStoryboardChange += (sender, e) => changedTo = e.Storyboard;
        controller.CurrentStoryboard = lesson.Storyboards["S3"];
        Assert.Equal("S3", changedTo.SBID);
        // Relative moves start from the current storyboard: S3's previous sibling is S1; an
        // unknown id leaves no current storyboard.
        controller.SetCurrent(RelativeLocations.PreviousSibling);
        Assert.Equal("S1", controller.CurrentStoryboard.SBID);
        controller.SetCurrent("nope");
        Assert.Null(controller.CurrentStoryboard);

        // Each item's label attribute is filled from the template. S2 has no title or identifier,
        // so TITLE_OR_SBID falls back to its id and those fields stay empty. The root gets the map
        // name.
        controller.LabelMap("%RELPATH%|%TITLE_OR_SBID%|%TITLE%|%IDENTIFIER%|%SBID%|%ABSPOS%|%ABSCOUNT%|%RELPOS%|%RELCOUNT%");
        LessonMap map = controller.Map;
        Assert.Equal("1|Intro|Intro|I1|S1|1|5|1|2", map.ElementOf("S1").GetAttribute("label"));
        Assert.Equal("1.1|S2|||S2|2|5|1|2", map.ElementOf("S2").GetAttribute("label"));
        Assert.Equal("1.2.1|Deep|Deep||S5|4|5|1|1", map.ElementOf("S5").GetAttribute("label"));
        Assert.Equal("2|End|End||S3|5|5|2|2", map.ElementOf("S3").GetAttribute("label"));
        Assert.Equal("main", map.MapRoot.GetAttribute("label"));
        Assert.Throws<ArgumentException>(() => controller.LabelMap("%SBID%", "sbid"));

        // The comment node inside A is not counted, so B is A's only child and its RELCOUNT is 1.
        LessonMap commented = LessonMap.FromXml("<map name='c'><item sbid='A'><!-- note --><item sbid='B'/></item></map>");
        new LessonMapController(commented, null, "").LabelMap("%RELCOUNT%");
        Assert.Equal("1", commented.ElementOf("B").GetAttribute("label"));
    }
}
