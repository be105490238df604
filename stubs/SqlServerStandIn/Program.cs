// Stand-in for Microsoft SQL Server, which these machines cannot run: serves one in-memory database on 127.0.0.1.
// Usage: dotnet run --project stubs/SqlServerStandIn -- PORT [script.sql ...]
using SqlServerStandIn;

var server = new TdsServer(int.Parse(args[0]));
foreach (string script in args.Skip(1))
{
    server.Database.Execute(File.ReadAllText(script), new Dictionary<string, string>());
}
server.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + server.Port);
Thread.Sleep(Timeout.Infinite);
