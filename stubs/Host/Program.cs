// Stand-in for the authoring application (the host): starts HostServer and reads the host user's
// actions from standard input.
using Impression.Host;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: dotnet run --project stubs/Host -- <port> <data folder>");
    return 1;
}

using var host = new HostServer(int.Parse(args[0]), args[1]);
Console.WriteLine($"Host stand-in listening on http://localhost:{args[0]}/");
Console.WriteLine($"Instance id: {host.InstanceId}");
Console.WriteLine("Commands: open <lessonid> | select <lessonid> | focus <lessonid> <sbid> <json> | quit");

string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine(host.Command(line));
    if (line.Trim() == "quit")
    {
        host.ShutdownDelivered.Wait(TimeSpan.FromSeconds(5));
        return 0;
    }
}
// No console: serve until stopped.
await Task.Delay(Timeout.Infinite);
return 0;
