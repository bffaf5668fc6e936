using ApiServer;

namespace Torrivan.Tests;

// The server stand-in on one loopback port for the whole test process: ApiService reads
// TORRIVAN_API_URL once, so every test class starts it through here before touching ApiService.
public static class TestServer
{
    static readonly int port = HealthServer.FreePort();
    static HealthServer server;

    public static HealthServer Start()
    {
        Environment.SetEnvironmentVariable("TORRIVAN_API_URL", $"http://127.0.0.1:{port}/health/servlet/AjaxAdapter");
        if (server == null)
        {
            server = new HealthServer(port);
            server.Start();
        }
        return server;
    }

    // A new server on the same port: seeded afresh, no sessions.
    public static HealthServer Restart()
    {
        server?.Stop();
        server = null;
        return Start();
    }
}
