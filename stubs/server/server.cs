// Stand-in for the game's server: not the real one, which can't be had. It answers what the
// scripts send (tcp.cs, loadingbarcontrol.cs) in the form they read, keeps the players in memory
// (and in the --state file) and applies the plain rules of shared/protocol.md. 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

/// <summary>
/// Serves two loopback ports, with one background thread per client. Each ';'-ended ASCII message
/// is split on ':' and answered under a lock on the state object, and when a file is given the
/// whole state is written to it after every message. Cash grows by moneyspeed per second since
/// lastmoneycheck, and settle fixes that into money before each change. An attack connection moves
/// through phase 0 (servers pushing progress toward the firewall), phase 1 (download or disconnect)
/// and phase 2 (ended). It stays listed until both sides send end_connection.
/// </summary>
public class user
{
    public int id, equippedpet, equippedrouter, routerhp, score, pwdset;
    public string name, auth, pwd;
    public string ownedpets = "1";
    public int[] ownedservers = new int[5];
    public int[] ownedrouters = { 1, 0, 0, 0, 0 };
    public double money, lastcollect, bankmoney, moneyspeed, lastmoneycheck;
}

public class connection
{
    public int id, attacker, defender, phase; // phase: 0 attack, 1 download, 2 ended
    public int[] attservers = new int[5], defservers = new int[5];
    public double firewall, t, progress, result;
    public double dlspeed = -1, dlstart = -1, dcspeed = -1, dcstart = -1;
    public bool attackergone, defendergone;
}

public class state
{
    public List<user> users = new List<user>();
    public List<connection> connections = new List<connection>();
}

public class gameserver
{
    // The server's copies of the scripts' tables.
    static readonly double[][] pets = { // price, $/minute, capacity
        new[] { 0d, 200d, 10000d }, new[] { 40000d, 500d, 25000d }, new[] { 200000d, 1800d, 75000d },
        new[] { 500000d, 3200d, 125000d }, new[] { 1000000d, 7000d, 240000d }, new[] { 2500000d, 35000d, 1000000d } };
    static readonly double[][] servers = { // speed, price
        new[] { 40d, 1500d }, new[] { 120d, 4400d }, new[] { 250d, 10000d }, new[] { 520d, 17000d }, new[] { 1000d, 35000d } };
    static readonly double[][] routers = { // firewall, price, download, HP
        new[] { 1000000d, 5000d, 10d, 2d }, new[] { 2500000d, 30000d, 40d, 5d }, new[] { 5100000d, 100000d, 75d, 10d },
        new[] { 11200000d, 400000d, 120d, 21d }, new[] { 22500000d, 1000000d, 230d, 32d } };
    static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true };
    static readonly System.Random random = new System.Random();

    public state state = new state();
    readonly string file, version;
    readonly bool down;
    readonly List<TcpListener> listeners = new List<TcpListener>();
    readonly List<TcpClient> clients = new List<TcpClient>();

    public gameserver(string file = null, string version = "release1", bool down = false)
    {
        this.file = file;
        this.version = version;
        this.down = down;
        if (file != null && File.Exists(file)) state = JsonSerializer.Deserialize<state>(File.ReadAllText(file), json);
    }

    public static void Main(string[] args)
    {
        int s = Array.IndexOf(args, "--state"), v = Array.IndexOf(args, "--version");
        new gameserver(s >= 0 ? args[s + 1] : null, v >= 0 ? args[v + 1] : "release1", args.Contains("--down")).start();
        Console.WriteLine("server stand-in listening on 127.0.0.1:1240 (game) and 127.0.0.1:1241 (info)");
        Thread.Sleep(Timeout.Infinite);
    }

    public void start()
    {
        foreach (int port in new[] { 1240, 1241 })
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, port);
            l.Start();
            listeners.Add(l);
            new Thread(() => accept(l, port)) { IsBackground = true }.Start();
        }
    }

    public void stop()
    {
        lock (clients)
        {
            listeners.ForEach(l => l.Stop());
            clients.ForEach(c => c.Close());
        }
    }

    void accept(TcpListener l, int port)
    {
        try
        {
            while (true)
            {
                TcpClient c = l.AcceptTcpClient();
                lock (clients) clients.Add(c);
                new Thread(() => serve(c, port)) { IsBackground = true }.Start();
            }
        }
        catch (SocketException) { }
        catch (ObjectDisposedException) { }
    }

    void serve(TcpClient c, int port)
    {
        try
        {
            NetworkStream s = c.GetStream();
            byte[] buffer = new byte[4096];
            string pending = string.Empty;
            int n;
            while ((n = s.Read(buffer, 0, buffer.Length)) > 0)
            {
                pending += Encoding.ASCII.GetString(buffer, 0, n);
                int end;
                while ((end = pending.IndexOf(';')) >= 0)
                {
                    string message = pending.Substring(0, end);
                    pending = pending.Substring(end + 1);
                    if (port == 1241 && message == "exit")
                    {
                        c.Close();
                        return;
                    }
                    string answer;
                    lock (state)
                    {
                        answer = (port == 1241 ? info(message) : handle(message)) + ";";
                        if (file != null) File.WriteAllText(file, JsonSerializer.Serialize(state, json));
                    }
                    s.Write(Encoding.ASCII.GetBytes(answer));
                }
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
        catch (InvalidOperationException) { }
        c.Close();
    }

    string info(string message)
    {
        if (message != "get_status") return "INTERNALERR";
        return down ? "OK:DOWN" : "OK:UP:" + version;
    }

    static double now { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); } }

    static string num(double d)
    {
        return d.ToString(CultureInfo.InvariantCulture);
    }

    user find(int id)
    {
        return state.users.Find(u => u.id == id);
    }

    static double cash(user u)
    {
        return u.money + (now - u.lastmoneycheck) * u.moneyspeed / 1000;
    }

    static void settle(user u)
    {
        u.money = cash(u);
        u.lastmoneycheck = now;
    }

    string handle(string message)
    {
        string[] f = message.Split(':');
        int id = -1;
        user u = f.Length > 1 && int.TryParse(f[1], out id) ? find(id) : null;
        int arg = 0;
        double amount = 0;
        if (f.Length > 2)
        {
            int.TryParse(f[2], out arg);
            double.TryParse(f[2], NumberStyles.Float, CultureInfo.InvariantCulture, out amount);
        }
        connection c = u == null ? null : state.connections.Find(x => arg > 0 ? x.attacker == u.id && x.id == arg : x.defender == u.id && x.id == -arg);
        switch (f[0])
        {
            case "get_auth_key":
                return id != -1 && u == null ? "USERNOTEXISTSERR" : "auth:" + random.Next(1, 1000000);
            case "auth":
                return "OK";
            case "get_time":
                return "OK:" + num(now);
            case "create_user":
                if (state.users.Any(x => x.name == f[1])) return "NAMEUSEDERR";
                u = new user { id = state.users.Count == 0 ? 1 : state.users.Max(x => x.id) + 1, name = f[1], lastcollect = now, lastmoneycheck = now, routerhp = (int)routers[0][3] };
                u.auth = new string(Enumerable.Range(0, 8).Select(i => "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789"[random.Next(62)]).ToArray());
                state.users.Add(u);
                return "OK:" + u.id + ":" + u.auth;
            case "log_in":
                u = state.users.Find(x => x.name == f[1] && x.pwdset == 1 && x.pwd == f[2]);
                return u == null ? "USERNOTEXISTSERR" : "OK:" + u.id + ":" + u.auth;
            case "get_user_list":
                return "OK!" + string.Join("+", state.users.Select(x => x.id + ":" + x.name + ":" + x.score));
        }
        if (u == null) return f[0] == "get_user_data" ? "USERNOTEXISTSERR" : "INTERNALERR";
        switch (f[0])
        {
            case "get_user_data":
                return "OK:" + string.Join(":", u.name, num(u.money), num(u.lastcollect), u.ownedpets, u.equippedpet,
                    string.Join(",", u.ownedservers), string.Join(",", u.ownedrouters), u.equippedrouter,
                    string.Join(",", records(u)), u.routerhp, num(u.bankmoney), u.score, num(u.moneyspeed), num(u.lastmoneycheck), u.pwdset);
            case "get_other_user_data":
                return "OK:" + u.name;
            case "collect":
                settle(u);
                double[] pet = pets[u.equippedpet];
                u.money += Math.Min(Math.Floor((now - u.lastcollect) * pet[1] / 60000), pet[2]);
                u.lastcollect = now;
                return "OK:" + num(u.money) + ":" + num(u.lastcollect);
            case "buy_pet":
                if (arg < pets.Length && (arg >= u.ownedpets.Length || u.ownedpets[arg] != '1') && cash(u) >= pets[arg][0])
                {
                    settle(u);
                    u.money -= pets[arg][0];
                    char[] owned = u.ownedpets.PadRight(Math.Max(arg + 1, u.ownedpets.Length), '0').ToCharArray();
                    owned[arg] = '1';
                    u.ownedpets = new string(owned);
                }
                return "OK:" + num(u.money);
            case "equip_pet":
                if (arg < u.ownedpets.Length && u.ownedpets[arg] == '1') u.equippedpet = arg;
                return "OK";
            case "buy_server":
                buy(u, u.ownedservers, arg, servers[arg][1]);
                return "OK";
            case "buy_router":
                buy(u, u.ownedrouters, arg, routers[arg][1]);
                return "OK";
            case "equip_router":
                if (u.ownedrouters[arg] > 0)
                {
                    foreach (connection o in state.connections.Where(x => x.phase < 2 && (x.attacker == u.id || x.defender == u.id)).ToList())
                    {
                        end(o, -2, now);
                        if (o.defender == u.id) u.money = 0;
                    }
                    u.equippedrouter = arg;
                    u.routerhp = (int)routers[arg][3];
                }
                return "OK";
            case "change_password":
                u.pwd = f[2];
                u.pwdset = 1;
                return "OK";
            case "bank_deposit":
                settle(u);
                if (amount > 0 && amount <= u.money)
                {
                    u.money -= amount;
                    u.bankmoney += amount * 0.9;
                }
                return "OK";
            case "bank_withdraw":
                if (amount > 0 && amount <= u.bankmoney)
                {
                    settle(u);
                    u.bankmoney -= amount;
                    u.money += amount * 0.9;
                }
                return "OK";
            case "check_start_attack":
                return check(u, find(int.Parse(f[2])));
            case "start_attack":
                user target = find(arg);
                if (check(u, target) == "OK")
                {
                    connection a = new connection { id = state.connections.Count == 0 ? 1 : state.connections.Max(x => x.id) + 1, attacker = u.id, defender = target.id,
                        firewall = routers[target.equippedrouter][0], t = now };
                    take(u, a.attservers, f[3]);
                    state.connections.Add(a);
                }
                return "OK";
            case "config_attack":
                if (c != null && c.phase == 0)
                {
                    c.progress = progress(c);
                    c.t = now;
                    int[] side = arg > 0 ? c.attservers : c.defservers;
                    for (int i = 0; i < side.Length; i++) u.ownedservers[i] += side[i];
                    take(u, side, f[3]);
                }
                return "OK";
            case "check_connections":
                foreach (connection o in state.connections.Where(x => x.attacker == u.id || x.defender == u.id).ToList()) advance(o);
                return "OK";
            case "abort_connection":
                if (c != null && arg > 0 && c.phase == 0) end(c, -2, now);
                return "OK";
            case "start_download":
                if (c != null && arg > 0 && c.phase == 1 && c.dlspeed < 0)
                {
                    user d = find(c.defender);
                    settle(u);
                    settle(d);
                    c.dlspeed = routers[u.equippedrouter][2];
                    c.dlstart = now;
                    u.moneyspeed += c.dlspeed;
                    d.moneyspeed -= c.dlspeed;
                }
                return "OK";
            case "start_disconnect":
                if (c != null && arg < 0 && c.phase == 1 && c.dcspeed < 0)
                {
                    c.dcspeed = routers[u.equippedrouter][2];
                    c.dcstart = now;
                }
                return "OK";
            case "end_now_connection":
                if (c != null && arg > 0 && c.phase == 1) end(c, c.dlspeed < 0 ? 0 : c.dlspeed * (now - c.dlstart) / 1000, now);
                return "OK";
            case "end_connection":
                if (c != null && c.phase == 2)
                {
                    if (arg > 0) c.attackergone = true; else c.defendergone = true;
                    if (c.attackergone && c.defendergone) state.connections.Remove(c);
                }
                return "OK";
        }
        return "INTERNALERR";
    }

    static void buy(user u, int[] owned, int item, double price)
    {
        if (cash(u) < price) return;
        settle(u);
        u.money -= price;
        owned[item]++;
    }

    // The player's records: every connection he has not removed with end_connection.
    IEnumerable<string> records(user u)
    {
        foreach (connection c in state.connections)
        {
            bool att = c.attacker == u.id;
            if (att ? c.attackergone : c.defender != u.id || c.defendergone) continue;
            string head = (att ? c.id : -c.id) + "/" + (att ? c.defender : c.attacker);
            if (c.phase == 2) yield return "E" + head + "/" + num(c.result);
            else if (c.phase == 1) yield return "D" + head + "/0/" + string.Join("/", new[] { c.firewall, c.dlspeed, c.dlstart, c.dcspeed, c.dcstart }.Select(num));
            else
            {
                int[] own = att ? c.attservers : c.defservers, theirs = att ? c.defservers : c.attservers;
                int n = Array.FindLastIndex(own, s => s > 0) + 1;
                string list = n == 0 ? "0" : string.Join("!", own.Take(n));
                yield return head + "/0/" + list + "/" + num(speed(own)) + "/" + num(c.firewall) + "/" + num(c.t) + "/" + num(c.progress) + "/0/" + num(speed(theirs));
            }
        }
    }

    string check(user u, user target)
    {
        if (records(u).Count() >= u.routerhp) return "YOURPORTSFULL";
        if (target == null || records(target).Count() >= target.routerhp) return "TARGETPORTSFULL";
        return "OK";
    }

    static double speed(int[] counts)
    {
        return counts.Select((n, i) => n * servers[i][0]).Sum();
    }

    static double progress(connection c)
    {
        return c.progress + Math.Max(0, speed(c.attservers) - speed(c.defservers)) * (now - c.t) / 1000;
    }

    // Moves counts (joined by '!', each at most what is owned) out of the player's servers into side.
    static void take(user u, int[] side, string counts)
    {
        string[] s = counts.Split('!');
        for (int i = 0; i < side.Length; i++)
        {
            side[i] = i < s.Length ? Math.Clamp(int.Parse(s[i]), 0, u.ownedservers[i]) : 0;
            u.ownedservers[i] -= side[i];
        }
    }

    void advance(connection c)
    {
        if (c.phase == 0 && progress(c) >= c.firewall)
        {
            back(c);
            c.progress = c.firewall;
            c.phase = 1;
        }
        else if (c.phase == 1 && c.dcspeed > 0)
        {
            double end = c.dcstart + c.firewall / c.dcspeed * 1000;
            if (now >= end) this.end(c, c.dlspeed < 0 ? -1 : c.dlspeed * (end - c.dlstart) / 1000, end);
        }
    }

    // Both sides' servers go back to their owners.
    void back(connection c)
    {
        user a = find(c.attacker), d = find(c.defender);
        for (int i = 0; i < c.attservers.Length; i++)
        {
            a.ownedservers[i] += c.attservers[i];
            d.ownedservers[i] += c.defservers[i];
        }
        c.attservers = new int[5];
        c.defservers = new int[5];
    }

    // Ends c at time 'at' with result (money moved, -1 failed, -2 aborted).
    void end(connection c, double result, double at)
    {
        user a = find(c.attacker), d = find(c.defender);
        if (c.phase == 0) back(c);
        settle(a);
        settle(d);
        if (c.dlspeed > 0)
        {
            a.moneyspeed -= c.dlspeed;
            d.moneyspeed += c.dlspeed;
            double late = c.dlspeed * (now - at) / 1000;
            a.money -= late;
            d.money += late;
        }
        c.phase = 2;
        c.result = result;
    }
}
