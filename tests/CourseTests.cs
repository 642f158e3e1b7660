/*
 * Reads the sample course from XML and checks that writing and rereading gives identical text. It
 * then checks the lesson types and the course map's tree queries, and finally edits the map.
 */
using Impression.Persistence;
using Xunit;

namespace Impression.Tests;

public class CourseTests
{
    [Fact]
    public void CourseDescriptionAndCourseMap()
    {
        CourseDescription course = CourseDescription.FromXml(Samples.CourseXml);
        string xml = course.ToXmlString();
        CourseDescription back = CourseDescription.FromXml(xml);

        Assert.Equal(xml, back.ToXmlString());
        Assert.Equal(("Course", "C1", "Bo", 1024), (back.Title, back.Identifier, back.Properties.GetString("owner", ""), back.ProjectProperties.GetInt("width", 0)));
        LessonDescriptionCollection descriptions = back.LessonDescriptions;
        Assert.Equal((LessonTypes.Lesson, LessonTypes.Group, LessonTypes.Database), (descriptions["L1"].LessonType, descriptions["L2"].LessonType, descriptions["L3"].LessonType));

        CourseMap map = back.Map;
        LessonDescription one = descriptions["L1"];
        // A Lesson built here with id L2 is passed to map queries, which answer for it as they
        // would for the description with that id.
        var two = new Lesson("Two", "", "L2", "D2", false);
        Assert.Equal(("L2", "L1", "L3", "L1"), (map.FirstChildOf(one), map.ParentOf(two), map.NextLinearOf(two), map.PreviousLinearOf("L2")));
        Assert.Equal((1, 2, "1.1"), (map.IndentLevelOf(one), map.IndentLevelOf(two), map.RelativePathOf(two)));
        Assert.True(map.IsAncestorOf(one, two) && map.IsDescendantOf(two, one) && map.Contains(two));
        Assert.Equal(new[] { "One", "Two", "Three" }, map.ToArray(descriptions).Select(d => d.Title));
        // With the map, lessons it lacks (L4) follow the mapped ones; passing false leaves them
        // out, and an empty map yields all four.
        Assert.Equal(new[] { "L1", "L2", "L3", "L4" }, descriptions.ToLessonIDArray(map));
        Assert.Equal(new[] { "L1", "L2", "L3" }, descriptions.ToLessonIDArray(map, false));
        Assert.Equal(new[] { "L1", "L2", "L3", "L4" }, descriptions.ToLessonIDArray(new CourseMap("new")));
        Assert.Contains("lessonType=\"content database\"", xml);

        map.AppendChild("L3", descriptions["L4"]);
        // Removing L1 keeps its child L2, now at top level, so L3 becomes second and L4 under it
        // has path 2.1.
        map.Remove(one);
        Assert.Equal(new[] { "L2", "L3", "L4" }, map.ToArray());
        Assert.Equal("2.1", map.RelativePathOf("L4"));
    }
}
