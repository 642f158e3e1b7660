/*
 * Turns failed host calls into one exception type carrying a numeric code and, for HTTP errors,
 * the response body. FromException is the entry used by ClientConnector. It builds from the HTTP
 * response when one exists, and otherwise uses code -1 with the original message. ResultObject is
 * filled in later by ClientConnector's update methods.
 */
using System;
using System.Net;

namespace Impression.Connect
{
  public partial class ConnectorException : Exception
  {
    public int Code { get; protected set; }

    public string ResponseText { get; protected set; }

    public object ResultObject { get; internal set; }

    public static ConnectorException FromException(WebException ex)
    {
      try
      {
        // The as cast yields null when there is no response or it is not an HTTP response, leading
        // to the -1 path.
        HttpWebResponse response = ex?.Response as HttpWebResponse;
        if (response != null)
        {
          return new ConnectorException(response);
        }

        return new ConnectorException(-1, ex?.Message ?? "[exception information missing]");
      }
      catch
      {
        return new ConnectorException(-1, "[exception information missing]");
      }
    }

    public ConnectorException(HttpStatusCode code, string message) : base(message)
    {
      this.Code = (int)code;
    }

    public ConnectorException(int code, string message) : base(message)
    {
      this.Code = code;
    }

    /// <summary>
    /// Keeps the HTTP status as Code and the response body as ResponseText.
    /// </summary>
    public ConnectorException(HttpWebResponse response)
      : base(string.Format("The host answered {0} {1}.", (int)response.StatusCode, response.StatusDescription))
    {
      this.Code = (int)response.StatusCode;
      // Reads the whole response body, so the stream is consumed by the time callers see
      // ResponseText.
      this.ResponseText = ClientConnector.GetResponseString(response);
    }
  }
}
