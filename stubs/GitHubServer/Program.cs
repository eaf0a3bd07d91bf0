// Stand-in for the GitHub REST interface, which can't be reached here: a working replacement that serves a folder on 127.0.0.1.
// usage: GitHubServer <folder> [port]   (prints its address, then serves until it is stopped)
if (args.Length < 1)
{
    Console.Error.WriteLine("usage: GitHubServer <folder> [port]");
    return 1;
}
using var server = new GitHubServer.RepositoryServer(args[0]);
Console.WriteLine(server.Start(args.Length > 1 ? int.Parse(args[1]) : 0));
Thread.Sleep(Timeout.Infinite);
return 0;
