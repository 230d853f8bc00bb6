// Test helper: boots the start program's scene in simulated time on a fresh data folder and drives it with the
// console device's commands, as a player would.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Play
{
    public static string DataPath { get; private set; }
    // The road is built on a worker thread that logs too: writes go through a synchronized writer, reads lock it.
    static StringWriter text = new StringWriter();
    static TextWriter output = TextWriter.Synchronized(text);

    static Play()
    {
        Application.logMessageReceived += (condition, stack, type) => output.WriteLine("[" + type + "] " + condition);
    }

    /// <summary>A new install: empty data folder, optional database JSON, scene built and booted for 5 s.</summary>
    public static void Boot(string databaseJson = null)
    {
        EngineLoop.Reset();
        StandInSettings.Clear();
        DataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        StandInSettings.Set("GAME_DATA_PATH", DataPath);
        if (databaseJson != null)
        {
            Directory.CreateDirectory(DataPath);
            File.WriteAllText(Path.Combine(DataPath, "database.json"), databaseJson);
            StandInSettings.Set("GAME_DATABASE", Path.Combine(DataPath, "database.json"));
        }
        Restart(quit: false);
    }

    /// <summary>Quits the program (unless told not to) and starts it again on the same data.</summary>
    public static void Restart(bool quit = true)
    {
        if (quit) Do("quit");
        EngineLoop.Reset();
        // A new process: the game's static fields start over (the stand-ins' own do on EngineLoop.Reset).
        foreach (var t in typeof(GameUIManager).Assembly.GetTypes())
        {
            if (t.ContainsGenericParameters) continue;
            foreach (var f in t.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            t.TypeInitializer?.Invoke(null, null);
        }
        text = new StringWriter();
        Device.Output = output = TextWriter.Synchronized(text);
        Scene.Build();
        Do("wait 5");
    }

    public static void Do(params string[] commands)
    {
        foreach (var command in commands) Device.Execute(command);
    }

    /// <summary>Opens the settings popup, runs the commands there and closes it.</summary>
    public static void Settings(params string[] commands)
    {
        Do("click buttonSettings", "wait 1");
        Do(commands);
        Do("click closeSettings", "wait 1");
    }

    /// <summary>The program quits, its saved user data is edited, and it starts again.</summary>
    public static void EditSaved(Action<UserData> edit)
    {
        Do("quit");
        var path = Path.Combine(DataPath, "UserData.json");
        var user = JsonUtility.FromJson<UserData>(File.ReadAllText(path));
        edit(user);
        File.WriteAllText(path, JsonUtility.ToJson(user));
        Restart(quit: false);
    }

    /// <summary>What the action printed on the console (where Application.OpenURL prints).</summary>
    public static string Printed(Action action)
    {
        var console = Console.Out;
        var printed = new StringWriter();
        Console.SetOut(printed);
        try { action(); } finally { Console.SetOut(console); }
        return printed.ToString();
    }

    /// <summary>A format 0 MIDI file at 120 bpm (480 ticks a beat): `notes` notes of middle C, one every half second from 0 s.</summary>
    public static byte[] Midi(int notes)
    {
        var t = new List<byte> { 0, 0xFF, 0x51, 3, 0x07, 0xA1, 0x20 };
        for (int i = 0; i < notes; i++)
        {
            if (i > 0) t.AddRange(new byte[] { 0x81, 0x70 }); // 240 ticks after the last note's end
            else t.Add(0);
            t.AddRange(new byte[] { 0x90, 60, 100, 0x81, 0x70, 0x80, 60, 0 }); // on, 240 ticks, off
        }
        t.AddRange(new byte[] { 0, 0xFF, 0x2F, 0 });
        var file = new List<byte> { (byte)'M', (byte)'T', (byte)'h', (byte)'d', 0, 0, 0, 6, 0, 0, 0, 1, 0x01, 0xE0, (byte)'M', (byte)'T', (byte)'r', (byte)'k' };
        file.AddRange(BitConverter.GetBytes(t.Count));
        file.Reverse(file.Count - 4, 4);
        file.AddRange(t);
        return file.ToArray();
    }

    /// <summary>
    /// Clicks the tile and lets the load run until play shows or the load fails. Downloads and the road run on threads
    /// in real time, so the simulated frames are paced here to keep the download's 5 s stall timeout meaningful.
    /// </summary>
    public static void Load(string tile = "StageTile(Clone)#1")
    {
        Do("click " + tile);
        for (int i = 0; i < 240 && !Screen().Contains("buttonPause"); i++)
        {
            System.Threading.Thread.Sleep(100);
            Do("wait 0.25");
            var status = GameUIManager.instance.loadStage;
            if (status != AssetBundleStatus.Checking && status != AssetBundleStatus.Done) { Do("wait 3"); return; }
        }
    }

    /// <summary>What `screen` prints now.</summary>
    public static string Screen()
    {
        var before = Log.Length;
        Do("screen");
        return Log.Substring(before);
    }

    /// <summary>Everything printed since the (re)start: log lines and command answers.</summary>
    public static string Log { get { lock (output) return text.ToString(); } }
}
