using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The scene the start builds, in this process, beside the room list stand-in; it quits after each test.
public class SceneTest : IDisposable
{
    protected static readonly string RoomListURL = StartRoomList();
    protected readonly Scene scene = new Scene(RoomListURL);

    static string StartRoomList()
    {
        var url = "http://127.0.0.1:" + RoomListServer.Start(0);
        Environment.SetEnvironmentVariable("http_proxy", url);
        return url;
    }

    // Runs frames until done() or ten seconds have passed.
    protected static bool RunUntil(Func<bool> done)
    {
        for(var watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < 10000; Thread.Sleep(16))
        {
            Engine.Frame();
            if(done()) return true;
        }
        return false;
    }

    protected static string RoomList()
    {
        return new WebClient().DownloadString(RoomListURL + "/list");
    }

    protected void Host()
    {
        scene.Type("name Ann");
        Assert.True(RunUntil(() => NetworkManager.MyIP != null));
        scene.Type("host");
    }

    // Another instance of the start that joins Ann's room from the list.
    protected Instance Join(string name, bool lookupFails = false)
    {
        var player = new Instance(lookupFails);
        player.Type("name " + name);
        player.Type("rooms");
        Assert.True(RunUntil(() => player.Printed("Rooms: 0: Ann")));
        player.Type("join 0");
        return player;
    }

    public void Dispose()
    {
        Engine.Quit();
    }

    // An instance of the start in its own process, typed into as the user does.
    protected class Instance : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();

        // lookupFails: its public address check goes to a closed port.
        public Instance(bool lookupFails)
        {
            var start = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Start.exe");
            var info = new ProcessStartInfo("mono", start + " " + RoomListURL) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            if(lookupFails)
            {
                info.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:1";
                info.EnvironmentVariables["no_proxy"] = "127.0.0.1";
            }
            process = Process.Start(info);
            process.OutputDataReceived += (sender, line) => { lock(output) output.AppendLine(line.Data); };
            process.BeginOutputReadLine();
        }

        public void Type(string line)
        {
            process.StandardInput.WriteLine(line);
        }
        public int Mark()
        {
            lock(output) return output.Length;
        }
        public bool Printed(string text, int from = 0)
        {
            lock(output) return output.ToString(from, output.Length - from).Contains(text);
        }
        public int Count(string text, int from)
        {
            lock(output) return output.ToString(from, output.Length - from).Split(new[] { text }, StringSplitOptions.None).Length - 1;
        }

        public void Dispose()
        {
            Type("quit");
            if(!process.WaitForExit(5000)) process.Kill();
        }
    }
}
