using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using UnityEngine;

/// <summary>
/// The editor server and S3 stand-ins the shop tests talk to: the running ones (.ci/run starts them),
/// else the built program is started for this test run.
/// </summary>
static class Servers
{
    static Process server;

    public static void Ensure()
    {
        Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", "http://127.0.0.1:5082");
        if (server != null || Answers(5080))
        {
            return;
        }
        var dll = Path.Combine(Path.GetDirectoryName(Application.dataPath), "stubs", "EditorServer", "bin", "Debug", "net10.0", "EditorServer.dll");
        var start = new ProcessStartInfo("dotnet", "\"" + dll + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
        start.Environment["EditorServer__S3Folder"] = Path.Combine(Path.GetTempPath(), "designer-tests", Path.GetRandomFileName());
        server = Process.Start(start);
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            server.Kill();
            server.WaitForExit();
        };
        for (int i = 0; i < 300 && !(Answers(5080) && Answers(5082)); i++)
        {
            System.Threading.Thread.Sleep(100);
        }
    }

    static bool Answers(int port)
    {
        try
        {
            using (new TcpClient("127.0.0.1", port))
            {
                return true;
            }
        }
        catch (SocketException)
        {
            return false;
        }
    }
}
