/*
 * Round-trips storyboard S1 through XML and JSON, then tests the storyboard collection's lookup,
 * replacement, map ordering and cloning.
 */
using Impression.Persistence;
using Xunit;

namespace Impression.Tests;

public class StoryboardTests
{
    [Fact]
    public void StoryboardAndStoryboardCollection()
    {
        Lesson lesson = Samples.Lesson();
        Storyboard sb = lesson.Storyboards["S1"];
        string xml = sb.ToXmlString(true);

        Assert.Equal(xml, Storyboard.FromXml(xml).ToXmlString(true));
        Assert.Equal(xml, Storyboard.FromJson(sb.ToJson(true), null, "sb").ToXmlString(true));
        Assert.Throws<ArgumentException>(() => Storyboard.FromXml("<lesson/>"));

        StoryboardCollection storyboards = lesson.Storyboards;
        Assert.Null(storyboards[""]);
        Assert.Null(storyboards["nope"]);
        // S2 already exists, so the count stays at five.
        storyboards.Add(new Storyboard { SBID = "S2", Title = "Replaced" });
        Assert.Equal("Replaced", storyboards["S2"].Title);
        Assert.Equal(5, storyboards.Count());

        LessonMap alt = lesson.Maps["alt"];
        // The alt map lists only S3 and S1. By default the unlisted S2, S4 and S5 are appended,
        // and passing false drops them.
        Assert.Equal(new[] { "S3", "S1", "S2", "S4", "S5" }, storyboards.ToSBIDArray(alt));
        Assert.Equal(new[] { "S3", "S1" }, storyboards.ToSBIDArray(alt, false));

        // The deep clone copies S1 into an equal but distinct object, while the shallow clone
        // shares it.
        StoryboardCollection deep = storyboards.Clone(true), shallow = storyboards.Clone(false);
        Assert.NotSame(sb, deep["S1"]);
        Assert.Equal(xml, deep["S1"].ToXmlString(true));
        Assert.Same(sb, shallow["S1"]);
    }
}
