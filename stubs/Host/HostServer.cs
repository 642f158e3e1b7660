// Stand-in for the authoring application (the host) that launches a connected application and
// answers its ClientConnector over HTTP on localhost. It is not that program: it keeps the data of
// one folder in memory, answers the commands the client sends from it, and turns the host user's
// actions, typed as commands, into notifications. It renders nothing.
using System.Buffers.Binary;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Xml;
using Impression.Persistence;
using Newtonsoft.Json.Linq;

namespace Impression.Host;

public sealed class HostServer : IDisposable
{
    readonly HttpListener listener = new();
    readonly object sync = new();
    readonly JObject hostData;
    readonly CourseDescription course = new();
    readonly Dictionary<string, Lesson> lessons = new();
    readonly Dictionary<string, string> activeSbids = new();
    readonly Dictionary<string, JObject> posts = new(), comments = new(), configurations = new();
    readonly Queue<string> events = new();
    readonly SemaphoreSlim eventCount = new(0);
    CancellationTokenSource waitingSubscriber = new();
    string selectedLessonId, activeLessonId;

    public string InstanceId { get; } = Guid.NewGuid().ToString("D");

    /// <summary>Set once the shutdown notification has been handed to the subscriber.</summary>
    public ManualResetEventSlim ShutdownDelivered { get; } = new();

    /// <summary>
    /// Reads host.json (environment, connectordb, contentdb, application, users), course.xml and
    /// every lesson XML file of the folder, then listens on http://localhost:port/.
    /// </summary>
    public HostServer(int port, string dataFolder)
    {
        hostData = JObject.Parse(File.ReadAllText(Path.Combine(dataFolder, "host.json")));
        foreach (string file in Directory.GetFiles(dataFolder, "*.xml").Order())
        {
            var doc = new XmlDocument();
            doc.Load(file);
            if (doc.DocumentElement.Name == "courseDescription")
                course = CourseDescription.FromXml(doc.DocumentElement);
            else if (doc.DocumentElement.Name == "lesson")
                Store(Lesson.FromXml(doc.DocumentElement));
        }
        selectedLessonId = activeLessonId = course.LessonDescriptions.ToLessonIDArray(course.Map)
            .Concat(lessons.Keys).FirstOrDefault(lessons.ContainsKey) ?? "";

        listener.Prefixes.Add($"http://localhost:{port}/");
        listener.Start();
        _ = Task.Run(Listen);
    }

    public void Dispose()
    {
        listener.Close();
    }

    /// <summary>The host user's actions: open, select, focus and quit.</summary>
    public string Command(string line)
    {
        string[] words = line.Trim().Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
        lock (sync)
        {
            switch (words.FirstOrDefault())
            {
                case "open" when words.Length == 2 && lessons.ContainsKey(words[1]):
                    activeLessonId = words[1];
                    Raise(new JObject { ["type"] = "activelessonchanged", ["lessonid"] = activeLessonId, ["sbid"] = activeSbids[activeLessonId], ["mediaid"] = "" });
                    return "opened " + activeLessonId;
                case "select" when words.Length == 2 && lessons.ContainsKey(words[1]):
                    selectedLessonId = words[1];
                    return "selected " + selectedLessonId;
                case "focus" when words.Length == 4:
                    Raise(new JObject { ["type"] = "propertyfocuschanged", ["lessonid"] = words[1], ["sbid"] = words[2], ["focus"] = words[3] });
                    return "focus sent";
                case "quit":
                    events.Enqueue("shutdown");
                    eventCount.Release();
                    return "shutting down";
                default:
                    return "unknown command or lesson: " + line;
            }
        }
    }

    void Store(Lesson lesson)
    {
        lessons[lesson.LessonID] = lesson;
        if (!activeSbids.TryGetValue(lesson.LessonID, out string sbid) || !lesson.Storyboards.Contains(sbid))
            activeSbids[lesson.LessonID] = lesson.Maps.DefaultMap?.FirstSBID() ?? "";
    }

    void Raise(JObject notification)
    {
        events.Enqueue(notification.ToString(Newtonsoft.Json.Formatting.None));
        eventCount.Release();
    }

    async Task Listen()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch { return; }
            _ = Task.Run(() => Serve(context));
        }
    }

    async Task Serve(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string command = request.Url.AbsolutePath.Trim('/'), body = "", text;
        int status = 200;
        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            body = await reader.ReadToEndAsync();
        try
        {
            if (command == "subscribe")
            {
                text = await NextEvent();
            }
            else
            {
                lock (sync) text = Answer(command, request.QueryString, body);
            }
        }
        catch (OperationCanceledException)
        {
            context.Response.Abort();
            return;
        }
        catch (HostError e)
        {
            (status, text) = (e.Status, e.Message);
        }
        catch (Exception e) when (e is XmlException or Newtonsoft.Json.JsonException or ArgumentException)
        {
            (status, text) = (400, e.Message);
        }

        try
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
            if (text == "shutdown")
                ShutdownDelivered.Set();
        }
        catch (HttpListenerException) { }
    }

    /// <summary>Holds the long poll until a notification waits; a newer poll replaces this one.</summary>
    async Task<string> NextEvent()
    {
        CancellationToken token;
        lock (sync)
        {
            waitingSubscriber.Cancel();
            waitingSubscriber = new CancellationTokenSource();
            token = waitingSubscriber.Token;
        }
        await eventCount.WaitAsync(token);
        lock (sync) return events.Dequeue();
    }

    string Answer(string command, NameValueCollection query, string body)
    {
        string lessonId = query["lessonid"], sbid = query["sbid"];
        switch (command)
        {
            case "getCoreInfo":
                return new JObject
                {
                    ["environment"] = hostData["environment"]?.DeepClone(),
                    ["connectordb"] = hostData["connectordb"]?.DeepClone(),
                    ["contentdb"] = hostData["contentdb"]?.DeepClone(),
                    ["application"] = Application(),
                    ["activelesson"] = Info(activeLessonId)
                }.ToString();
            case "getApplicationInfo":
                return Application().ToString();
            case "getUsers":
                return (hostData["users"] ?? new JObject()).ToString();
            case "getCourseDescription":
                return course.ToXmlString();
            case "getProjectProperties":
                return (course.ProjectProperties ?? new PersistedPropertiesCollection("ProjectProperties")).ToXmlString();
            case "getLessonInfo":
                return Info(lessonId).ToString();
            case "getActiveLessonInfo":
                return Info(activeLessonId).ToString();
            case "getLessonDescription":
                return (course.LessonDescriptions[lessonId] ?? FindLesson(lessonId).ToLessonDescription()).ToXmlString();
            case "getLesson":
                return FindLesson(lessonId).ToXmlString(true);
            case "updateLesson":
                Lesson lesson = Lesson.FromXml(body);
                Store(lesson);
                Raise(new JObject { ["type"] = "lessonupdated", ["lessonid"] = lesson.LessonID });
                return "";
            case "newSBIdentifier":
                Lesson owner = FindLesson(lessonId);
                string newSbid;
                do { newSbid = Guid.NewGuid().ToString("D"); } while (owner.Storyboards.Contains(newSbid));
                return newSbid;
            case "getStoryboard":
                return FindStoryboard(lessonId, sbid).ToXmlString(true);
            case "getCanvasImage":
                FindStoryboard(lessonId, sbid);
                return BlankImage(Math.Max(1, int.TryParse(query["scale"], out int scale) ? scale : 1));
            case "updateStoryboard":
                Storyboard storyboard = Storyboard.FromXml(body);
                FindLesson(lessonId).Storyboards.Add(storyboard);
                Raise(new JObject { ["type"] = "storyboardupdated", ["sbid"] = storyboard.SBID });
                return "";
            case "selectSBID":
                if (!string.IsNullOrEmpty(sbid))
                    FindStoryboard(activeLessonId, sbid);
                activeSbids[activeLessonId] = sbid ?? "";
                Raise(new JObject { ["type"] = "activestoryboardchanged", ["sbid"] = sbid ?? "" });
                return "";
            case "addPost":
                return Stamp(posts, new JObject { ["postid"] = NewId(), ["applicationid"] = hostData["application"]?["applicationid"], ["status"] = 0 }, "postid").ToString();
            case "getPost":
                return Find(posts, query["postid"], "post").ToString();
            case "updatePost":
                return Update(posts, body, "postid", "post", query["overwrite"] == "true").ToString();
            case "deletePost":
                Find(posts, query["postid"], "post");
                posts.Remove(query["postid"]);
                foreach (var comment in comments.Values.Where(c => (string)c["postid"] == query["postid"]).ToList())
                    comments.Remove((string)comment["commentid"]);
                return "";
            case "getPosts":
                return new JObject
                {
                    ["posts"] = new JArray(posts.Values.Where(p => (lessonId == null || (string)p["lessonid"] == lessonId) && (sbid == null || (string)p["sbid"] == sbid)))
                }.ToString();
            case "addComment":
                string postId = (string)JObject.Parse(body)["postid"];
                Find(posts, postId, "post");
                return Stamp(comments, new JObject { ["commentid"] = NewId(), ["postid"] = postId }, "commentid").ToString();
            case "getComment":
                return Find(comments, query["commentid"], "comment").ToString();
            case "updateComment":
                return Update(comments, body, "commentid", "comment", query["overwrite"] == "true").ToString();
            case "deleteComment":
                Find(comments, query["commentid"], "comment");
                comments.Remove(query["commentid"]);
                return "";
            case "getComments":
                return new JObject { ["comments"] = new JArray(comments.Values.Where(c => (string)c["postid"] == query["postid"])) }.ToString();
            case "getTalkConfiguration":
                return Find(configurations, query["configurationid"], "configuration").ToString();
            case "updateTalkConfiguration":
                JObject configuration = JObject.Parse(body);
                if ((string)configuration["configurationid"] == Guid.Empty.ToString("D"))
                {
                    configuration["configurationid"] = NewId();
                    return Stamp(configurations, configuration, "configurationid").ToString();
                }
                return Update(configurations, body, "configurationid", "configuration", query["overwrite"] == "true").ToString();
            case "deleteConfiguration":
                Find(configurations, query["configurationid"], "configuration");
                configurations.Remove(query["configurationid"]);
                return "";
            case "getTalkConfigurationList":
                return new JObject { ["configurationIdList"] = new JArray(configurations.Keys) }.ToString();
            default:
                throw new HostError(404, "Unknown command " + command);
        }
    }

    JObject Application()
    {
        var application = (JObject)(hostData["application"]?.DeepClone() ?? new JObject());
        application["instanceid"] = InstanceId;
        application["selectedlesson"] = Info(selectedLessonId);
        return application;
    }

    JObject Info(string lessonId) => new()
    {
        ["lessonid"] = lessonId,
        ["exists"] = lessonId != null && lessons.ContainsKey(lessonId),
        ["sbid"] = lessonId != null && activeSbids.TryGetValue(lessonId, out string sbid) ? sbid : "",
        ["haswritelock"] = false,
        ["hasreadlock"] = false
    };

    Lesson FindLesson(string lessonId) =>
        lessonId != null && lessons.TryGetValue(lessonId, out Lesson lesson) ? lesson : throw new HostError(404, "Unknown lesson " + lessonId);

    Storyboard FindStoryboard(string lessonId, string sbid) =>
        FindLesson(lessonId).Storyboards[sbid] ?? throw new HostError(404, "Unknown storyboard " + sbid);

    static JObject Find(Dictionary<string, JObject> items, string id, string kind) =>
        id != null && items.TryGetValue(id, out JObject item) ? item : throw new HostError(404, $"Unknown {kind} {id}");

    /// <summary>Stores an item under a new revision; a stale revision is refused with the stored item unless overwritten.</summary>
    static JObject Update(Dictionary<string, JObject> items, string body, string idName, string kind, bool overwrite)
    {
        JObject item = JObject.Parse(body);
        JObject stored = Find(items, (string)item[idName], kind);
        if (!overwrite && (string)item["revision"] != (string)stored["revision"])
            throw new HostError(409, stored.ToString());
        return Stamp(items, item, idName);
    }

    static JObject Stamp(Dictionary<string, JObject> items, JObject item, string idName)
    {
        item["revision"] = NewId();
        item["lastmodified"] = DateTime.Now;
        items[(string)item[idName]] = item;
        return item;
    }

    static string NewId() => Guid.NewGuid().ToString("D");

    /// <summary>A white 24-bit BMP of 160 by 90 pixels times the scale, as Base64.</summary>
    static string BlankImage(int scale)
    {
        int width = 160 * scale, height = 90 * scale, row = (width * 3 + 3) & ~3;
        byte[] image = new byte[54 + row * height];
        Array.Fill(image, (byte)255, 54, row * height);
        image[0] = (byte)'B';
        image[1] = (byte)'M';
        BinaryPrimitives.WriteInt32LittleEndian(image.AsSpan(2), image.Length);
        BinaryPrimitives.WriteInt32LittleEndian(image.AsSpan(10), 54);
        BinaryPrimitives.WriteInt32LittleEndian(image.AsSpan(14), 40);
        BinaryPrimitives.WriteInt32LittleEndian(image.AsSpan(18), width);
        BinaryPrimitives.WriteInt32LittleEndian(image.AsSpan(22), height);
        BinaryPrimitives.WriteInt16LittleEndian(image.AsSpan(26), 1);
        BinaryPrimitives.WriteInt16LittleEndian(image.AsSpan(28), 24);
        return Convert.ToBase64String(image);
    }

    sealed class HostError(int status, string message) : Exception(message)
    {
        public int Status { get; } = status;
    }
}
