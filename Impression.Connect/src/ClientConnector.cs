/*
 * Talks to a host process over HTTP on localhost at the port given to Initialize, along two paths.
 * Commands go through GetUrl, which builds the URL, and ExecuteCommand, which sends a GET, or a
 * POST when there is a body, and reads the UTF-8 reply. GetResponseJObject parses that reply, and
 * the result is wrapped in information or model objects. Subscribe starts a long poll whose
 * callback raises the matching event and then issues the next poll, until Unsubscribe, a failed
 * poll or a "shutdown" reply ends it. Initialize must run first, because until Ready is set
 * ExecuteCommand returns an empty string without sending anything.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Collections.ObjectModel;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using Impression.Persistence;

namespace Impression.Connect
{
  public class ClientConnector
  {
    /// <summary>
    /// The in-flight long-poll request; non-null means Subscribed. Replaced by each new poll and
    /// cleared by Unsubscribe or a failed poll, both under lock(this).
    /// </summary>
    protected HttpWebRequest subscriber;

    #region Properties

    /// <summary>
    /// Inserted into every URL that GetUrl builds, so it must be set by Initialize before any
    /// command.
    /// </summary>
    public int Port { get; protected set; }

    public string InstanceId { get; protected set; }

    /// <summary>
    /// Set only when a poll is answered with the literal text "shutdown".
    /// </summary>
    public bool CloseReceived { get; protected set; }

    /// <summary>
    /// Gates ExecuteCommand: set by Initialize, cleared when the host sends "shutdown".
    /// </summary>
    public bool Ready { get; protected set; }

    /// <summary>
    /// When non-null, every subscription event is posted to this context; when null, handlers run
    /// directly on the thread that completes the poll.
    /// </summary>
    public SynchronizationContext Context { get; set; }

    #endregion

    #region Events

    public event EventHandler Initialized;

    public event LessonEventHandler ActiveLessonChanged;

    public event LessonEventHandler LessonUpdated;

    public event StoryboardEventHandler ActiveStoryboardChanged;

    public event StoryboardEventHandler StoryboardUpdated;

    public event PropertyFocusEventHandler PropertyFocusChanged;

    public event EventHandler Shutdown;

    #endregion

    #region Public InstanceMethods

    /* Constructor and destructor */

    public ClientConnector()
    {
      // Captures the constructing thread's context, for example a UI thread's, so later events
      // reach handlers there.
      try { Context = SynchronizationContext.Current; }
      catch { }
    }

    ~ClientConnector()
    {
      // Aborts any outstanding poll when the object is finalized.
      Unsubscribe();
    }

    /* Initialize */
    public void Initialize()
    {
      // GetCommandLineArgs puts the executable path at index 0, so the port is at index 1, the
      // instance id at 2 and an optional number at 3.
      Initialize(Environment.GetCommandLineArgs());
    }

    public void Initialize(string[] args)
    {
      // Example: ["app.exe","8080","abc"] gives port 8080, instance id "abc" and 0 for the third
      // value; a non-numeric port makes int.Parse throw FormatException.
      if (args.Length < 3) { throw new ArgumentException("Not enough arguments."); }
      if (args.Length == 3)
      {
        Initialize(int.Parse(args[1]), args[2], 0);
      }
      else
      {
        Initialize(int.Parse(args[1]), args[2], int.Parse(args[3]));
      }
    }

    public void Initialize(int port, string instanceId)
    {
      Initialize(port, instanceId, 0);
    }

    public void Initialize(int port, string instanceId, int hWndParent)
    {
      // A running poll targets the old port, so it is aborted; Initialize does not start a new
      // one, and Subscribe must be called again.
      if (Subscribed)
      {
        Unsubscribe();
      }

      Port = port;
      InstanceId = instanceId;

      // Set before Initialized is raised, so its handlers can already issue commands.
      Ready = true;

      if (Initialized != null)
      {
        // Raised synchronously on the caller's thread, not through Context.
        Initialized(this, EventArgs.Empty);
      }
    }
    /* Subscribe */
    public bool CanSubscribe
    {
      get { return true; }
    }

    public bool Subscribe()
    {
      if (!CanSubscribe) return false;
      try
      {
        // A fresh GUID as "randomdata" gives each poll a distinct URL.
        string url = GetUrl("subscribe", "randomdata", Guid.NewGuid().ToString("D"));
        subscriber = (HttpWebRequest)HttpWebRequest.Create(url);
        subscriber.Method = "GET";
        // The request is passed as async state so the callback ends this exact request even after
        // subscriber has been replaced by a later poll.
        subscriber.Timeout = Timeout.Infinite; // on .NET the default 100 s would also end this long poll
        subscriber.BeginGetResponse(new AsyncCallback(ProcessSubscribeResponse), subscriber);
        return true;
      }
      catch { return false; }
    }

    public bool Subscribed
    {
      get { return (subscriber != null); }
    }

    /// <summary>
    /// Completes one long poll: reads the body, treats the literal "shutdown" as the end, otherwise
    /// parses JSON, picks the event by its "type" field, builds the event arguments from the same
    /// object, and then chains the next poll.
    /// </summary>
    protected void ProcessSubscribeResponse(IAsyncResult result)
    {
      HttpWebRequest request = (HttpWebRequest)result.AsyncState;
      try
      {
        // Throws WebException when Unsubscribe aborted the request or the host failed, which sends
        // control to the catch below.
        string jsonString = GetResponseString(request.EndGetResponse(result));
        if (jsonString == "shutdown")
        {
          CloseReceived = true;
          // Clearing subscriber before raising Shutdown means Subscribed is already false inside
          // its handlers.
          Unsubscribe();
          Ready = false;
          if (Shutdown != null)
          {
            if (Context != null)
            {
              // Posted so handlers run on the captured thread.
              Context.Post(delegate { Shutdown(this, EventArgs.Empty); }, null);
            }
            else
            {
              Shutdown(this, EventArgs.Empty);
            }
          }
          // Returning here skips the re-subscribe at the end, so no further poll follows a
          // shutdown.
          return;
        }

        // A non-JSON body gives an empty object, so type is null, which matches no case and falls
        // to default.
        JObject responseJson = GetResponseJObject(jsonString);
        string type = (string)responseJson["type"];
        switch (type)
        {
          case "activelessonchanged":
            if (ActiveLessonChanged != null)
            {
              if (Context != null)
              {
                Context.Post(delegate
                {
                  ActiveLessonChanged(this, new LessonEventArgs((string)responseJson["lessonid"], (string)responseJson["sbid"], (string)responseJson["mediaid"]));
                }, null);
              }
              else
              {
                ActiveLessonChanged(this, new LessonEventArgs((string)responseJson["lessonid"], (string)responseJson["sbid"], (string)responseJson["mediaid"]));
              }
            }
            break;
          case "activestoryboardchanged":
            if (ActiveStoryboardChanged != null)
            {
              if (Context != null)
              {
                Context.Post(delegate
                {
                  ActiveStoryboardChanged(this, new StoryboardEventArgs((string)responseJson["sbid"]));
                }, null);
              }
              else
              {
                ActiveStoryboardChanged(this, new StoryboardEventArgs((string)responseJson["sbid"]));
              }
            }
            break;
          case "lessonupdated":
            if (LessonUpdated != null)
            {
              if (Context != null)
              {
                Context.Post(delegate
                {
                  // This notification carries only a lesson id, so the storyboard and media ids
                  // are passed as empty strings.
                  LessonUpdated(this, new LessonEventArgs((string)responseJson["lessonid"], "", ""));
                }, null);
              }
              else
              {
                LessonUpdated(this, new LessonEventArgs((string)responseJson["lessonid"], "", ""));
              }
            }
            break;
          case "storyboardupdated":
            if (StoryboardUpdated != null)
            {
              if (Context != null)
              {
                Context.Post(delegate
                {
                  StoryboardUpdated(this, new StoryboardEventArgs((string)responseJson["sbid"]));
                }, null);
              }
              else
              {
                StoryboardUpdated(this, new StoryboardEventArgs((string)responseJson["sbid"]));
              }
            }
            break;
          case "propertyfocuschanged":
            if (PropertyFocusChanged != null)
            {
              // The "focus" field holds JSON as text and is parsed a second time; unparsable text
              // gives an empty object. Parsing happens before posting, so the handler receives the
              // finished object.
              JObject focusJson = GetResponseJObject((string)responseJson["focus"]);
              if (Context != null)
              {
                Context.Post(delegate
                {
                  PropertyFocusChanged(this, new PropertyFocusEventArgs((string)responseJson["lessonid"], (string)responseJson["sbid"], focusJson));
                }, null);
              }
              else
              {
                PropertyFocusChanged(this, new PropertyFocusEventArgs((string)responseJson["lessonid"], (string)responseJson["sbid"], focusJson));
              }
            }
            break;
          default:
            // Unknown types are not raised as events; the raw reply is written to the trace output
            // instead.
            Trace.TraceInformation(jsonString);
            break;
        }

        // Re-subscribes only if Unsubscribe has not cleared the request while this event was
        // handled; the lock keeps Unsubscribe from clearing it between the check and the new poll.
        lock (this) { if (subscriber != null) { Subscribe(); } }
      }
      catch (WebException)
      {
        // A failed poll ends the loop, so it no longer counts as subscribed.
        lock (this) { if (subscriber == request) { subscriber = null; } }
      }
    }

    /* Unsubscribe */
    public void Unsubscribe()
    {
      // Same lock as the poll callback, so clearing subscriber cannot interleave with the
      // callback's re-subscribe check.
      lock (this)
      {
        if (subscriber != null)
        {
          try
          {
            // Aborting makes the pending poll complete, and EndGetResponse then throws
            // WebException in the callback.
            subscriber.Abort();
            subscriber = null;
          }
          catch { }
        }
      }
    }

    #region Class Level Commands

    /* Class level commands */
    public CoreInformation GetCoreInformation()
    {
      string url = GetUrl("getCoreInfo", "instanceid", InstanceId);
      // When not Ready the reply is empty, so the result holds only an empty environment and null
      // sections.
      return new CoreInformation(GetResponseJObject(ExecuteCommand(url)));
    }

    public AppInformation GetAppInformation()
    {
      string url = GetUrl("getApplicationInfo", "instanceid", InstanceId);
      return new AppInformation(GetResponseJObject(ExecuteCommand(url)));
    }

    /* GetUsers method */
    public ReadOnlyCollection<UserInformation> GetUsers()
    {
      List<UserInformation> userList = new List<UserInformation>();
      // Each property of the reply object holds one user's "username" and "rights"; the property
      // names are ignored.
      JObject usersObject = GetResponseJObject(ExecuteCommand(GetUrl("getUsers")));
      foreach (JProperty jp in usersObject.Children())
      {
        userList.Add(new UserInformation((string)jp.Value["username"], (string)jp.Value["rights"]));
      }
      return new ReadOnlyCollection<UserInformation>(userList);
    }

    public CourseDescription GetCourseDescription()
    {
      string xml = ExecuteCommand(GetUrl("getCourseDescription"));
      return CourseDescription.FromXml(xml);
    }

    public PersistedPropertiesCollection GetProjectProperties()
    {
      string xml = ExecuteCommand(GetUrl("getProjectProperties"));
      return PersistedPropertiesCollection.FromXml(xml);
    }

    #endregion


    /* General Lesson command methods that accept a lesson id */
    public LessonInformation GetLessonInfo(string lessonId)
    {
      string url = GetUrl("getLessonInfo", "lessonid", lessonId, "instanceid", InstanceId);
      return new LessonInformation(GetResponseJObject(ExecuteCommand(url)));
    }

    public LessonDescription GetLessonDescription(string lessonId)
    {
      string xml = ExecuteCommand(GetUrl("getLessonDescription", "lessonid", lessonId));
      return LessonDescription.FromXml(xml);
    }

    public Lesson GetLesson(string lessonId, bool optimize = false, bool format = false)
    {
      // bool.ToString gives "True"/"False", so it is lowercased to send "true"/"false".
      string url = GetUrl("getLesson", "lessonid", lessonId, "optimize", optimize.ToString().ToLower(), "format", format.ToString().ToLower());
      return Lesson.FromXml(ExecuteCommand(url));
    }

    public string NewSBIdentifier(string lessonId, string sbid = "")
    {
      // With the default empty sbid the URL ends in "sbid="; the raw reply text is returned as the
      // identifier.
      string url = GetUrl("newSBIdentifier", "lessonid", lessonId, "sbid", sbid);
      return ExecuteCommand(url);
    }

    public Storyboard GetStoryboard(string lessonId, string sbid)
    {
      string url = GetUrl("getStoryboard", "lessonid", lessonId, "sbid", sbid);
      return Storyboard.FromXml(ExecuteCommand(url));
    }

    public string GetCanvasImage(string lessonId, string sbid, int scale = 2)
    {
      // Clamps scale to at least 1, so 0 or -3 becomes 1; the default asks for 2. The reply text
      // is returned unparsed.
      if (scale < 1) { scale = 1; }
      string url = GetUrl("getCanvasImage", "lessonid", lessonId, "sbid", sbid, "scale", scale.ToString());
      return ExecuteCommand(url);
    }

    /* "Selected" lesson command methods */
    public LessonInformation GetSelectedLessonInfo()
    {
      // Taken from the application section of the core information; null when that section or its
      // selected lesson is absent.
      return GetCoreInformation().SelectedLesson;
    }

    public Lesson GetSelectedLesson(bool optimize = false, bool format = false)
    {
      try
      {
        // A null info throws here, and the catch below turns that, like any other failure, into a
        // null result.
        string lessonId = GetSelectedLessonInfo().LessonId;
        if (String.IsNullOrEmpty(lessonId)) return null;
        return GetLesson(lessonId, optimize, format);
      }
      catch { return null; }
    }

    /* General 'Active Lesson' command methods (note the slight name difference with 'Selected' commands) */
    public LessonInformation GetActiveLessonInfo()
    {
      // Unlike the selected lesson, the active lesson comes from its own host command.
      string url = GetUrl("getActiveLessonInfo", "instanceid", this.InstanceId);
      return new LessonInformation(GetResponseJObject(ExecuteCommand(url)));
    }

    public Lesson GetActiveLesson(bool optimize = false, bool format = false)
    {
      try
      {
        string lessonId = GetActiveLessonInfo().LessonId;
        if (String.IsNullOrEmpty(lessonId)) return null;
        return GetLesson(lessonId, optimize, format);
      }
      catch { return null; }
    }

    public string GetActiveSBID()
    {
      // Any failure, including a null info, gives an empty string.
      try { return GetActiveLessonInfo().Sbid; }
      catch { return ""; }
    }

    public void UpdateLesson(Lesson lesson)
    {
      // The lesson XML is sent as the POST body; an empty body would make ExecuteCommand send a
      // GET instead.
      ExecuteCommand(GetUrl("updateLesson"), lesson.ToXmlString(false, true));
    }

    public void UpdateStoryboard(Lesson lesson, Storyboard sb)
    {
      UpdateStoryboard(lesson.LessonID, sb);
    }

    public void UpdateStoryboard(Lesson lesson, string sbid)
    {
      UpdateStoryboard(lesson.LessonID, lesson.Storyboards[sbid]);
    }

    public void UpdateStoryboard(string lessonId, Storyboard sb)
    {
      ExecuteCommand(GetUrl("updateStoryboard", "lessonid", lessonId), sb.ToXmlString(true));
    }

    public void SelectStoryboard(Storyboard sb)
    {
      if (sb != null)
      {
        SelectStoryboard(sb.SBID);
      }
      else
      {
        // A null storyboard sends an empty sbid.
        SelectStoryboard("");
      }
    }

    public void SelectStoryboard(string sbid)
    {
      ExecuteCommand(GetUrl("selectSBID", "sbid", sbid));
    }

    #region Talk Methods

    public TalkPost AddPost()
    {
      string url = GetUrl("addPost");
      return new TalkPost(GetResponseJObject(ExecuteCommand(url)));
    }

    public TalkPost GetPost(string postId)
    {
      string url = GetUrl("getPost", "postid", postId);
      return new TalkPost(GetResponseJObject(ExecuteCommand(url)));
    }

    public void UpdatePost(TalkPost post)
    {
      UpdatePost(post, false);
    }

    public void UpdatePost(TalkPost post, bool overwriteNewer)
    {
      try
      {
        // The "overwrite=true" parameter is added only when overwriteNewer is set.
        string url = overwriteNewer ? GetUrl("updatePost", "overwrite", "true") : GetUrl("updatePost");
        JObject result = GetResponseJObject(ExecuteCommand(url, post.GetPostData().ToString()));
        // On success the post is refreshed from the host's reply.
        post.UpdateFrom(result);
      }
      catch (ConnectorException ex)
      {
        try
        {
          if (!String.IsNullOrEmpty(ex.ResponseText))
          {
            // On a host error with a body, that body is parsed as a post and attached to the
            // exception so callers can inspect the host's version.
            ex.ResultObject = new TalkPost(GetResponseJObject(ex.ResponseText));
          }
        }
        finally
        {
          // Rethrowing in finally means callers receive the ConnectorException even when building
          // the attached post fails.
          throw ex;
        }
      }
    }

    public void DeletePost(TalkPost post)
    {
      DeletePost(post.PostId);
    }

    public void DeletePost(string postId)
    {
      string url = GetUrl("deletePost", "postid", postId);
      ExecuteCommand(url);
    }

    public ReadOnlyCollection<TalkPost> GetPosts()
    {
      string url = GetUrl("getPosts");
      return GetPosts(GetResponseJObject(ExecuteCommand(url)));
    }

    public ReadOnlyCollection<TalkPost> GetPosts(string lessonId)
    {
      string url = GetUrl("getPosts", "lessonid", lessonId);
      return GetPosts(GetResponseJObject(ExecuteCommand(url)));
    }

    public ReadOnlyCollection<TalkPost> GetPosts(string lessonId, string sbid)
    {
      string url = GetUrl("getPosts", "lessonid", lessonId, "sbid", sbid);
      return GetPosts(GetResponseJObject(ExecuteCommand(url)));
    }

    protected ReadOnlyCollection<TalkPost> GetPosts(JObject source)
    {
      List<TalkPost> postList = new List<TalkPost>();
      // The reply must hold a "posts" array; each element becomes one TalkPost in reply order.
      foreach (JObject postJson in (JArray)source["posts"])
      {
        postList.Add(new TalkPost(postJson));
      }
      return new ReadOnlyCollection<TalkPost>(postList);
    }

    public TalkComment AddComment(string postId)
    {
      JObject input = new JObject();
      // The post id travels in the JSON body, not in the query string.
      input.Add("postid", postId);
      string url = GetUrl("addComment");
      return new TalkComment(GetResponseJObject(ExecuteCommand(url, input.ToString())));
    }

    public TalkComment GetComment(string commentId)
    {
      string url = GetUrl("getComment", "commentid", commentId);
      return new TalkComment(GetResponseJObject(ExecuteCommand(url)));
    }

    public void UpdateComment(TalkComment comment)
    {
      UpdateComment(comment, false);
    }

    public void UpdateComment(TalkComment comment, bool overwriteNewer)
    {
      try
      {
        string url = overwriteNewer ? GetUrl("updateComment", "overwrite", "true") : GetUrl("updateComment");
        JObject result = GetResponseJObject(ExecuteCommand(url, comment.GetPostData().ToString()));
        // As with posts, a successful update refreshes the comment from the host's reply.
        comment.UpdateFrom(result);
      }
      catch (ConnectorException ex)
      {
        try
        {
          if (!String.IsNullOrEmpty(ex.ResponseText))
          {
            // The host's body is attached as a comment before the exception is rethrown.
            ex.ResultObject = new TalkComment(GetResponseJObject(ex.ResponseText));
          }
        }
        finally
        {
          throw ex;
        }
      }
    }

    public void DeleteComment(TalkComment comment)
    {
      DeleteComment(comment.CommentId);
    }

    public void DeleteComment(string commentId)
    {
      string url = GetUrl("deleteComment", "commentid", commentId);
      ExecuteCommand(url);
    }

    public ReadOnlyCollection<TalkComment> GetComments(string postId)
    {
      string url = GetUrl("getComments", "postid", postId);
      JObject source = GetResponseJObject(ExecuteCommand(url));
      List<TalkComment> commentList = new List<TalkComment>();
      foreach (JObject commentJson in (JArray)source["comments"])
      {
        commentList.Add(new TalkComment(commentJson));
      }
      return new ReadOnlyCollection<TalkComment>(commentList);
    }

    public TalkConfiguration NewConfiguration()
    {
      // Creates a local object only; the host is not contacted until UpdateConfiguration.
      return new TalkConfiguration();
    }

    public TalkConfiguration GetConfiguration(string configurationId)
    {
      string url = GetUrl("getTalkConfiguration", "configurationid", configurationId);
      return new TalkConfiguration(GetResponseJObject(ExecuteCommand(url)));
    }

    public void UpdateConfiguration(TalkConfiguration config)
    {
      UpdateConfiguration(config, false);
    }

    public void UpdateConfiguration(TalkConfiguration config, bool overwriteNewer)
    {
      try
      {
        string url = overwriteNewer ? GetUrl("updateTalkConfiguration", "overwrite", "true") : GetUrl("updateTalkConfiguration");
        JObject result = GetResponseJObject(ExecuteCommand(url, config.GetPostData().ToString()));
        config.UpdateFrom(result);
      }
      catch (ConnectorException ex)
      {
        try
        {
          if (!String.IsNullOrEmpty(ex.ResponseText))
          {
            // The host's body is attached as a configuration before the exception is rethrown.
            ex.ResultObject = new TalkConfiguration(GetResponseJObject(ex.ResponseText));
          }
        }
        finally
        {
          throw ex;
        }
      }
    }

    public void DeleteConfiguration(TalkConfiguration config)
    {
      DeleteConfiguration(config.ConfigurationId);
    }

    public void DeleteConfiguration(string configurationId)
    {
      string url = GetUrl("deleteConfiguration", "configurationid", configurationId);
      ExecuteCommand(url);
    }

    public ReadOnlyCollection<string> GetConfigurationIdList()
    {
      string url = GetUrl("getTalkConfigurationList");
      JObject source = GetResponseJObject(ExecuteCommand(url));
      List<string> idList = new List<string>();
      // Each array element is converted to a string id.
      foreach (string configurationId in (JArray)source["configurationIdList"])
      {
        idList.Add(configurationId);
      }
      return new ReadOnlyCollection<string>(idList);
    }

    #endregion

    #endregion

    #region Protected InstanceMethods

    protected string GetUrl(string command)
    {
      return string.Format(@"http://localhost:{0}/{1}", Port, command);
    }

    protected string GetUrl(string command, string paramName, string paramValue)
    {
      return string.Format(@"http://localhost:{0}/{1}?{2}={3}", Port, command, paramName, paramValue);
    }

    protected string GetUrl(string command, string param1Name, string param1Value, string param2Name, string param2Value)
    {
      return string.Format(@"http://localhost:{0}/{1}?{2}={3}&{4}={5}", Port, command, param1Name, param1Value, param2Name, param2Value);
    }

    protected string GetUrl(string command, string param1Name, string param1Value, string param2Name, string param2Value, string param3Name, string param3Value)
    {
      return string.Format(@"http://localhost:{0}/{1}?{2}={3}&{4}={5}&{6}={7}", Port, command, param1Name, param1Value, param2Name, param2Value, param3Name, param3Value);
    }

    protected string ExecuteCommand(string url)
    {
      // When not Ready it returns an empty string, which GetResponseJObject turns into an empty
      // object.
      if (!Ready) return string.Empty;
      try
      {
        HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
        // Sends a GET; an HTTP error status arrives as WebException and is rethrown as
        // ConnectorException carrying the status and body.
        return GetResponseString(request.GetResponse());
      }
      catch (WebException ex)
      {
        throw ConnectorException.FromException(ex);
      }
    }

    protected string ExecuteCommand(string url, string postData)
    {
      if (!Ready) return string.Empty;
      try
      {
        HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
        // Null or empty data sends a plain GET.
        if (!String.IsNullOrEmpty(postData))
        {
          request.Method = "POST";
          byte[] postBytes = Encoding.UTF8.GetBytes(postData);
          // ContentLength counts UTF-8 bytes, not characters: "é" is one character but two bytes.
          request.ContentLength = postBytes.Length;
          request.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
          // Disposing the stream finishes the body before GetResponse is called.
          using (Stream reqStream = request.GetRequestStream())
          {
            reqStream.Write(postBytes, 0, postBytes.Length);
          }
        }
        return GetResponseString(request.GetResponse());
      }
      catch (WebException ex)
      {
        throw ConnectorException.FromException(ex);
      }
    }

    #endregion

    #region Protected ClassMethods

    protected internal static string GetResponseString(WebResponse response)
    {
      // A null response reads as an empty string.
      if (response == null) return "";
      // Both the stream and the reader are disposed after the body is decoded as UTF-8.
      using (Stream rStream = response.GetResponseStream())
      using (StreamReader rReader = new StreamReader(rStream, Encoding.UTF8))
      {
        return rReader.ReadToEnd();
      }
    }

    protected internal static JObject GetResponseJObject(string source)
    {
      // Null, empty or "{}" return a new empty object without parsing; any parse failure, such as
      // array text, also yields an empty object, so callers cannot tell an error from an empty
      // reply.
      if (String.IsNullOrEmpty(source) || (source == "{}"))
      {
        return new JObject();
      }
      try
      {
        return JObject.Parse(source);
      }
      catch
      {
        return new JObject();
      }
    }

    #endregion
  }
}
