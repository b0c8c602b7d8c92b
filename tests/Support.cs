/*
 * Launches the app for tests and runs a helper HTTP service. Device either starts the device
 * program with all commands piped to its standard input and splits what it prints into screens, or
 * runs a test body on a separate thread in this process. Both paths route HTTP through a proxy
 * address. Service starts a separate web process on a free loopback port and must be disposed to
 * stop it. Tests in this assembly run one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the app as the README's start does (the device program, commands on its standard input),
// or in this process on a thread of its own, on a new data folder.
static class Device
{
    public const string ServiceDown = "http://127.0.0.1:9";

    public static string NewDataDir() => Directory.CreateTempSubdirectory("device").FullName;

    /// <summary>The screens the device printed: at start, then after each command.</summary>
    public static string[] RunWithService(string proxy, string dataDir, params string[] commands)
    {
        // The data folder goes to the program's --data option, and the program is started from the
        // test output folder, where Device.dll is expected.
        var start = new ProcessStartInfo("dotnet", "Device.dll --data " + dataDir)
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        // The child process picks up the proxy from the http_proxy environment variable.
        start.Environment["http_proxy"] = proxy;
        using var process = Process.Start(start);
        // All input is written at once with quit appended, so commands ["back"] become
        // "back\nquit\n" and the program ends by itself, which lets ReadToEnd return.
        process.StandardInput.Write(string.Join("\n", commands.Append("quit")) + "\n");
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // Each prompt starts with "> " on a new line, so element 0 is the start screen and element
        // i follows command i.
        return output.Split("\n> ");
    }

    public static string[] Run(string dataDir, params string[] commands) => RunWithService(ServiceDown, dataDir, commands);

    public static void InProcess(string dataDir, Action<Phone> test)
    {
        // This sets the default proxy for every HttpClient in the process, not just the one this
        // test uses.
        HttpClient.DefaultProxy = new WebProxy(ServiceDown);
        Exception error = null;
        var thread = new Thread(() =>
        {
            try { test(new Phone(dataDir)); }
            catch (Exception e) { error = e; }
        });
        thread.Start();
        thread.Join();
        // Rethrowing through ExceptionDispatchInfo on the calling thread keeps the original stack
        // trace and lets xUnit see the failure; an exception left unhandled on the worker thread
        // would end the process instead.
        if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
    }

    public static void StoreSetting(string dataDir, string name, string value)
    {
        // WriteAllText needs the folder to exist, and any existing preferences file is replaced by
        // one holding only this string entry.
        Directory.CreateDirectory(Path.Combine(dataDir, "shared_prefs"));
        File.WriteAllText(PreferencesFile(dataDir), $"<map><string name=\"{name}\">{value}</string></map>");
    }

    public static string PreferencesFile(string dataDir, string name = "com.brilavan.diggersmap_preferences") =>
        Path.Combine(dataDir, "shared_prefs", name + ".xml");

    public static int FreePort()
    {
        // Port 0 makes the system pick a free port, which is read before the listener is stopped.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

// The marketing service stand-in, run from its build output.
public sealed class Service : IDisposable
{
    readonly Process process;

    public Service()
    {
        Url = "http://127.0.0.1:" + Device.FreePort();
        // The service DLL is found by swapping the tests bin path for the SystemService bin path,
        // which keeps the same configuration and framework folders.
        var dll = AppContext.BaseDirectory.Replace("/tests/bin/", "/stubs/SystemService/bin/") + "SystemService.dll";
        process = Process.Start(new ProcessStartInfo("dotnet", dll + " --urls " + Url) { RedirectStandardOutput = true });
        // Reading one line blocks until the service prints its first output, so the constructor
        // returns only after that line arrives.
        process.StandardOutput.ReadLine();
    }

    public string Url { get; }

    public void Dispose()
    {
        process.Kill();
        process.Dispose();
    }
}
