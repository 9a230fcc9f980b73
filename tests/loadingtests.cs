/*
 * Drives the loading and account screens end to end through a game harness, checking its text dump
 * of the screen, the prefs file it writes and the fake server's state. Each test builds and
 * disposes its own games, seeds the server before the screen under test appears, then uses run to
 * click or type and until to wait for a line of screen text. Some tests write the prefs file by
 * hand and start a new player on it, so the game begins with a stored ID and password.
 */
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

public class loadingtests
{
    [Fact]
    public void new_player_creates_an_account()
    {
        using game g = new game();
        // until returns the screen text it matched, so later asserts can check other lines of that
        // same dump.
        string screen = g.until("Obtaining server info...");
        Assert.Contains("loading/loadingbar/text: ", screen);
        g.create("Ann");
        Assert.Equal("Ann", g.me.name);
        // The new account's auth key and ID must reach the prefs file on disk as tab-separated key
        // and value lines.
        Assert.Contains("password\t" + g.me.auth, File.ReadAllText(g.prefs));
        Assert.Contains("PlayerID\t" + g.me.id, File.ReadAllText(g.prefs));
    }

    [Fact]
    public void create_form_refuses_bad_names()
    {
        using game g = new game();
        // Ann already exists on the server, so the third attempt below reaches the duplicate-name
        // check.
        g.server.state.users.Add(new user { id = 1, name = "Ann" });
        g.until("playercreateconfirmbtn");
        g.run("click playercreateconfirmbtn");
        g.until("playercreateerrortext: You must enter a name.");
        g.run("type playernamefield Ann!");
        g.run("click playercreateconfirmbtn");
        // A line break inside a screen text shows in the dump as an escaped backslash-n.
        g.until("playercreateerrortext: Name should only contain\\nallowed characters(A-Z a-z 0-9).");
        g.run("type playernamefield Ann");
        g.run("click playercreateconfirmbtn");
        g.until("playercreateerrortext: This name is already used.");
        // After three refused attempts the server still holds only the seeded user, and no player
        // ID was stored.
        Assert.Single(g.server.state.users);
        Assert.False(PlayerPrefs.HasKey("PlayerID"));
    }

    [Fact]
    public void player_logs_in_with_recovery_password()
    {
        using game g = new game();
        g.server.state.users.Add(new user { id = 1, name = "Ann", auth = "secret12", pwd = "pass1", pwdset = 1, routerhp = 2 });
        g.until("loginbtn");
        g.run("click loginbtn");
        // Opening login and going back must return to the create form before the real login
        // starts.
        g.run("click backbtn");
        g.until("playercreateconfirmbtn");
        g.run("click loginbtn");
        g.run("type loginnamefield Ann");
        g.run("type loginpwdfield wrong");
        g.run("click loginconfirmbtn");
        g.until("loginerrortext: Wrong name or password.");
        g.run("type loginpwdfield pass1");
        g.run("click loginconfirmbtn");
        g.until("== table");
        // A successful login stores the account's ID, auth key and name, not the typed password.
        Assert.Equal("1", PlayerPrefs.GetString("PlayerID"));
        Assert.Equal("secret12", PlayerPrefs.GetString("password"));
        Assert.Equal("Ann", PlayerPrefs.GetString("name"));
    }

    [Fact]
    public void returning_player_goes_straight_to_the_table()
    {
        using game g = new game();
        g.returning(new user { id = 1, name = "Ann" });
        Assert.Equal("Ann", PlayerPrefs.GetString("name"));
    }

    [Fact]
    public void loading_gives_up_on_a_server_that_does_not_answer()
    {
        using game g = new game();
        g.server.state.users.Add(new user { id = 1, name = "Ann", auth = "secret12", routerhp = 2 });
        File.WriteAllText(g.prefs, "PlayerID\t1\npassword\tsecret12\n");
        g.player = new player(g.prefs);
        // Runs up to 2000 frames until the tcp object reports connected, so the stall below starts
        // on a live connection.
        for (int n = 0; n < 2000 && GameObject.Find("tcp")?.GetComponent<tcp>().connected != true; n++) g.player.frame();
        ManualResetEventSlim held = new ManualResetEventSlim();
        // A background thread holds the server state's lock for eight seconds; held.Wait ensures
        // the lock is taken before the wait for the error begins.
        new Thread(() => { lock (g.server.state) { held.Set(); Thread.Sleep(8000); } }) { IsBackground = true }.Start();
        held.Wait();
        g.until("errortext: Cannot connect to\\nthe server.", 20);
    }

    [Fact]
    public void deleted_account_offers_a_new_player()
    {
        using game g = new game();
        // ID 9 matches no user on the empty server, which the game reports as a deleted account.
        File.WriteAllText(g.prefs, "PlayerID\t9\npassword\tsecret12\n");
        g.player = new player(g.prefs);
        g.until("errortext: Your account seems\\nto be deleted.");
        g.run("click newplayerbtn");
        g.create("Bob");
        Assert.Equal("Bob", g.me.name);
    }

    [Fact]
    public void server_status_stops_the_loading()
    {
        using (game g = new game(version: "release2"))
        {
            // An outdated version stops loading with no retry button offered.
            string screen = g.until("errortext: Outdated\\nVersion");
            Assert.DoesNotContain("retrybtn", screen);
        }
        using (game g = new game(down: true))
        {
            // A closed server stops loading but does offer retry.
            g.until("errortext: Server\\nClosed");
            g.until("retrybtn [button]");
        }
        using (game g = new game(serve: false))
        {
            // With nothing listening, start brings the server up and retry carries on to account
            // creation; this expected text has a space after the line break.
            g.until("errortext: Cannot connect to\\n the server.");
            g.start();
            g.run("click retrybtn");
            g.create("Ann");
        }
    }
}
