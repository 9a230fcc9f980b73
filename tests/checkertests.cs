using Xunit;

public class checkertests
{
    [Fact]
    public void game_goes_on_when_the_server_comes_back()
    {
        using game g = new game();
        // A lastcollect far in the past makes the click on petbtn collect the first pet's full
        // capacity, so the expected money is exactly 10000.
        user u = g.returning(new user { id = 1, name = "Ann", lastcollect = 1 });
        g.server.stop();
        g.run("click petbtn");
        g.until("disconnected/reboottext: Reboot in");
        g.start();
        // Waits up to 10 seconds for the disconnected panel to go, so the click afterwards reaches
        // a connected server.
        g.until("disconnected", 10, false);
        g.run("click petbtn");
        Assert.Equal(10000, u.money);
        g.run("click computerbtn");
        g.until("== computer");
    }

    [Fact]
    public void loading_comes_back_when_the_server_does_not()
    {
        using game g = new game();
        g.returning(new user { id = 1, name = "Ann" });
        g.server.stop();
        g.run("click petbtn");
        g.until("disconnected/reboottext: Reboot in");
        g.until("errortext: Cannot connect to\\n the server.", 25);
        g.until("retrybtn [button]");
    }
}
