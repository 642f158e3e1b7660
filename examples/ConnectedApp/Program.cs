// A connected application, started as the host starts it: <port> <instance id> on its command line.
using System.Xml;
using Impression.Connect;
using Impression.Persistence;

var connector = new ClientConnector();
// Commands sent before Initialize answer empty results, so it must come before any request.
connector.Initialize();

CoreInformation core = connector.GetCoreInformation();
Console.WriteLine($"User: {core.ContentDB.CurrentUser}, content database: {core.ContentDB.Title}");

CourseDescription course = connector.GetCourseDescription();
Console.WriteLine($"Course {course.Title}:");
foreach (string lessonId in course.LessonDescriptions.ToLessonIDArray(course.Map))
    Console.WriteLine($"  {lessonId}: {course.LessonDescriptions[lessonId].Title}");

Lesson lesson = connector.GetSelectedLesson();
Console.WriteLine($"Selected lesson {lesson.Title}, map {lesson.Maps.DefaultMapName}:");
var controller = new LessonMapController(lesson.Maps.DefaultMap, lesson.Storyboards, "");
controller.LabelMap("%RELPATH% %TITLE_OR_SBID%");
// Each item is indented two spaces per level below the first. A relative path of 1.2.3 splits into
// three parts and gives four spaces.
foreach (XmlElement item in lesson.Maps.DefaultMap.MapRoot.SelectNodes(".//item"))
    Console.WriteLine("  " + new string(' ', 2 * (lesson.Maps.DefaultMap.RelativePathOf(item).Split('.').Length - 1)) + item.GetAttribute("label"));

var shutdown = new ManualResetEventSlim();
// All handlers are attached before Subscribe, so a notification arriving right after subscribing
// already has its handler.
connector.ActiveLessonChanged += (s, e) => Console.WriteLine($"Active lesson: {e.LessonID}, storyboard {e.SBID}");
connector.LessonUpdated += (s, e) => Console.WriteLine($"Lesson updated: {e.LessonID}");
connector.ActiveStoryboardChanged += (s, e) => Console.WriteLine($"Active storyboard: {e.SBID}");
connector.StoryboardUpdated += (s, e) => Console.WriteLine($"Storyboard updated: {e.SBID}");
connector.PropertyFocusChanged += (s, e) => Console.WriteLine($"Focus in {e.LessonID}/{e.SBID}: {e.PropertyName} {(e.HasFocus ? "gained" : "lost")}");
connector.Shutdown += (s, e) => { Console.WriteLine("Host shut down."); shutdown.Set(); };
connector.Subscribe();
Console.WriteLine("Waiting for notifications...");
// Blocks the main thread until the Shutdown handler sets the event; only then does the program
// finish.
shutdown.Wait();
