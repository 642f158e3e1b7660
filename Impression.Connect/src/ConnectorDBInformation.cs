/*
 * Holds the connector database section of the host's core information. Missing string fields read
 * as null, and a missing "valid" reads as false. GetSourceJson returns a deep copy.
 */
using Newtonsoft.Json.Linq;

namespace Impression.Connect
{
  public class ConnectorDBInformation
  {
    public string DataSource { get; protected set; }

    public string ConnectorCatalog { get; protected set; }

    public bool Valid { get; protected set; }


    protected JObject jsonSource = new JObject();

    protected internal ConnectorDBInformation(JObject source)
    {
      if (source != null) { jsonSource = source; }

      DataSource = (string)jsonSource["datasource"];
      ConnectorCatalog = (string)jsonSource["connectorcatalog"];
      // Example: {"datasource":"x"} gives Valid false, because the key is absent.
      Valid = (jsonSource["valid"] != null) ? (bool)jsonSource["valid"] : false;
    }

    public JObject GetSourceJson()
    {
      return (JObject)this.jsonSource.DeepClone();
    }
  }
}
