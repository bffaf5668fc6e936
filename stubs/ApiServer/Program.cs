// Console entry of the health server stand-in: dotnet run --project stubs/ApiServer -- <port>
// Prints the URL it listens on and runs until stdin closes, Ctrl+C or SIGTERM.
using System.Runtime.InteropServices;

var server = new ApiServer.HealthServer(int.Parse(args[0]));
server.Start();
Console.WriteLine(server.Url);
var done = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.TrySetResult(); };
using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; done.TrySetResult(); });
_ = Task.Run(() => { while (Console.In.ReadLine() != null) { } done.TrySetResult(); });
await done.Task;
server.Stop();
