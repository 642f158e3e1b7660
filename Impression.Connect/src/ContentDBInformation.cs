/*
 * Holds the content database section of the host's core information, such as its type, user,
 * session and access rights. Each string field reads as null when its key is absent. Each boolean
 * flag is read only when present and otherwise defaults to false, so a missing flag never grants
 * rights. GetSourceJson returns a deep copy of the stored JSON.
 */
using Newtonsoft.Json.Linq;

namespace Impression.Connect
{
  public class ContentDBInformation
  {
    public string DatabaseType { get; protected set; }

    public string Title { get; protected set; }

    public string CurrentUser { get; protected set; }

    public string CurrentMachine { get; protected set; }

    public string AccessRights { get; protected set; }

    public bool HasAdministratorRights { get; protected set; }

    public bool HasContentEditRights { get; protected set; }

    public string SessionID { get; protected set; }

    public bool Valid { get; protected set; }

    public bool SupportsTalk { get; protected set; }


    protected JObject jsonSource = new JObject();

    protected internal ContentDBInformation(JObject source)
    {
      if (source != null) { jsonSource = source; }

      this.DatabaseType = (string)jsonSource["databasetype"];
      this.Title = (string)jsonSource["title"];
      this.CurrentUser = (string)jsonSource["currentuser"];
      this.CurrentMachine = (string)jsonSource["currentmachine"];
      this.AccessRights = (string)jsonSource["accessrights"];
      // Example: a source without "hasadministratorrights" gives false rather than throwing on the
      // bool cast of a null token.
      this.HasAdministratorRights = (jsonSource["hasadministratorrights"] != null) ? (bool)jsonSource["hasadministratorrights"] : false;
      this.HasContentEditRights = (jsonSource["hascontenteditrights"] != null) ? (bool)jsonSource["hascontenteditrights"] : false;
      this.SessionID = (string)jsonSource["sessionid"];
      this.Valid = (jsonSource["valid"] != null) ? (bool)jsonSource["valid"] : false;
      this.SupportsTalk = (jsonSource["supportstalk"] != null) ? (bool)jsonSource["supportstalk"] : false;
    }

    public JObject GetSourceJson()
    {
      return (JObject)this.jsonSource.DeepClone();
    }
  }
}
