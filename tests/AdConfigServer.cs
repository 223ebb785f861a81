/*
 * Runs an HTTP server on a free loopback port that answers every request with the same UTF-8 body
 * and records the request's path in LastPath for the test to check. Each Serve call closes the
 * listener of the call before it, so only the newest body is served.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// The ad-config server on loopback, serving one body of the test's own.
/// </summary>
public static class AdConfigServer
{
    private static HttpListener listener;

    public static string LastPath { get; private set; }

    /// <summary>
    /// Returns the server's address, for WWW_SERVER.
    /// </summary>
    public static string Serve(string body)
    {
        listener?.Close();
        // Port 0 lets the system pick a free port; the probe only learns its number and is stopped
        // so the HttpListener can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var address = "http://127.0.0.1:" + ((IPEndPoint) probe.LocalEndpoint).Port + "/";
        probe.Stop();
        var server = listener = new HttpListener();
        server.Prefixes.Add(address);
        server.Start();
        // The loop runs on a pool thread: GetContext blocks until a request arrives, and LastPath
        // is written from that thread.
        Task.Run(() =>
        {
            while (server.IsListening)
            {
                var context = server.GetContext();
                LastPath = context.Request.Url.AbsolutePath;
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        });
        return address;
    }
}
