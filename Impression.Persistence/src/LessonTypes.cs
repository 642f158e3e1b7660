/*
 * Five kinds, from Unknown and Invalid to Database, Group and Lesson.
 */
namespace Impression.Persistence
{
	public enum LessonTypes
	{
		Unknown,
		Invalid,
		Database,
		Group,
		Lesson
	}
}
