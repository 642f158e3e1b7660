/*
 * Carries lesson, storyboard and media ids for lesson events; LessonUpdated is raised with empty
 * storyboard and media ids.
 */
using System;

namespace Impression.Connect
{
  public class LessonEventArgs : EventArgs
  {
    public string LessonID { get; protected set; }
    public string SBID { get; protected set; }
    public string MediaID { get; protected set; }

    public LessonEventArgs(string lessonid, string sbid, string mediaid)
      : base()
    {
      LessonID = lessonid;
      SBID = sbid;
      MediaID = mediaid;
    }
  }
}
