using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A new player's game in-process: the server stand-in on 127.0.0.1 and the player's own scenes and commands.
public class game : IDisposable
{
    public gameserver server;
    public player player;
    public readonly string prefs = Path.GetTempFileName();

    public game(bool serve = true, string version = "release1", bool down = false)
    {
        // GetTempFileName creates the file, so it is deleted here; with no prefs file the player
        // starts as a new player.
        File.Delete(prefs);
        player.framems = 5;
        if (serve) start(version, down);
        player = new player(prefs);
    }

    // Starts the server stand-in; a restarted one keeps the players it had.
    public void start(string version = "release1", bool down = false)
    {
        // The restarted server is given the old state, so players and connections survive a stop
        // and start.
        state players = server?.state;
        // A null file means the restarted server writes no state to disk.
        server = new gameserver(null, version, down);
        server.state = players ?? server.state;
        server.start();
    }

    public static double now { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); } }

    public string run(string command)
    {
        return player.run(command);
    }

    // Runs frames until the screen shows text (or no longer does); returns the screen.
    public string until(string text, double seconds = 15, bool shown = true)
    {
        Stopwatch w = Stopwatch.StartNew();
        string screen;
        // Each pass runs one frame, and the assert fails with the current screen once the time is
        // up.
        while ((screen = player.look()).Contains(text) != shown)
        {
            Assert.True(w.Elapsed.TotalSeconds < seconds, (shown ? "never shown: " : "still shown: ") + text + "\n" + screen);
            player.frame();
        }
        return screen;
    }

    // A new player named name, through the create form, on the table screen.
    public void create(string name)
    {
        until("playercreateconfirmbtn");
        run("type playernamefield " + name);
        run("click playercreateconfirmbtn");
        until("== table");
    }

    // A player already known to the server and to this machine's PlayerPrefs, on the table screen.
    public user returning(user u)
    {
        // The auth key and password must match what is written to the prefs file, so the returning
        // login succeeds.
        u.auth = "secret12";
        u.routerhp = 2;
        if (u.lastcollect == 0) u.lastcollect = now;
        if (u.lastmoneycheck == 0) u.lastmoneycheck = now;
        server.state.users.Add(u);
        // The prefs file holds one key and value per line, separated by a tab.
        File.WriteAllText(prefs, "PlayerID\t" + u.id + "\npassword\tsecret12\n");
        player = new player(prefs);
        until("== table");
        return u;
    }

    public user me
    {
        get { return server.state.users.Find(u => u.id == int.Parse(PlayerPrefs.GetString("PlayerID"))); }
    }

    public void Dispose()
    {
        server?.stop();
        engine.reset();
    }
}
