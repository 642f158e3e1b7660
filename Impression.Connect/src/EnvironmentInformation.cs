/*
 * Holds the environment section of the host's core information: user, machine, IP address and
 * operating system. A null source or a missing key leaves the matching property null.
 */
using Newtonsoft.Json.Linq;

namespace Impression.Connect
{
  public class EnvironmentInformation
  {
    public string Username { get; protected set; }

    public string MachineName { get; protected set; }

    public string IpAddress { get; protected set; }

    public string OsName { get; protected set; }

    public string OsVersion { get; protected set; }


    protected JObject jsonSource = new JObject();

    protected internal EnvironmentInformation(JObject source)
    {
      if (source != null) { jsonSource = source; }

      Username = (string)jsonSource["username"];
      MachineName = (string)jsonSource["machinename"];
      IpAddress = (string)jsonSource["ipaddress"];
      OsName = (string)jsonSource["osname"];
      OsVersion = (string)jsonSource["osversion"];
    }

    public JObject GetSourceJson()
    {
      return (JObject)this.jsonSource.DeepClone();
    }
  }
}
