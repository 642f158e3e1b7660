/*
 * Builds the host's full core information from one JSON object by handing each known section to
 * its own information class. Every section except environment is created only when its key is
 * present and otherwise stays null. SelectedLesson is taken from the application section.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Impression.Connect
{
  public class CoreInformation
  {
    public EnvironmentInformation Environment { get; protected set; }

    public ConnectorDBInformation ConnectorDB { get; protected set; }

    public ContentDBInformation ContentDB { get; protected set; }

    public AppInformation Application { get; protected set; }

    public LessonInformation SelectedLesson { get; protected set; }

    public LessonInformation ActiveLesson { get; protected set; }


    protected JObject jsonSource = new JObject();

    protected internal CoreInformation(JObject source)
    {
      if (source != null) { jsonSource = source; }

      // Built even when "environment" is missing, because EnvironmentInformation accepts null and
      // keeps an empty object, so Environment is never null.
      this.Environment = new EnvironmentInformation((JObject)jsonSource["environment"]);

      if (jsonSource["connectordb"] != null)
      {
        this.ConnectorDB = new ConnectorDBInformation((JObject)jsonSource["connectordb"]);
      }

      if (jsonSource["contentdb"] != null)
      {
        this.ContentDB = new ContentDBInformation((JObject)jsonSource["contentdb"]);
      }

      if (jsonSource["application"] != null)
      {
        this.Application = new AppInformation((JObject)jsonSource["application"]);
        // Points at the same object as Application.SelectedLesson, so it is null whenever the
        // application section lacks a selected lesson.
        this.SelectedLesson = this.Application.SelectedLesson;
      }

      if (jsonSource["activelesson"] != null)
      {
        this.ActiveLesson = new LessonInformation((JObject)jsonSource["activelesson"]);
      }
    }
    
    public JObject GetSourceJson()
    {
      return (JObject)this.jsonSource.DeepClone();
    }
  }
}
