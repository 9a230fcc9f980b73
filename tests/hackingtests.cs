using System;
using UnityEngine;
using Xunit;

public class hackingtests
{
    /// <summary>
    /// routerhp = 2 gives each added user two ports, which check compares against the count of that
    /// user's records.
    /// </summary>
    static game players(params user[] others)
    {
        game g = new game();
        foreach (user u in others)
        {
            u.routerhp = 2;
            g.server.state.users.Add(u);
        }
        return g;
    }

    [Fact]
    public void hacking_lists_players_by_category()
    {
        using game g = players(new user { id = 2, name = "Bob" }, new user { id = 3, name = "Cid", score = 250 },
            new user { id = 4, name = "Dan" }, new user { id = 5, name = "Eve" }, new user { id = 6, name = "Fay" }, new user { id = 7, name = "Gus" });
        user u = g.returning(new user { id = 1, name = "Ann", score = 200 });
        g.run("click computerbtn");
        g.run("click hackingbtn");
        string screen = g.until("row1/name: Ann");
        Assert.Contains("canvas/catlabel: Category F\n", screen);
        Assert.Contains("canvas/catscore: 150", screen);
        Assert.Contains("uponetext: F+", screen);
        Assert.Contains("upthreetext: E\n", screen);
        Assert.Contains("downonetext: F-", screen);
        // Only Cid's 250 beats Ann's 200, so she is second both overall and within the category
        // shown.
        Assert.Contains("row1/score: 200\ncanvas/userrows/row1/globalrank: #2\ncanvas/userrows/row1/catrank: #2\n", screen);
        Assert.Contains("row3/globalrank: #1", screen);
        Assert.Contains("row3/attackbtn [button]", screen);
        Assert.DoesNotContain("row1/attackbtn", screen);
        Assert.Equal("row1", GameObject.Find("youbg").transform.parent.name);
        g.run("click downonebtn");
        screen = g.until("catlabel: Category F-");
        Assert.Contains("row2/name: Bob", screen);
        Assert.DoesNotContain("attackbtn", screen);
        g.run("click downthreebtn");
        g.until("catlabel: Category F-");
        float y = GameObject.Find("userrows").transform.localPosition.y;
        g.run("drag 100 100");
        Assert.Equal(y + 100, GameObject.Find("userrows").transform.localPosition.y);
        g.run("click upthreebtn");
        screen = g.until("catlabel: Category E-");
        Assert.DoesNotContain("row", screen);
        // get_user_list reads score from these live objects, so this change shows when the hacking
        // screen is opened again.
        u.score = 7500;
        g.run("click backtocomputerbtn1");
        g.run("click hackingbtn");
        g.until("catlabel: Category 0+");
    }

    [Fact]
    public void attack_waits_for_free_ports()
    {
        using game g = players(new user { id = 2, name = "Bob" });
        // Neither ended connection has attackergone set, so records gives Ann two entries, which
        // reaches her routerhp of 2, and check answers YOURPORTSFULL.
        g.server.state.connections.Add(new connection { id = 1, attacker = 1, defender = 2, phase = 2 });
        g.server.state.connections.Add(new connection { id = 2, attacker = 1, defender = 2, phase = 2 });
        g.returning(new user { id = 1, name = "Ann" });
        g.run("click computerbtn");
        g.run("click hackingbtn");
        g.run("click row2/attackbtn");
        g.until("portsfullwarning/text: Your ports are full!");
        g.run("click portsfullwarning/okbtn");
        Assert.DoesNotContain("portsfullwarning", g.run("look"));
        // For Ann these now count neither as attacker nor as defender. Bob is still the defender
        // of both, with defendergone false, so his two records fill his ports and the answer
        // becomes TARGETPORTSFULL.
        g.server.state.connections.ForEach(c => { c.attacker = 3; c.attackergone = true; });
        g.run("click row2/attackbtn");
        g.until("portsfullwarning/text: Target ports are full!");
        g.run("click portsfullwarning/okbtn");
        // With no connections left, both players have zero records and check answers OK.
        g.server.state.connections.Clear();
        g.run("click row2/attackbtn");
        g.until("== attackconfig");
    }

    [Fact]
    public void attack_configuration_moves_servers_and_starts()
    {
        using game g = players(new user { id = 2, name = "Bob" });
        user u = g.returning(new user { id = 1, name = "Ann", ownedservers = new[] { 3, 0, 2, 0, 0 } });
        g.run("click computerbtn");
        g.run("click hackingbtn");
        g.run("click row2/attackbtn");
        g.run("click attackconfig/cancelbtn");
        g.until("== hacking");
        g.run("click row2/attackbtn");
        string screen = g.until("owned/server0/count: 3");
        Assert.Contains("owned/server2/count: 2", screen);
        Assert.Contains("totalspeedtext: Speed:0B/s", screen);
        g.run("click owned/server0");
        g.until("countselector/slider [slider 1..3]: 1");
        g.run("slide countselector/slider 2");
        g.until("countselector/count: 2");
        g.run("click countselector/okbtn");
        screen = g.until("equipped/server0/count: 2");
        Assert.Contains("owned/server0/count: 1", screen);
        // Two type-0 servers at 40 each (servers[0][0]) give 80.
        Assert.Contains("totalspeedtext: Speed:80B/s", screen);
        g.run("click equipped/server0");
        g.until("countselector/slider [slider 1..2]: 1");
        g.run("click countselector/okbtn");
        screen = g.until("totalspeedtext: Speed:40B/s");
        Assert.Contains("owned/server0/count: 2", screen);
        g.run("click confirmbtn");
        g.until("== hacking");
        connection c = Assert.Single(g.server.state.connections);
        Assert.Equal(new[] { 1, 0, 0, 0, 0 }, c.attservers);
        // take moves the confirmed counts out of ownedservers: type 0 goes from 3 to 2, and type 2
        // is untouched.
        Assert.Equal(new[] { 2, 0, 2, 0, 0 }, u.ownedservers);
    }

    [Fact]
    public void connections_show_an_attack_its_config_and_abort()
    {
        using game g = players(new user { id = 2, name = "Bob" });
        // A phase-0 attack pushing 2 × 40 = 80 per second against a firewall of 1000000. 0.01% is
        // 100, reached about 1.25 s after t, and 0.02% about 2.5 s after it.
        g.server.state.connections.Add(new connection { id = 1, attacker = 1, defender = 2, firewall = 1000000, t = game.now, attservers = new[] { 2, 0, 0, 0, 0 } });
        user u = g.returning(new user { id = 1, name = "Ann" });
        g.run("click computerbtn");
        g.run("click connectionsbtn");
        string screen = g.until("connection1/name: Bob");
        Assert.Contains("connection1/speed: 80", screen);
        Assert.Contains("portfree", screen);
        g.until("connection1/progress: 0.01%");
        g.until("connection1/progress: 0.02%");
        g.run("click connection1/configbtn");
        g.until("equipped/server0/count: 2");
        g.run("click equipped/server0");
        g.run("click countselector/okbtn");
        g.run("click confirmbtn");
        g.until("== hacking");
        // config_attack first hands the attacker's 2 servers back to Ann and then takes the new
        // count of 1.
        Assert.Equal(new[] { 1, 0, 0, 0, 0 }, g.server.state.connections[0].attservers);
        g.run("click backtocomputerbtn1");
        g.run("click connectionsbtn");
        g.until("connection1/speed: 40");
        g.run("click connection1/abortbtn");
        g.until("connectionE1/downloadprogress: Aborted");
        // An abort in phase 0 runs back, so the server left in the attack returns to Ann: 1 + 1 =
        // 2.
        Assert.Equal(new[] { 2, 0, 0, 0, 0 }, u.ownedservers);
        g.run("click connectionE1/endok");
        Assert.DoesNotContain("connectionE1", g.until("== connections"));
        // end_connection from the attacker only sets attackergone. Bob has not ended it, so the
        // connection stays in the list.
        Assert.True(g.server.state.connections[0].attackergone);
    }

    [Fact]
    public void attacker_downloads_the_money()
    {
        using game g = players(new user { id = 2, name = "Bob", money = 1000 });
        // With 1 of 1000 left at 40 per second, the firewall falls about 25 ms after t. advance
        // then returns the server to Ann and moves the connection to phase 1.
        g.server.state.connections.Add(new connection { id = 1, attacker = 1, defender = 2, firewall = 1000, progress = 999, t = game.now, attservers = new[] { 1, 0, 0, 0, 0 } });
        user u = g.returning(new user { id = 1, name = "Ann" });
        g.run("click computerbtn");
        g.run("click connectionsbtn");
        string screen = g.until("connectionD1/startdownload [button]");
        Assert.Contains("connectionD1/disconnectprogress: Disconnect:\\nNOT STARTED", screen);
        Assert.Equal(new[] { 1, 0, 0, 0, 0 }, u.ownedservers);
        g.run("click connectionD1/startdownload");
        // dlspeed is the download of Ann's equipped router 0, routers[0][2] = 10, added to her
        // moneyspeed and taken from Bob's.
        Assert.Equal(10, u.moneyspeed);
        g.until("connectionD1/downloadprogress: Download:\\n1");
        string shown = g.run("look");
        g.run("wait 0.5");
        Assert.NotEqual(shown, g.run("look"));
        g.run("click connectionD1/endnowbtn");
        connection c = g.server.state.connections[0];
        Assert.Equal(2, c.phase);
        // The result is 10 × seconds since dlstart, so 1 to 20 means 0.1 to 2 seconds of download.
        Assert.InRange(c.result, 1, 20);
        // end takes dlspeed back out of moneyspeed: 10 − 10 = 0.
        Assert.Equal(0, u.moneyspeed);
        g.until("connectionE1/downloadprogress: " + c.result + "$");
    }

    [Fact]
    public void defender_disconnects_the_attacker()
    {
        using game g = players(new user { id = 2, name = "Bob" });
        // Ann is the defender in all three, so records gives them negative ids, which appear as
        // -1, -2 and -3 in the row names.
        g.server.state.connections.Add(new connection { id = 1, attacker = 2, defender = 1, phase = 1, firewall = 20 });
        g.server.state.connections.Add(new connection { id = 2, attacker = 2, defender = 1, phase = 2, result = 15 });
        g.server.state.connections.Add(new connection { id = 3, attacker = 2, defender = 1, firewall = 1000000, t = game.now, attservers = new[] { 1, 0, 0, 0, 0 } });
        g.returning(new user { id = 1, name = "Ann" });
        g.run("click computerbtn");
        g.run("click connectionsbtn");
        string screen = g.until("connectionD-1/startdisconnect [button]");
        Assert.Contains("connectionD-1/downloadprogress: Download:\\nNOT STARTED", screen);
        Assert.Contains("connectionE-2/downloadprogress: -15$", screen);
        Assert.Contains("connection-3/name: Bob", screen);
        // The opposing speed is Bob's one type-0 server, 40.
        Assert.Contains("connection-3/speed: 40", screen);
        Assert.Equal(new Color(242 / 255f, 9 / 255f, 9 / 255f), GameObject.Find("connectionE-2").transform.Find("downloadprogress").GetComponent<UnityEngine.UI.Text>().color);
        // Ann's router 0 gives dcspeed 10, so the disconnect ends at dcstart + 20 / 10 × 1000 =
        // 2000 ms. No download was started, so the result is -1, which is shown as Failed.
        g.run("click connectionD-1/startdisconnect");
        g.until("connectionD-1/disconnectprogress: Disconnect:\\n00:00:01");
        g.run("wait 2");
        g.run("click backtocomputerbtn");
        g.run("click connectionsbtn");
        g.until("connectionE-1/downloadprogress: Failed");
    }
}
