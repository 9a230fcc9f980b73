using UnityEngine;
using Xunit;

public class loadingtests
{
    [Fact]
    public void new_player_creates_an_account()
    {
        using game g = new game();
        string screen = g.until("Obtaining server info...");
        Assert.Contains("loading/loadingbar/text: ", screen);
        g.create("Ann");
        Assert.Equal("Ann", g.me.name);
        Assert.Equal(g.me.auth, PlayerPrefs.GetString("password"));
        Assert.Contains("PlayerID\t" + g.me.id, System.IO.File.ReadAllText(g.prefs));
    }
}
