/*
 * Supplies fixed XML for one lesson and one course, which the tests parse. The lesson has five
 * storyboards, S1 to S5, under two maps. Its properties cover strings, ints, bools, floats,
 * colors, locations and a nested property container. S1 also has one child element, and S2 has an
 * empty title.
 */
using Impression.Persistence;

namespace Impression.Tests;

/// <summary>Lesson and course data that the tests build on.</summary>
public static class Samples
{
    // main map: S1 (S2, S4 (S5)), S3; alt map: S3, S1.
    public const string LessonXml =
        "<lesson lessonid='L1' title='Lesson One' identifier='LES1' documentid='D1' classification='Internal'>" +
        "<ppc name='properties'><stringProp name='author'>Ann</stringProp><intProp name='version' value='3'/></ppc>" +
        "<maps default='main'>" +
        "<map name='alt'><item sbid='S3'/><item sbid='S1'/></map>" +
        "<map name='main'><item sbid='S1'><item sbid='S2'/><item sbid='S4'><item sbid='S5'/></item></item><item sbid='S3'/></map>" +
        "</maps><storyboards>" +
        "<storyboard sbid='S1' title='Intro' identifier='I1'><ppc name='properties'><boolProp name='initialized' value='true'/>" +
        "<boolProp name='complete' value='true'/><locationProp name='next' from='S2' to='S3'/>" +
        "<ppcProp name='nested'><ppc name='inner'><locationProp name='back' from='S1'/></ppc></ppcProp></ppc>" +
        "<cec name='children'><ce name='element' id='C1' type='button'><locationProp name='target' from='S3'/></ce></cec></storyboard>" +
        "<storyboard sbid='S2' title=''><ppc name='properties'><boolProp name='initialized' value='true'/><floatProp name='score' value='0.5'/></ppc><cec name='children'/></storyboard>" +
        "<storyboard sbid='S3' title='End'><ppc name='properties'><colorProp name='bg' value='#FF112233'/></ppc><cec name='children'/></storyboard>" +
        "<storyboard sbid='S4' title='Part'><ppc name='properties'/><cec name='children'/></storyboard>" +
        "<storyboard sbid='S5' title='Deep'><ppc name='properties'/><cec name='children'/></storyboard>" +
        "</storyboards></lesson>";

    /// <summary>
    /// Calls FromXml on every use instead of keeping one parsed Lesson in a field.
    /// </summary>
    public static Lesson Lesson() => Persistence.Lesson.FromXml(LessonXml);

    /// <summary>
    /// The course map nests L2 under L1 and puts L3 at the top level. L4 has a description but no
    /// map item. The three lesson types differ, so there are cases for descriptions inside and
    /// outside the map.
    /// </summary>
    public const string CourseXml =
        "<courseDescription title='Course' identifier='C1'>" +
        "<ppc name='properties'><stringProp name='owner'>Bo</stringProp></ppc>" +
        "<courseMap name='course'><item lessonid='L1'><item lessonid='L2'/></item><item lessonid='L3'/></courseMap>" +
        "<lessonDescriptions>" +
        "<lessonDescription lessonid='L1' title='One' lessonType='lesson'><ppc name='properties'/></lessonDescription>" +
        "<lessonDescription lessonid='L2' title='Two' lessonType='group'><ppc name='properties'/></lessonDescription>" +
        "<lessonDescription lessonid='L3' title='Three' lessonType='content database'><ppc name='properties'/></lessonDescription>" +
        "<lessonDescription lessonid='L4' title='Loose' lessonType='lesson'><ppc name='properties'/></lessonDescription>" +
        "</lessonDescriptions>" +
        "<ppc name='ProjectProperties'><intProp name='width' value='1024'/></ppc>" +
        "</courseDescription>";
}
