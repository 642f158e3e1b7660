/*
 * Round-trips the sample lesson through XML and JSON. It checks how JSON missing a required part,
 * or holding an unreadable property, is refused or reported. It also checks that Clone copies
 * deeply, while Duplicate gives fresh lesson, document and storyboard ids and rewrites references
 * to them.
 */
using Impression.Persistence;
using Xunit;

namespace Impression.Tests;

public class LessonTests
{
    [Fact]
    public void LessonToAndFromXml()
    {
        // true keeps the document id; without it the reread id differs, so the final text
        // comparison relies on this.
        string xml = Samples.Lesson().ToXmlString(true);
        Lesson back = Lesson.FromXml(xml);

        Assert.Equal(("L1", "Lesson One", "LES1", "D1", "Internal"), (back.LessonID, back.Title, back.Identifier, back.DocumentID, back.Classification));
        Assert.Equal("Ann", back.Properties.GetString("author", ""));
        // main is the default even though alt comes first, so the default is held by name, not by
        // position.
        Assert.Equal(new[] { "alt", "main" }, new[] { back.Maps[0].Name, back.Maps[1].Name });
        Assert.Equal("main", back.Maps.DefaultMapName);
        // Map order follows the tree, putting S3 after all of S1's descendants, while the
        // storyboard collection lists S1 to S5.
        Assert.Equal(new[] { "S1", "S2", "S4", "S5", "S3" }, back.Maps["main"].ToArray());
        Assert.Equal(new[] { "S1", "S2", "S3", "S4", "S5" }, back.Storyboards.ToSBIDArray());
        Storyboard s1 = back.Storyboards["S1"];
        Assert.Equal(("Intro", "I1"), (s1.Title, s1.Identifier));
        Assert.Equal("S3", s1.Properties.GetLocation("next", null).EndPoint);
        Assert.Equal("S3", s1.Children[0].GetLocation("target", null).StartPoint);
        Assert.Equal(xml, back.ToXmlString(true));
    }

    [Fact]
    public void ToXmlStringGivesANewDocumentIdUnlessAskedToKeepIt()
    {
        Lesson lesson = Samples.Lesson();
        // Without true the reread document id differs from D1; a root other than lesson is
        // rejected.
        Assert.NotEqual("D1", Lesson.FromXml(lesson.ToXmlString()).DocumentID);
        Assert.Throws<ArgumentException>(() => Lesson.FromXml("<course/>"));
    }

    [Fact]
    public void LessonToAndFromJson()
    {
        Lesson lesson = Samples.Lesson();
        // The 250 ms part and the UTC kind let the test see that JSON keeps both milliseconds and
        // Kind.
        var when = new DateTime(2024, 3, 5, 14, 7, 9, 250, DateTimeKind.Utc);
        lesson.Properties.SetDate("when", when);
        string json = lesson.ToJsonString(true, true);

        Lesson back = Lesson.FromJson(json);
        // Comparing the XML of the original and the reread lesson checks that JSON carries all
        // that XML does.
        Assert.Equal(lesson.ToXmlString(true), back.ToXmlString(true));
        Assert.Equal((when, DateTimeKind.Utc), (back.Properties.GetDate("when", default), back.Properties.GetDate("when", default).Kind));

        Assert.True(Lesson.TryFromJson(json, out Lesson tried, out List<string> issues));
        Assert.Empty(issues);
        Assert.Equal(lesson.ToXmlString(true), tried.ToXmlString(true));
    }

    [Fact]
    public void JsonWithoutARequiredPartIsRefused()
    {
        // FromJson throws with the missing field named in quotes; TryFromJson instead returns
        // false, a null lesson and one message per problem.
        var noId = Assert.Throws<FormatException>(() => Lesson.FromJson("{\"maps\":{},\"storyboards\":[]}"));
        Assert.Contains("'lessonid'", noId.Message);
        Assert.Throws<ArgumentException>(() => Lesson.FromJson(" "));

        Assert.False(Lesson.TryFromJson("{\"lessonid\":\"L\",\"storyboards\":[]}", out Lesson lesson, out List<string> issues));
        Assert.Null(lesson);
        Assert.Equal("Lesson JSON missing required object field 'maps'.", Assert.Single(issues));

        Assert.False(Lesson.TryFromJson("{\"lessonid\":\"L\",\"maps\":{}}", out _, out issues));
        Assert.Equal("Lesson JSON missing required array field 'storyboards'.", Assert.Single(issues));

        Assert.False(Lesson.TryFromJson("{not json", out _, out issues));
        Assert.StartsWith("Lesson JSON parse failed", Assert.Single(issues));
    }

    [Fact]
    public void AStoryboardPartThatFailsIsReportedAndTheRestIsRead()
    {
        // An int property whose value is x cannot be read, so only that storyboard's properties
        // part fails.
        string json = "{\"lessonid\":\"L\",\"maps\":{},\"storyboards\":[{\"sbid\":\"S\",\"title\":\"T\"," +
                      "\"properties\":{\"props\":{\"n\":{\"type\":\"int\",\"value\":\"x\"}}}}]}";

        // The read still succeeds: the issue path starts at lesson.storyboards, the storyboard
        // keeps its title, and its properties come back empty.
        Assert.True(Lesson.TryFromJson(json, out Lesson lesson, out List<string> issues));
        Assert.StartsWith("lesson.storyboards", Assert.Single(issues));
        Assert.Equal("T", lesson.Storyboards["S"].Title);
        Assert.Equal(0, lesson.Storyboards["S"].Properties.Length);
    }

    [Fact]
    public void CloneDuplicateAndToLessonDescription()
    {
        Lesson lesson = Samples.Lesson();

        Lesson clone = (Lesson)lesson.Clone();
        Assert.Equal(lesson.ToXmlString(true), clone.ToXmlString(true));
        // Changing the clone's storyboard leaves the original's unchanged, so Clone copies
        // storyboards rather than sharing them.
        clone.Storyboards["S1"].Title = "Changed";
        Assert.Equal("Intro", lesson.Storyboards["S1"].Title);

        Lesson dup = lesson.Duplicate();
        Assert.NotEqual(lesson.LessonID, dup.LessonID);
        Assert.NotEqual(lesson.DocumentID, dup.DocumentID);
        // Duplicate gives every storyboard a new id, and the maps refer only to those new ids.
        Assert.Empty(dup.Storyboards.ToSBIDArray().Intersect(lesson.Storyboards.ToSBIDArray()));
        foreach (LessonMap map in dup.Maps)
            Assert.All(map.ToArray(), sbid => Assert.True(dup.Storyboards.Contains(sbid)));

        // Ids are regenerated, so storyboards are found by title; the one with an empty title is
        // the copy of S2.
        string IdOf(string title) => dup.Storyboards.Single(sb => sb.Title == title).SBID;
        LessonMap main = dup.Maps["main"];
        Assert.Equal(IdOf("Intro"), main.FirstSBID());
        Assert.Equal(IdOf("Deep"), main.LastDescendantOf(IdOf("Intro")));
        Assert.Equal(new[] { IdOf("End"), IdOf("Intro") }, dup.Maps["alt"].ToArray());

        Storyboard intro = dup.Storyboards[IdOf("Intro")];
        // Locations in properties, in a nested collection and in child elements are rewritten to
        // the new ids, while the original's reference to S3 stays.
        Assert.Equal(IdOf(""), intro.Properties.GetLocation("next", null).StartPoint);
        Assert.Equal(IdOf("End"), intro.Properties.GetLocation("next", null).EndPoint);
        Assert.Equal(IdOf("Intro"), intro.Properties.GetPPC("nested", null).GetLocation("back", null).StartPoint);
        Assert.Equal(IdOf("End"), intro.Children[0].GetLocation("target", null).StartPoint);
        Assert.Equal("S3", lesson.Storyboards["S1"].Children[0].GetLocation("target", null).StartPoint);

        // The description copies the lesson's title, identifier, id, classification and
        // properties, with type Lesson.
        LessonDescription description = lesson.ToLessonDescription();
        Assert.Equal(("Lesson One", "LES1", "L1", LessonTypes.Lesson, "Internal"),
            (description.Title, description.Identifier, description.LessonID, description.LessonType, description.Classification));
        Assert.Equal("Ann", description.Properties.GetString("author", ""));
    }
}
