/*
 * Gives each test its own temporary root and free port, launches the server process, and waits
 * until it accepts TCP connections; Dispose removes all of it again.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace BackendTests;

// Starts the built testwebsv.exe under mono on a loopback port with a fresh temporary document root.
sealed class Server : IDisposable
{
    /// <summary>
    /// Found by walking up from the test output directory to the folder holding Backend.slnx.
    /// </summary>
    static readonly string Bin = Path.Combine(FindRepoRoot(), "bin");
    public readonly string Root = Directory.CreateTempSubdirectory("tanjun").FullName;
    public readonly int Port;
    public readonly HttpClient Client;
    readonly Process process;

    // withPrograms: the root starts as a copy of bin/www, the CGI programs and their templates.
    public Server(bool withPrograms = false)
    {
        if (withPrograms)
            foreach (var file in Directory.GetFiles(Path.Combine(Bin, "www")))
                File.Copy(file, InRoot(Path.GetFileName(file)));
        // Binding port 0 lets the system choose a free port; the probe is stopped so the server
        // can bind that port itself.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        process = Process.Start("mono", [Path.Combine(Bin, "testwebsv.exe"), Root, Port.ToString()]);
        Client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{Port}") };
        // Tries 0 to 99 swallow the SocketException and sleep 100 ms; on try 100 the filter fails
        // and the exception leaves the constructor, after about 10 seconds.
        for (var tries = 0; ; tries++)
        {
            try { using var tcp = new TcpClient("127.0.0.1", Port); return; }
            catch (SocketException) when (tries < 100) { Thread.Sleep(100); }
        }
    }

    public string InRoot(string name) => Path.Combine(Root, name);

    public void Write(string name, string text) => File.WriteAllText(InRoot(name), text);

    public void Dispose()
    {
        Client.Dispose();
        // The process is killed and waited for before the root is deleted recursively.
        process.Kill();
        process.WaitForExit();
        Directory.Delete(Root, true);
    }

    static string FindRepoRoot()
    {
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "Backend.slnx")))
            dir = Path.GetDirectoryName(dir)!;
        return dir;
    }
}
