/*
 * Walks the in-game screens for a returning user seeded on the fake server, checking both the
 * harness's screen dump and the user record the server keeps. Server-side fields are asserted
 * right after a click, while screen text is awaited with until. One test swaps the current culture
 * to check number display, and one stops the server on a timer so a purchase that gets an error
 * answer cannot hang the test. The bank test traces fees through exact sums.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;
using Xunit;

public class screentests
{
    static string text(string name)
    {
        // Reads a Text component directly, for values such as the running cash counter that are
        // compared at two moments.
        return GameObject.Find(name).GetComponent<UnityEngine.UI.Text>().text;
    }

    [Fact]
    public void table_pet_earns_and_collects()
    {
        using game g = new game();
        // lastcollect set well before now lets earnings build up; the counter then reads 10K$.
        user u = g.returning(new user { id = 1, name = "Ann", lastcollect = game.now - 36000000 });
        string screen = g.until("table/petcounter: 10K$");
        Assert.Contains("table/routerhp: 2/2", screen);
        // Collecting moves the counter's amount into the user's money on the server at once; the
        // change animation follows on screen.
        g.run("click petbtn");
        Assert.Equal(10000, u.money);
        screen = g.until("moneychange/newmoneytext: 10K$");
        Assert.Contains("moneychange/oldmoneytext: 0$", screen);
        Assert.Contains("moneychange/moneychangetext: 10K$", screen);
        // After collecting, the counter restarts at 0$ and then earns again.
        g.until("table/petcounter: 0$");
        g.until("table/petcounter: 3$");
        g.run("click computerbtn");
        g.until("== computer");
    }

    [Fact]
    public void computer_shows_cash_and_opens_every_screen()
    {
        using game g = new game();
        g.returning(new user { id = 1, name = "Ann", money = 1000, moneyspeed = 100 });
        g.run("click computerbtn");
        string screen = g.until("computer/moneyspeedtext: 100$/s");
        Assert.Contains("computer/playernametext: Ann", screen);
        // The clock must show as two-digit hours and minutes on its own line.
        Assert.Matches(@"(?m)^computer/time: \d\d:\d\d$", screen);
        string cash = text("moneycounter");
        g.run("wait 0.5");
        // With moneyspeed 100 the cash counter must change within half a second.
        Assert.NotEqual(cash, text("moneycounter"));
        // Each screen opens from its "<name>btn" button and closes with its listed back button;
        // hacking's back button is backtocomputerbtn1.
        foreach (string[] s in new[] { new[] { "hacking", "backtocomputerbtn1" }, new[] { "eshop", "backtocomputerbtn" },
            new[] { "connections", "backtocomputerbtn" }, new[] { "bank", "backtocomputerbtn" }, new[] { "help", "backtocomputerbtn" },
            new[] { "settings", "backtocomputerbtn" } })
        {
            g.run("click " + s[0] + "btn");
            g.until("== " + s[0]);
            g.run("click " + s[1]);
            g.until("== computer");
        }
        g.run("click backtotablebtn");
        g.until("== table");
    }

    [Fact]
    public void computer_reads_the_server_numbers_in_a_comma_culture()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // Comma decimals and dot grouping; the old culture is restored in finally so later tests
        // keep theirs.
        CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo.CurrentCulture = comma;
        try
        {
            using game g = new game();
            g.returning(new user { id = 1, name = "Ann", moneyspeed = 12.5 });
            g.run("click computerbtn");
            // A speed of 12.5 must come through from the server and show with the culture's comma.
            g.until("computer/moneyspeedtext: 12,5$/s");
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void eshop_sells_pets()
    {
        using game g = new game();
        user u = g.returning(new user { id = 1, name = "Ann", money = 50000 });
        g.run("click computerbtn");
        g.run("click eshopbtn");
        // With 50000, pet 1 at 40K$ is buyable, while pet 2 at 200K$ shows a no-money text in
        // place of a buy button.
        string screen = g.until("petrow1/buybtn/price: 40K$");
        Assert.Contains("petrow1/speedtext: Speed:\\n0.5K$/min", screen);
        Assert.Contains("petrow1/capacitytext: Capacity:\\n25K$", screen);
        Assert.Contains("petrow2/nomoneytext: 200K$", screen);
        Assert.DoesNotContain("petrow2/buybtn", screen);
        g.run("click petrow1/buybtn");
        Assert.Equal("11", u.ownedpets);
        // 50000 less the 40000 price leaves 10000.
        Assert.Equal(10000, u.money);
        g.until("petrow1/equipbtn [button]");
        double collected = u.lastcollect;
        g.run("click petrow1/equipbtn");
        Assert.Equal(1, u.equippedpet);
        // Equipping moves lastcollect forward.
        Assert.True(u.lastcollect > collected);
        screen = g.until("petrow1/equippedtext");
        // Once pet 1 is equipped, pet 0 offers an equip button again.
        Assert.Contains("petrow0/equipbtn [button]", screen);
    }

    [Fact]
    public void eshop_sells_servers_and_routers()
    {
        using game g = new game();
        user u = g.returning(new user { id = 1, name = "Ann", money = 1000 });
        g.run("click computerbtn");
        g.run("click eshopbtn");
        g.run("click serverslabelbtn");
        // 1000 cannot cover the 1.5K server, so no buy button yet.
        g.until("serverrow0/nomoneytext: 1.5K$");
        // After moneyspeed is raised and user data reloaded, the buy button must appear while the
        // money on record is still 1000.
        u.moneyspeed = 1000;
        GameObject.Find("tcp").GetComponent<tcp>().reload_user_data();
        g.until("serverrow0/buybtn [button]");
        g.run("click serverrow0/buybtn");
        Assert.Equal(1, u.ownedservers[0]);
        g.until("serverrow0/ownedtext: Owned: 1x");
        u.moneyspeed = 0;
        u.money = 100000;
        GameObject.Find("tcp").GetComponent<tcp>().reload_user_data();
        g.run("click routerslabelbtn");
        g.run("click routerrow1/buybtn");
        g.until("routerrow1/ownedtext: Owned: 1");
        g.run("click routerrow1/equipnewbtn");
        Assert.Equal(1, u.equippedrouter);
        // Equipping router 1 sets routerhp to 5.
        Assert.Equal(5, u.routerhp);
        // Without the user the next purchase gets an error answer; the timer stops the server
        // after 3 seconds as a fallback, and the stopwatch requires the click to return within 2.
        g.server.state.users.Remove(u);
        using Timer stop = new Timer(_ => g.server.stop(), null, 3000, Timeout.Infinite);
        Stopwatch w = Stopwatch.StartNew();
        g.run("click routerrow1/buybtn");
        Assert.True(w.Elapsed.TotalSeconds < 2, "an error answer left the game waiting");
    }

    [Fact]
    public void eshop_warns_before_a_router_ends_connections()
    {
        using game g = new game();
        g.server.state.users.Add(new user { id = 2, name = "Bob", routerhp = 2 });
        // Bob's connection against Ann, stamped now, counts as still active.
        g.server.state.connections.Add(new connection { id = 1, attacker = 2, defender = 1, firewall = 1000000, t = game.now });
        user u = g.returning(new user { id = 1, name = "Ann", money = 100, ownedrouters = new[] { 1, 1, 0, 0, 0 } });
        g.run("click computerbtn");
        g.run("click eshopbtn");
        g.run("click routerslabelbtn");
        g.run("click routerrow1/equipnewbtn");
        g.until("routerwarning/text: Some incoming connection(s) are still active, switching router will cause loss of all money immediately.\\n\\nProceed?");
        g.run("click routerwarning/nobtn");
        Assert.DoesNotContain("routerwarning", g.until("== eshop"));
        // Answering no leaves router 0 equipped.
        Assert.Equal(0, u.equippedrouter);
        g.run("click routerrow1/equipnewbtn");
        g.run("click routerwarning/yesbtn");
        Assert.Equal(1, u.equippedrouter);
        // Answering yes equips the router, takes all of Ann's money and marks the connection with
        // result -2.
        Assert.Equal(0, u.money);
        Assert.Equal(-2, g.server.state.connections[0].result);
    }

    [Fact]
    public void bank_moves_money()
    {
        using game g = new game();
        user u = g.returning(new user { id = 1, name = "Ann", money = 1000 });
        g.run("click computerbtn");
        g.run("click bankbtn");
        g.until("bank/bankmoneytext: Money in bank:0");
        g.run("click amountbtn");
        foreach (string k in new[] { "btn1", "btn2", "btn0", "btn5" }) g.run("click " + k);
        // Typing 1, 2, 0, 5 builds 1205; backspace drops the last digit to 120, and the fee is
        // 10%, 12.
        g.until("keybamounttext: 1205$");
        g.run("click btnbackspace");
        string screen = g.until("keybamounttext: 120$");
        Assert.Contains("keybfeetext: 12$", screen);
        g.run("click btnenter");
        screen = g.until("bank/amounttext: 120$");
        Assert.Contains("bank/feetext: 12$", screen);
        Assert.Contains("bank/withdrawnomoney", screen);
        g.run("click depositbtn");
        // Depositing 120 takes 120 from cash (1000 to 880) and banks 120 less the 12 fee, 108.
        Assert.Equal(880, u.money, 3);
        Assert.Equal(108, u.bankmoney, 3);
        g.until("bank/bankmoneytext: Money in bank:108");
        g.until("bank/cashtext: Cash:0.88K$");
        g.run("click withdrawallbtn");
        // Withdrawing all 108 also loses 10%, adding 97.2 for 977.2 cash.
        Assert.Equal(880 + 108 * 0.9, u.money, 3);
        g.run("click depositallbtn");
        Assert.True(u.money < 1);
        // Depositing everything leaves under 1 in cash, so the deposit button gives way to the
        // no-money text.
        g.until("bank/depositnomoney");
        // look returns the current screen without waiting.
        Assert.DoesNotContain("bank/depositbtn", g.run("look"));
    }

    [Fact]
    public void help_scrolls()
    {
        using game g = new game();
        g.returning(new user { id = 1, name = "Ann" });
        g.run("click computerbtn");
        g.run("click helpbtn");
        g.until("== help");
        g.run("drag 100 300");
        // The drag must move the scrollable content to y 300.
        Assert.Equal(300, GameObject.Find("scrollable").transform.localPosition.y);
        g.run("click backtocomputerbtn");
        g.until("== computer");
    }

    [Fact]
    public void settings_sets_a_recovery_password()
    {
        using game g = new game();
        user u = g.returning(new user { id = 1, name = "Ann" });
        g.run("click computerbtn");
        g.run("click settingsbtn");
        g.until("== settings");
        g.run("click statuschangebtn");
        g.until("pwdlabeltext: Set new password:");
        g.run("type pwdtextfield abc");
        g.run("click inputchagebtn");
        // Passwords under 4 characters are refused before the character check.
        g.until("inputerrortext: Password must have at least 4 characters.");
        g.run("type pwdtextfield ab!d");
        g.run("click inputchagebtn");
        // Non-alphanumeric passwords are refused with the same wording as the name check.
        g.until("inputerrortext: Name should only contain allowed characters(A-Z a-z 0-9).");
        g.run("type pwdtextfield abcd");
        g.run("click inputchagebtn");
        g.until("pwdlabeltext: Confirm password:");
        g.run("type pwdtextfield abce");
        g.run("click inputchagebtn");
        g.until("statusgroup/errortext: Passwords do not match.");
        // A mismatched confirmation ends the flow with an error and leaves pwdset at 0, so it has
        // to be started again.
        Assert.Equal(0, u.pwdset);
        g.run("click statuschangebtn");
        g.run("type pwdtextfield abcd");
        g.run("click inputchagebtn");
        g.run("type pwdtextfield abcd");
        g.run("click inputchagebtn");
        g.until("pwdstatustext: OK");
        Assert.Equal("abcd", u.pwd);
        // Deleting prefs and starting a new player gives a fresh start on the login screen, where
        // the new password must log Ann in.
        System.IO.File.Delete(g.prefs);
        g.player = new player(g.prefs);
        g.until("loginbtn");
        g.run("click loginbtn");
        g.run("type loginnamefield Ann");
        g.run("type loginpwdfield abcd");
        g.run("click loginconfirmbtn");
        g.until("== table");
    }
}
