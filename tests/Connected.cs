/*
 * Writes a host configuration, a course and two lessons into a fresh temporary folder and starts a
 * HostServer over that folder on a free loopback port. It then initializes a ClientConnector
 * against the host's instance id. The files exist before the host is created. Dispose shuts down
 * the client first, then the host, then deletes the folder.
 */
using System.Net;
using System.Net.Sockets;
using Impression.Connect;
using Impression.Host;

namespace Impression.Tests;

/// <summary>A host stand-in on a free port over data the tests make, and a connector initialized against it.</summary>
public sealed class Connected : IDisposable
{
    /// <summary>
    /// Each instance gets its own uniquely named folder, so fixtures don't share files; Dispose
    /// deletes it recursively.
    /// </summary>
    readonly string folder = Directory.CreateTempSubdirectory("impression").FullName;

    public HostServer Host { get; }
    public ClientConnector Client { get; } = new();
    public int Port { get; }

    public Connected()
    {
        File.WriteAllText(Path.Combine(folder, "host.json"),
            "{\"environment\":{\"username\":\"ann\"},\"connectordb\":{\"valid\":true},\"contentdb\":{\"title\":\"Content\",\"currentuser\":\"ann\",\"supportstalk\":true}," +
            "\"application\":{\"applicationid\":\"app-1\",\"caption\":\"Test app\",\"keepapplicationopen\":true}," +
            "\"users\":{\"ann\":{\"username\":\"ann\",\"rights\":\"edit\"},\"bo\":{\"username\":\"bo\",\"rights\":\"read\"}}}");
        File.WriteAllText(Path.Combine(folder, "course.xml"), Samples.CourseXml);
        File.WriteAllText(Path.Combine(folder, "l1.xml"), Samples.LessonXml);
        File.WriteAllText(Path.Combine(folder, "l2.xml"),
            "<lesson lessonid='L2' title='Two'><maps><map name='m'><item sbid='T1'/></map></maps><storyboards><storyboard sbid='T1' title='Only'/></storyboards></lesson>");

        // Binding to port 0 lets the system choose a free port; the listener is stopped right away
        // so the host can bind that number.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Host = new HostServer(Port, folder);
        Client.Context = null; // handlers run in order on the polling thread, as in a console app
        Client.Initialize(new[] { "app", Port.ToString(), Host.InstanceId });
    }

    public void Dispose()
    {
        Client.Unsubscribe();
        Host.Dispose();
        Directory.Delete(folder, true);
    }
}
