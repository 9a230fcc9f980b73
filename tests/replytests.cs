/*
 * Runs tcp against a loopback listener thread that splits incoming ASCII on semicolons and writes
 * back each answer piece with a pause, so one reply can reach tcp over several reads. connects
 * drives tcp.init against it on port 1240; the pieces test instead points tcp.client at a listener
 * on a free port, calls reload_user_data directly and checks the prefs it stored.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// tcp's reading of the server's replies, against a server that answers each message with the pieces
// that answer() gives, a moment apart.
public class replytests
{
    static TcpListener server(int port, Func<string, string[]> answer)
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, port);
        l.Start();
        new Thread(() =>
        {
            try
            {
                using TcpClient c = l.AcceptTcpClient();
                NetworkStream s = c.GetStream();
                byte[] b = new byte[256];
                string pending = string.Empty;
                int n;
                while ((n = s.Read(b, 0, b.Length)) > 0)
                {
                    pending += Encoding.ASCII.GetString(b, 0, n);
                    // Each message ends with ';': every complete one is answered and the rest
                    // stays in pending for the next read, so "a;b" answers "a" and keeps "b".
                    for (int end; (end = pending.IndexOf(';')) >= 0; pending = pending.Substring(end + 1))
                    {
                        foreach (string p in answer(pending.Substring(0, end)))
                        {
                            s.Write(Encoding.ASCII.GetBytes(p));
                            // The pause makes each piece likely to arrive as a separate read.
                            Thread.Sleep(100);
                        }
                    }
                }
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
        return l;
    }

    static tcp client()
    {
        engine.reset();
        // Appending ".none" gives a path with no file yet, so each client starts from empty prefs.
        PlayerPrefs.use(Path.GetTempFileName() + ".none");
        tcp t = (tcp)new GameObject("tcp").AddComponent(typeof(tcp));
        t.server = "127.0.0.1";
        return t;
    }

    // Runs tcp.init as a coroutine, one step a moment; true if it connected.
    static bool connects(Func<string, string[]> answer)
    {
        TcpListener l = server(1240, answer);
        try
        {
            tcp t = client();
            IEnumerator e = t.init(false);
            while (e.MoveNext()) Thread.Sleep(50);
            return t.connected;
        }
        finally
        {
            l.Stop();
        }
    }

    [Fact]
    public void init_connects_only_once_authenticated()
    {
        // The same exchange with "auth:x" instead of "auth:42" must leave tcp unconnected.
        Assert.True(connects(m => new[] { m.StartsWith("get_auth_key") ? "auth:42;" : m == "get_time" ? "OK:1000;" : "OK;" }));
        Assert.False(connects(m => new[] { m.StartsWith("get_auth_key") ? "auth:x;" : m == "get_time" ? "OK:1000;" : "OK;" }));
    }

    [Fact]
    public void user_data_is_read_when_it_comes_in_pieces()
    {
        // Port 0 lets the system pick a free port; the reply is split after "1:1", so reading must
        // go on until the closing ';'.
        TcpListener l = server(0, m => new[] { "OK:Ann:1000.5:1:1", ":0:0,0,0,0,0:1,0,0,0,0:0::2:0:0:0:1:0;" });
        try
        {
            tcp t = client();
            t.client = new TcpClient("127.0.0.1", ((IPEndPoint)l.LocalEndpoint).Port);
            t.reload_user_data();
            Assert.Equal("1", PlayerPrefs.GetString("ownedpets"));
            Assert.Equal("0,0,0,0,0", PlayerPrefs.GetString("ownedservers"));
            Assert.Equal("0", PlayerPrefs.GetString("pwdset"));
        }
        finally
        {
            l.Stop();
        }
    }
}
