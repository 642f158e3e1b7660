using System.Collections.Concurrent;
using Impression.Connect;
using Impression.Persistence;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Impression.Tests;

public class ConnectTests
{
    /// <summary>
    /// The array mirrors a command line headed by the program name. The asserts show the port taken
    /// from index 1 and the instance id from index 2, and an array without an instance id throws
    /// ArgumentException. Initialized has already fired when Initialize returns.
    /// </summary>
    [Fact]
    public void Connect()
    {
        using var c = new Connected();
        var client = new ClientConnector();
        bool raised = false;
        client.Initialized += (s, e) => raised = true;
        client.Initialize(new[] { "app", c.Port.ToString(), c.Host.InstanceId, "42" });

        Assert.True(raised && client.Ready);
        Assert.Equal((c.Port, c.Host.InstanceId), (client.Port, client.InstanceId));
        Assert.Equal("L1", client.GetCoreInformation().SelectedLesson.LessonId);
        Assert.Throws<ArgumentException>(() => new ClientConnector().Initialize(new[] { "app", "1" }));
    }

    /// <summary>
    /// Without Initialize, no request reaches a host. Commands answer empty values, a null lesson
    /// id or "", instead of throwing.
    /// </summary>
    [Fact]
    public void BeforeInitializeCommandsAnswerEmpty()
    {
        var client = new ClientConnector();
        Assert.Null(client.GetLessonInfo("L1").LessonId);
        Assert.Equal("", client.NewSBIdentifier("L1"));
    }

    /// <summary>
    /// Expected values come from the sample host data. The selected lesson is the first lesson in
    /// course map order that exists, and its SBID is the first SBID of its default map.
    /// </summary>
    [Fact]
    public void HostInformation()
    {
        using var c = new Connected();
        CoreInformation core = c.Client.GetCoreInformation();
        Assert.Equal(("ann", true, "Content", true), (core.Environment.Username, core.ConnectorDB.Valid, core.ContentDB.Title, core.ContentDB.SupportsTalk));
        Assert.Equal((c.Host.InstanceId, "app-1"), (core.Application.InstanceId, core.Application.ApplicationId));
        Assert.Equal(("L1", true, "S1"), (core.SelectedLesson.LessonId, core.SelectedLesson.Exists, core.SelectedLesson.Sbid));
        Assert.Equal("L1", core.ActiveLesson.LessonId);

        AppInformation app = c.Client.GetAppInformation();
        Assert.Equal(("Test app", true, c.Host.InstanceId), (app.Caption, app.KeepApplicationOpen, app.InstanceId));
        Assert.Equal(new[] { "ann:edit", "bo:read" }, c.Client.GetUsers().Select(u => u.Username + ":" + u.Rights));
    }

    /// <summary>
    /// Both sides are rendered by ToXmlString, so the formatting of the sample file does not affect
    /// the comparison.
    /// </summary>
    [Fact]
    public void Course()
    {
        using var c = new Connected();
        Assert.Equal(CourseDescription.FromXml(Samples.CourseXml).ToXmlString(), c.Client.GetCourseDescription().ToXmlString());
        Assert.Equal(1024, c.Client.GetProjectProperties().GetInt("width", 0));
    }

    [Fact]
    public void ReadLessons()
    {
        using var c = new Connected();
        ClientConnector client = c.Client;
        LessonInformation info = client.GetLessonInfo("L1");
        // The host reports both lock flags as false. An unknown lesson id gives Exists false
        // rather than an error, unlike GetLesson.
        Assert.Equal(("L1", true, "S1", false, false), (info.LessonId, info.Exists, info.Sbid, info.HasReadLock, info.HasWriteLock));
        Assert.False(client.GetLessonInfo("nope").Exists);
        Assert.Equal("One", client.GetLessonDescription("L1").Title);
        Assert.Equal(Samples.Lesson().ToXmlString(true), client.GetLesson("L1").ToXmlString(true));
        Assert.Equal(("L1", "Lesson One"), (client.GetSelectedLessonInfo().LessonId, client.GetSelectedLesson().Title));
        Assert.Equal(("L1", "Lesson One", "S1"), (client.GetActiveLessonInfo().LessonId, client.GetActiveLesson().Title, client.GetActiveSBID()));

        // select changes only the selected lesson and open only the active one. The active SBID
        // becomes the one the host remembers for L2, here T1.
        c.Host.Command("select L2");
        c.Host.Command("open L2");
        Assert.Equal(("Two", "Two", "T1"), (client.GetSelectedLesson().Title, client.GetActiveLesson().Title, client.GetActiveSBID()));
    }

    [Fact]
    public void SaveALesson()
    {
        using var c = new Connected();
        Lesson lesson = c.Client.GetLesson("L1");
        lesson.Title = "Renamed";
        // Text with non-ASCII characters, stored Base64-encoded, must come back unchanged after
        // the trip to the host and back.
        lesson.Storyboards["S3"].Properties.SetString("note", "café ✓", EncodingTypes.Base64);
        c.Client.UpdateLesson(lesson);

        Lesson back = c.Client.GetLesson("L1");
        Assert.Equal("Renamed", back.Title);
        Assert.Equal("café ✓", back.Storyboards["S3"].Properties.GetString("note", ""));
    }

    [Fact]
    public void Storyboards()
    {
        using var c = new Connected();
        ClientConnector client = c.Client;
        Lesson lesson = client.GetLesson("L1");
        Storyboard sb = client.GetStoryboard("L1", "S1");
        Assert.Equal(lesson.Storyboards["S1"].ToXmlString(true), sb.ToXmlString(true));

        // Three UpdateStoryboard forms are used: a lesson id with a storyboard, a lesson with one
        // of its SBIDs, and a lesson with a new storyboard. The host stores storyboards by SBID,
        // so the new one is added.
        sb.Title = "First";
        client.UpdateStoryboard("L1", sb);
        lesson.Storyboards["S2"].Title = "Second";
        client.UpdateStoryboard(lesson, "S2");
        // The host draws GUIDs until one is free in its own copy of L1, so the older local copy
        // lacks it too.
        string sbid = client.NewSBIdentifier("L1");
        Assert.True(Guid.TryParse(sbid, out _));
        Assert.False(lesson.Storyboards.Contains(sbid));
        client.UpdateStoryboard(lesson, new Storyboard { SBID = sbid, Title = "Added" });
        Assert.Equal(("First", "Second", "Added"), (client.GetStoryboard("L1", "S1").Title, client.GetStoryboard("L1", "S2").Title, client.GetStoryboard("L1", sbid).Title));

        client.SelectStoryboard(lesson.Storyboards["S3"]);
        Assert.Equal("S3", client.GetActiveSBID());

        // Reads the bitmap width at offset 18 of the BMP header. The host raises a scale of 0 to
        // 1, so it gives 160 like scale 1, while scale 2 gives 320.
        int Width(int scale) => BitConverter.ToInt32(Convert.FromBase64String(client.GetCanvasImage("L1", "S1", scale)), 18);
        Assert.Equal((160, 320, 160), (Width(1), Width(2), Width(0)));
    }

    [Fact]
    public void NotificationsReachTheirHandlersUntilShutdown()
    {
        using var c = new Connected();
        ClientConnector client = c.Client;
        var seen = new BlockingCollection<string>();
        client.LessonUpdated += (s, e) => seen.Add("lesson " + e.LessonID);
        client.StoryboardUpdated += (s, e) => seen.Add("storyboard " + e.SBID);
        client.ActiveStoryboardChanged += (s, e) => seen.Add("active storyboard " + e.SBID);
        client.ActiveLessonChanged += (s, e) => seen.Add($"active lesson {e.LessonID} {e.SBID}");
        client.PropertyFocusChanged += (s, e) => seen.Add($"focus {e.LessonID} {e.SBID} {e.HasFocus} {e.PropertyName}");
        client.Shutdown += (s, e) => seen.Add("shutdown");
        // Handlers are attached before Subscribe, so none of the six notifications can be missed.
        Assert.True(client.Subscribe());

        Lesson lesson = client.GetLesson("L1");
        client.UpdateLesson(lesson);
        client.UpdateStoryboard(lesson, "S2");
        client.SelectStoryboard("S2");
        c.Host.Command("open L2");
        c.Host.Command("focus L1 S1 {\"hasFocus\":true,\"propertyName\":\"title\"}");
        c.Host.Command("quit");

        // The host queues notifications first in, first out, so they arrive in the order of the
        // actions above. Each take waits up to 10 seconds, and "nothing" marks a missing one in
        // the failure message.
        Assert.Equal(new[] { "lesson L1", "storyboard S2", "active storyboard S2", "active lesson L2 T1", "focus L1 S1 True title", "shutdown" },
            Enumerable.Range(0, 6).Select(_ => seen.TryTake(out string s, 10000) ? s : "nothing"));
        // After shutdown the client is neither ready nor subscribed, and requests answer empty
        // again as before Initialize.
        Assert.True(client.CloseReceived);
        Assert.False(client.Ready || client.Subscribed);
        Assert.Null(client.GetLessonInfo("L1").LessonId);
    }

    [Fact]
    public void UnsubscribeEndsThePoll()
    {
        using var c = new Connected();
        var seen = new BlockingCollection<string>();
        c.Client.ActiveLessonChanged += (s, e) => seen.Add(e.LessonID);
        c.Client.Subscribe();
        // Gives the poll time to reach the host, so Unsubscribe has an outstanding poll to end.
        Thread.Sleep(300);
        c.Client.Unsubscribe();

        c.Host.Command("open L2");
        // A full second is allowed, and still no notification may reach the handler.
        Assert.False(seen.TryTake(out _, 1000));
        Assert.False(c.Client.Subscribed);
    }

    [Fact]
    public void TalkPosts()
    {
        using var c = new Connected();
        ClientConnector client = c.Client;
        TalkPost post = client.AddPost();
        Assert.Equal("app-1", post.ApplicationId);
        (post.LessonId, post.Sbid) = ("L1", "S1");
        post.Data["text"] = "first";
        client.UpdatePost(post);
        TalkPost other = client.AddPost();
        other.LessonId = "L1";
        client.UpdatePost(other);
        client.AddPost();

        TalkPost stale = client.GetPost(post.PostId);
        Assert.Equal(("first", "S1"), ((string)stale.Data["text"], stale.Sbid));
        post.Data["text"] = "second";
        // This update succeeds only if the first UpdatePost copied the returned revision into
        // post, because the host refuses a revision that differs from the stored one.
        client.UpdatePost(post);
        stale.Data["text"] = "late";
        // stale still holds the revision from before the last update, so it is refused with 409
        // and the stored post comes back as ResultObject. Passing true then overwrites regardless.
        var refused = Assert.Throws<ConnectorException>(() => client.UpdatePost(stale));
        Assert.Equal(409, refused.Code);
        Assert.Equal("second", (string)((TalkPost)refused.ResultObject).Data["text"]);
        client.UpdatePost(stale, true);
        Assert.Equal("late", (string)client.GetPost(post.PostId).Data["text"]);

        // Three posts exist; two have lesson L1, and only one of those also has SBID S1.
        Assert.Equal((3, 2, 1), (client.GetPosts().Count, client.GetPosts("L1").Count, client.GetPosts("L1", "S1").Count));
        client.DeletePost(post);
        Assert.Equal(404, Assert.Throws<ConnectorException>(() => client.GetPost(post.PostId)).Code);
    }

    [Fact]
    public void TalkComments()
    {
        using var c = new Connected();
        ClientConnector client = c.Client;
        TalkPost post = client.AddPost();
        TalkComment comment = client.AddComment(post.PostId);
        Assert.Equal(post.PostId, comment.PostId);
        comment.Data["text"] = "hi";
        client.UpdateComment(comment);
        client.AddComment(post.PostId);
        client.AddComment(client.AddPost().PostId);

        TalkComment stale = client.GetComment(comment.CommentId);
        Assert.Equal("hi", (string)stale.Data["text"]);
        // Two comments belong to post; the third was added to another post and is not counted.
        Assert.Equal(2, client.GetComments(post.PostId).Count);
        client.UpdateComment(comment);
        // The second update of comment succeeds only with the revision the first returned, and it
        // leaves stale out of date, hence 409.
        Assert.Equal(409, Assert.Throws<ConnectorException>(() => client.UpdateComment(stale)).Code);
        client.DeleteComment(comment);
        Assert.Single(client.GetComments(post.PostId));
        Assert.Equal(404, Assert.Throws<ConnectorException>(() => client.AddComment("nope")).Code);
    }

    [Fact]
    public void TalkConfigurations()
    {
        using var c = new Connected();
        ClientConnector client = c.Client;
        TalkConfiguration configuration = client.NewConfiguration();
        // This first update can only succeed if the id is the empty GUID, which the host replaces
        // with a new one. The assert shows the new id is carried back into configuration.
        client.UpdateConfiguration(configuration);
        Assert.NotEqual(Guid.Empty, Guid.Parse(configuration.ConfigurationId));

        configuration.Data["tags"] = new JArray("a", "b");
        client.UpdateConfiguration(configuration);
        Assert.Equal(new[] { "a", "b" }, client.GetConfiguration(configuration.ConfigurationId).Data["tags"].Values<string>());
        Assert.Equal(new[] { configuration.ConfigurationId }, client.GetConfigurationIdList());
        client.DeleteConfiguration(configuration);
        Assert.Empty(client.GetConfigurationIdList());
        Assert.Equal(404, Assert.Throws<ConnectorException>(() => client.GetConfiguration(configuration.ConfigurationId)).Code);
    }

    [Fact]
    public void Errors()
    {
        using var c = new Connected();
        // A host error keeps its HTTP status as Code and the response body as ResponseText, which
        // names the missing id.
        var notFound = Assert.Throws<ConnectorException>(() => c.Client.GetLesson("nope"));
        Assert.Equal(404, notFound.Code);
        Assert.Contains("nope", notFound.ResponseText);

        c.Host.Dispose();
        // Once the host has stopped listening, the failed connection is reported as Code -1.
        Assert.Equal(-1, Assert.Throws<ConnectorException>(() => c.Client.GetLesson("L1")).Code);
    }
}

/// <summary>
/// A separate class, because xUnit by default runs the tests of one class one after another and
/// different classes in parallel. This keeps the other tests from waiting behind the 101-second
/// delay.
/// </summary>
public class SilenceTests
{
    [Fact]
    public async Task ANotificationAfterMoreThan100SecondsOfSilenceArrives()
    {
        using var c = new Connected();
        var seen = new BlockingCollection<string>();
        c.Client.ActiveLessonChanged += (s, e) => seen.Add(e.LessonID);
        c.Client.Subscribe();

        await Task.Delay(TimeSpan.FromSeconds(101));
        c.Host.Command("open L2");
        Assert.True(seen.TryTake(out string lessonId, 10000));
        Assert.Equal("L2", lessonId);
    }
}
