/*
 * Holds the application section of the host's JSON reply as read-only properties. The constructor
 * copies each field from the given object. The nested "selectedlesson" object becomes a
 * LessonInformation only when present, otherwise SelectedLesson stays null. The source JSON is
 * kept so GetSourceJson can hand out a deep copy.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Impression.Connect
{
  public class AppInformation
  {
    public string InstanceId { get; protected set; }

    public string ApplicationId { get; protected set; }

    public string ApplicationType { get; protected set; }

    public bool KeepApplicationOpen { get; protected set; }

    public string Caption { get; protected set; }

    public string InstancePath { get; protected set; }

    public string InstanceUrl { get; protected set; }

    public string ApplicationPath { get; protected set; }

    public string ApplicationUrl { get; protected set; }

    public string ApplicationFile { get; protected set; }

    public string ShellId { get; protected set; }

    public string ShellPath { get; protected set; }

    public string ShellUrl { get; protected set; }

    public LessonInformation SelectedLesson { get; protected set; }


    /// <summary>
    /// Starts as an empty object and is replaced by the given source when it is non-null.
    /// </summary>
    protected JObject jsonSource = new JObject();

    protected internal AppInformation(JObject source)
    {
      if (source != null) { jsonSource = source; }

      // Fields are read from the argument itself, so a missing key yields null for string
      // properties.
      InstanceId = (string)source["instanceid"];
      ApplicationId = (string)source["applicationid"];
      ApplicationType = (string)source["applicationtype"];
      KeepApplicationOpen = (bool)source["keepapplicationopen"];
      Caption = (string)source["caption"];
      InstancePath = (string)source["instancepath"];
      InstanceUrl = (string)source["instanceurl"];
      ApplicationPath = (string)source["applicationpath"];
      ApplicationFile = (string)source["applicationfile"];
      ApplicationUrl = (string)source["applicationurl"];
      ShellId = (string)source["shellid"];
      ShellPath = (string)source["shellpath"];
      ShellUrl = (string)source["shellurl"];

      // Absent "selectedlesson" leaves SelectedLesson null, which CoreInformation and
      // GetSelectedLessonInfo pass on to callers.
      if (source["selectedlesson"] != null)
      {
        SelectedLesson = new LessonInformation((JObject)source["selectedlesson"]);
      }
    }

    public JObject GetSourceJson()
    {
      // Returns a deep copy, so a caller editing the result leaves this object's stored JSON
      // unchanged.
      return (JObject)this.jsonSource.DeepClone();
    }
  }
}
