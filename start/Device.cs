// The console device: one command a line, run between frames of the engine stand-in's loop (60 frames/s).
// Real time (the start program) sleeps to keep the pace; simulated time (tests) steps at once.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Firebase.Messaging;
using UnityEngine;
using UnityEngine.UI;

public static class Device
{
    public const string Help = "commands: tap | click NAME | toggle NAME [on|off] | slide NAME VALUE | type NAME TEXT | back | suspend | resume | push KEY VALUE | wait SECONDS | screen | quit";

    static bool realTime, quitRequested, suspended; // a suspended app runs no frames: time passes, nothing updates
    static readonly Stopwatch clock = new Stopwatch();
    static long frames;

    /// <summary>Where `screen` and the command answers go (the console for the start program).</summary>
    public static TextWriter Output = Console.Out;
    public static bool Quitted { get; private set; }

    // The game's own quit (Application.Quit, the Java activity's exitGame) ends the run after the frame, as `quit` does.
    static Device()
    {
        Application.QuitRequested += () => quitRequested = true;
        EngineLoop.OnReset += () => Quitted = suspended = false; // a new world (tests) runs again
    }

    /// <summary>Runs commands from input until `quit` or the end of input (which quits).</summary>
    public static void Run(TextReader input, TextWriter output, bool realTime)
    {
        Output = output;
        Device.realTime = realTime;
        Quitted = false;
        if (!realTime)
        {
            string line;
            while (!Quitted && (line = input.ReadLine()) != null) Execute(line);
        }
        else
        {
            // Lines are read aside, so the frames go on while the console waits for the next command.
            var lines = new BlockingCollection<string>();
            new Thread(() => { string l; while ((l = input.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
            while (!Quitted && !lines.IsCompleted)
            {
                if (lines.TryTake(out string line)) Execute(line);
                else Frames(1);
            }
        }
        if (!Quitted) Execute("quit");
    }

    /// <summary>Runs one command, then the frames it asks for (one, or SECONDS worth for wait). False once quit.</summary>
    public static bool Execute(string line)
    {
        quitRequested = false;
        if (Quitted) return false;
        var words = (line ?? "").Trim().Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return true;
        string arg = words.Length > 1 ? words[1] : null, rest = words.Length > 2 ? words[2] : null;
        bool done = true;
        switch (words[0].ToLowerInvariant())
        {
            case "tap": Input.SimulateMouseButton(0); break;
            case "click": done = arg != null && UIDevice.Click(arg); break;
            case "toggle": done = arg != null && UIDevice.SetToggle(arg, rest == "on" ? true : rest == "off" ? (bool?)false : null); break;
            case "slide": done = arg != null && float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) && UIDevice.Slide(arg, v); break;
            case "type": done = arg != null && UIDevice.Type(arg, rest ?? ""); break;
            case "back": Input.SimulateKey(KeyCode.Escape); break;
            case "suspend": EngineLoop.Pause(suspended = true); break;
            case "resume": EngineLoop.Pause(suspended = false); break;
            case "push":
                if (arg == null) done = false;
                else FirebaseMessaging.Deliver(new Dictionary<string, string> { { arg, rest ?? "" } });
                break;
            case "wait":
                if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float s) || s < 0) done = false;
                else { Frames((int)Math.Round(s * 60)); return !Quitted; }
                break;
            case "screen": Output.Write(UIDevice.Screen()); Output.Flush(); return true;
            case "quit": return Quit();
            default: Output.WriteLine("[Device] unknown command: " + line.Trim() + "\n" + Help); return true;
        }
        if (!done) Output.WriteLine("[Device] could not: " + line.Trim());
        Frames(1);
        return !Quitted;
    }

    static bool Quit()
    {
        EngineLoop.Quit();
        Quitted = true;
        return false;
    }

    /// <summary>Steps n frames; in real time each frame waits for its turn on the wall clock.</summary>
    static void Frames(int n)
    {
        for (int i = 0; i < n && !Quitted; i++)
        {
            if (!suspended) EngineLoop.Step();
            if (quitRequested) { Quit(); return; }
            if (!realTime) continue;
            if (!clock.IsRunning) { clock.Start(); frames = 0; }
            long due = ++frames * 1000 / 60 - clock.ElapsedMilliseconds;
            if (due > 0) Thread.Sleep((int)due);
            else if (due < -250) frames = clock.ElapsedMilliseconds * 60 / 1000; // fell behind: don't race to catch up
        }
    }
}
