// The host: sets the documents folder, builds the scene and runs frames in real time (about 30 a second).
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
    const double FRAME_TIME = 1.0 / 30.0, MAX_LAG = 0.25;

    public static int Main(string[] args)
    {
        string documents = null;
        long frames = 0;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--dev") BuildSetting.ReleaseMode = false;
            else if (args[i] == "--frames" && i + 1 < args.Length) frames = long.Parse(args[++i]);
            else if (!args[i].StartsWith("-") && documents == null) documents = args[i];
            else
            {
                Console.Error.WriteLine("usage: Example [--dev] [--frames N] <documents folder>");
                return 2;
            }
        }
        if (documents == null) documents = Path.Combine(Environment.CurrentDirectory, "Documents");
        documents = Path.GetFullPath(documents);
        Directory.CreateDirectory(documents);
        Engine.SetPersistentDataPath(documents);
        Console.WriteLine("Documents: " + documents + (BuildSetting.ReleaseMode ? "" : " (development mode)"));

        bool stop = false;
        Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop = true; };

        Scene.Build();
        Stopwatch clock = Stopwatch.StartNew();
        double last = 0, next = 0;
        long frame = 0;
        while (!stop && (frames <= 0 || frame < frames))
        {
            // Late frames are made up on the schedule, but a long stall (start-up) is not caught up with a burst.
            double wait = next - clock.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            double now = clock.Elapsed.TotalSeconds;
            Engine.Step((float)(now - last));
            last = now;
            next = Math.Max(next + FRAME_TIME, now - MAX_LAG);
            frame++;
        }

        Console.WriteLine(string.Format("Stopped after {0} frames ({1:F1} s); Lua ticks: {2}", frame, last, LuaTicks()));
        return 0;
    }

    // Boot.lua counts its UpdateLua calls; "-" while Lua has not started.
    static string LuaTicks()
    {
        try
        {
            object[] r = LuaManager.Ins.DoString("return tickCount");
            return r != null && r.Length > 0 && r[0] != null ? r[0].ToString() : "-";
        }
        catch (Exception)
        {
            return "-";
        }
    }
}
