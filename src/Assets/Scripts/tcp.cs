/*
 * Keeps one TCP connection to the game server open across scenes and wraps each game action as a
 * semicolon-terminated ASCII text command. The init coroutine opens the socket and runs a
 * challenge-response login through get_auth. It then asks for the server time to compute
 * timechange, and on the first call starts checker. Checker probes the link, re-runs init when the
 * probe goes unanswered, and falls back to the loading scene after ten seconds without success.
 * The action methods each write one command and read until a chunk holding ';' arrives; most call
 * reload_user_data on an OK reply, which copies the player record into PlayerPrefs and sets
 * reload.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Security.Cryptography;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Start keeps this object alive across scene loads, so other scripts can use id, timestamp,
/// connected, the stats tables and the action methods from any scene.
/// </summary>
public class tcp : MonoBehaviour
{
    /// <summary>
    /// Stream assigned by init after connecting; checker and testcallback use this field, while the
    /// action methods take a local stream from client.
    /// </summary>
    public NetworkStream stream = null;

    /// <summary>
    /// Overlay shown by checker while a link probe is unanswered; destroyed together with this
    /// object when reconnecting gives up.
    /// </summary>
    public GameObject disconnected;
    public GameObject moneychange;

    /// <summary>
    /// Shows the countdown "Reboot in N" while checker waits for a reconnect.
    /// </summary>
    public Text reboottext;

    /// <summary>
    /// Set by init before connecting and cleared by connectcallback once the client is connected,
    /// which ends init's wait early; reload_user_data also clears it.
    /// </summary>
    bool working = false;
    /// <summary>
    /// Set before each probe write in checker and cleared by testcallback when that write completes
    /// on a connected client; still being true after the wait means the link counts as lost.
    /// </summary>
    bool testworking = false;
    /// <summary>
    /// Server clock minus local UTC clock in milliseconds, measured once per successful init and
    /// added in timestamp.
    /// </summary>
    double timechange = 0;

    /// <summary>
    /// Player id read from PlayerPrefs by init, -1 until a numeric one is found; it is embedded in
    /// most commands.
    /// </summary>
    public int id = -1;

    /// <summary>
    /// Becomes true only after both login and time sync succeed within one init run.
    /// </summary>
    bool _connected = false;
    /// <summary>
    /// True while init runs; checker's reconnect wait ends when init clears it.
    /// </summary>
    bool connecting = false;

    /// <summary>
    /// Set after successful actions and user data reloads; this class never clears it.
    /// </summary>
    public bool reload = false;
    /// <summary>
    /// Gate for checker, which waits for it before its first probe and again before reloading user
    /// data after a reconnect.
    /// </summary>
    public bool checkerallowed = false;

    /// <summary>
    /// Passed to IPAddress.Parse, so it must be an IP literal rather than a host name.
    /// </summary>
    public string server = "203.0.113.10";
    private int port = 1240;

    /// <summary>
    /// Replaced with a fresh TcpClient on each init, because a closed client cannot connect again.
    /// </summary>
    public TcpClient client = new TcpClient();
    /// <summary>
    /// Cleared while checker reconnects and set again afterwards, so readers of eventsenabled can
    /// hold back during an outage.
    /// </summary>
    bool _eventsenabled = true;

    public int attackon;
    public int routertoequipid;
    /// <summary>
    /// Appended as-is after the target id in the start_attack and config_attack commands, so
    /// callers set it before calling those.
    /// </summary>
    public string attackservers;

    public int startorconfig;

    /// <summary>
    /// Table of five entries, each a name and two doubles; this class does not read it.
    /// </summary>
    public object[][] serversstats = {
        new object[] { "T1823", 40.0d, 1500.0d },
        new object[] { "UAHW", 120.0d, 4400.0d },
        new object[] { "BML", 250.0d, 10000.0d },
        new object[] { "Bolt2000", 520.0d, 17000.0d },
        new object[] { "Titan", 1000.0d, 35000.0d }
    };

    /// <summary>
    /// Table of five entries, each a name and four doubles; this class does not read it.
    /// </summary>
    public object[][] routersstats = {
        new object[] { "D1982", 1000000.0d, 5000.0d, 10.0d, 2.0d },
        new object[] { "Profesor", 2500000.0d, 30000.0d, 40.0d, 5.0d },
        new object[] { "Ultra-S", 5100000.0d, 100000.0d, 75.0d, 10.0d },
        new object[] { "Gear-T", 11200000.0d, 400000.0d, 120.0d, 21.0d },
        new object[] { "Gear-U", 22500000.0d, 1000000.0d, 230.0d, 32.0d }
    };

    /// <summary>
    /// Runs as a coroutine so the frame loop keeps going during the connect wait; the login and
    /// time-sync reads still block the main thread, up to ReadTimeout each.
    /// </summary>
    public IEnumerator init(bool startChecker)
    {
        _connected = false;
        connecting = true;
        int logas;
        // A missing or non-numeric PlayerID leaves logas at -1, which makes get_auth hash a fixed
        // text instead of the stored password.
        if (PlayerPrefs.HasKey("PlayerID"))
        {
            try
            {
                id = Convert.ToInt32(PlayerPrefs.GetString("PlayerID"));
                logas = id;
            }
            catch
            {
                logas = -1;
            }
        }
        else
        {
            logas = -1;
        }

        working = true;
        // Closing and recreating the client lets checker call init again on the same component.
        client.Close();
        client = new TcpClient();
        try
        {
            // A BeginConnect exception is swallowed; the wait below then runs out and GetStream
            // throws, leaving authed false.
            client.BeginConnect(IPAddress.Parse(server), port, new AsyncCallback(connectcallback), client);
        } catch(Exception e) { }
        // Polls every 0.25 s for at most 5 s (20 steps); connectcallback clearing working ends the
        // loop early.
        float waitingtime = 5.0f;
        string fulldata = string.Empty;
        string data = string.Empty;

        Byte[] bytes = new Byte[256];
        do
        {
            yield return new WaitForSeconds(0.25f);
            waitingtime -= 0.25f;
        } while (working && waitingtime > 0.0f);
        int i;
        bool authed = false;

        try
        {
            string password = PlayerPrefs.GetString("password");
            stream = client.GetStream();
            // A five-second timeout bounds each login read; a timeout throws and is caught below,
            // leaving authed false.
            stream.ReadTimeout = 5000;
            // Handshake step one asks for a key for the account, e.g. "get_auth_key:42;".
            stream.Write(Encoding.ASCII.GetBytes("get_auth_key:" + logas + ";"), 0, ("get_auth_key:" + logas + ";").Length);
            // Chunks are appended to fulldata until a chunk contains ';', so a reply split across
            // reads is still parsed from its start.
            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                if (data.Length > 0)
                {
                    fulldata += data;
                }
                if (data.IndexOf(';') != -1)
                {
                    // A key reply "auth:<number>;" is hashed with the password and sent back as
                    // "auth:<digits>;", and the loop keeps reading for the verdict.
                    if (fulldata.IndexOf("auth:") == 0)
                    {
                        int charpos = fulldata.IndexOf(';');
                        fulldata = fulldata.Substring(0, charpos);
                        double authkey = Convert.ToDouble(fulldata.Split(':')[1]);

                        string a1;
                        if (logas == -1)
                        {
                            a1 = get_auth(authkey, "hacker");
                        }
                        else
                        {
                            password = PlayerPrefs.GetString("password");
                            a1 = get_auth(authkey, password);
                        }
                        stream.Write(Encoding.ASCII.GetBytes("auth:" + a1 + ";"), 0, ("auth:" + a1 + ";").Length);
                    }
                    // "OK;" means the server accepted the hash and completes the login.
                    if (fulldata.IndexOf("OK;") == 0)
                    {
                        authed = true;
                        break;
                    }
                    // For an unknown account the handshake restarts as id -1 on the same
                    // connection.
                    if (fulldata.IndexOf("USERNOTEXISTSERR;") == 0)
                    {
                        logas = -1;
                        stream.Write(Encoding.ASCII.GetBytes("get_auth_key:" + logas + ";"), 0, ("get_auth_key:" + logas + ";").Length);
                    }
                    else if (fulldata.IndexOf("auth:") != 0)
                    {
                        break;
                    }
                    // Clearing the buffer makes the next reply parse from its own start.
                    fulldata = string.Empty;
                }
            }
        } catch (Exception e)
        {

        }
        // A failed login leaves _connected false, and checker's wait loop treats that as a failed
        // attempt once connecting is cleared.
        if (!authed)
        {
            connecting = false;
            yield break;
        }
        try
        {
            // Time sync: the reply "OK:<ms>;" carries the server time in Unix milliseconds; e.g. a
            // server value of 1000500 against a local 1000000 gives timechange 500.
            stream.Write(Encoding.ASCII.GetBytes("get_time;"), 0, 9);
            fulldata = string.Empty;
            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                if (data.Length > 0)
                {
                    fulldata += data;
                }
                if (data.IndexOf(';') != -1)
                {
                    if (fulldata.IndexOf("OK:") == 0)
                    {
                        int charpos = fulldata.IndexOf(';');
                        fulldata = fulldata.Substring(0, charpos);
                        timechange = Convert.ToDouble(fulldata.Split(':')[1]) - Math.Floor((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds);
                        _connected = true;
                        // After sync, reads block without limit, so each later action waits until
                        // the server answers.
                        stream.ReadTimeout = System.Threading.Timeout.Infinite;
                        break;
                    }
                    break;
                }
            }

            // Only the first init starts checker; reconnects from checker pass false so no second
            // monitor loop starts.
            if (startChecker)
            {
                StartCoroutine(checker());
            }
        } catch(Exception e)
        {

        }
        connecting = false;
    }
    /// <summary>
    /// Local Unix time in whole milliseconds shifted by timechange, an estimate of the server
    /// clock.
    /// </summary>
    public double timestamp
    {
        get
        {
            return Math.Floor((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds) + timechange;
        }
    }
    public bool connected
    {
        get
        {
            return _connected;
        }
    }
    public bool eventsenabled
    {
        get
        {
            return _eventsenabled;
        }
    }

    /// <summary>
    /// Endless link monitor; runs on the main thread and stops only when this object is destroyed.
    /// </summary>
    IEnumerator checker()
    {
        yield return new WaitUntil(() => checkerallowed == true);
        while (true)
        {
            testworking = true;
            try
            {
                // A zero-length asynchronous write serves as the probe; if BeginWrite throws,
                // testworking stays true and the link counts as lost.
                stream.BeginWrite(Encoding.ASCII.GetBytes(string.Empty), 0, 0, new AsyncCallback(testcallback), stream);
            }
            catch { }
            // Waits up to 2.5 s (10 steps of 0.25 s) for testcallback to clear testworking.
            float waitingtime = 2.5f;
            do
            {
                yield return new WaitForSeconds(0.25f);
                waitingtime -= 0.25f;
            } while (testworking && waitingtime > 0.0f);
            // The overlay is visible exactly while the probe is unanswered.
            disconnected.SetActive(testworking);
            if (testworking)
            {
                // One 10 s budget covers all reconnect tries in this outage: 40 steps of 0.25 s,
                // so the value lands exactly on 0.0 for the equality test below.
                float rebootwaitingtime = 10.0f;
                do
                {
                    _eventsenabled = false;
                    // Each pass starts a new init; the inner loop runs until it connects, init
                    // finishes without connecting, or the budget runs out, and a quick failure
                    // just starts another pass.
                    StartCoroutine(init(false));
                    do
                    {
                        yield return new WaitForSeconds(0.25f);
                        rebootwaitingtime -= 0.25f;
                        reboottext.text = "Reboot in " + rebootwaitingtime;
                    } while (connected == false && (connecting == true && rebootwaitingtime > 0.0f));
                    // With the budget spent, this object and the overlay are destroyed and the
                    // loading scene is loaded; the coroutine ends with the destroyed object.
                    if (rebootwaitingtime == 0.0f)
                    {
                        _eventsenabled = true;
                        disconnected.SetActive(false);
                        client.Close();
                        stream.Close();
                        client = new TcpClient();
                        Destroy(gameObject);
                        Destroy(disconnected);
                        SceneManager.LoadScene("loading");
                        break;
                    }
                } while (connected == false);
                // After a reconnect, user data is refreshed once checkerallowed is true, and only
                // then are events enabled again.
                yield return new WaitUntil(() => checkerallowed == true);
                reload_user_data();
                _eventsenabled = true;
            }
            else
            {
                _eventsenabled = true;
            }
            yield return new WaitForSeconds(0.25f);
        }
    }

    // Use this for initialization
    void Start()
    {
        // Keeps this object, the overlay and moneychange across scene changes, so one connection
        // serves every scene.
        DontDestroyOnLoad(gameObject);
        DontDestroyOnLoad(disconnected);
        DontDestroyOnLoad(moneychange);
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Runs as the async write callback, possibly off the main thread; it only clears testworking,
    /// which checker polls.
    /// </summary>
    private void testcallback(IAsyncResult result)
    {
        stream.EndWrite(result);
        if (result.IsCompleted && client.Connected)
        {
            testworking = false;
        }
    }
    /// <summary>
    /// Called when BeginConnect finishes; it clears working only for a connected client, so a
    /// failed connect leaves init waiting the full 5 s.
    /// </summary>
    private void connectcallback(IAsyncResult result)
    {
        if (result.IsCompleted && client.Connected)
        {
            working = false;
        }
    }
    /// <summary>
    /// Returns null on any exception or non-OK reply; on "OK:a:b;" it returns {a, b}. The first
    /// value has ',' replaced by '.' before invariant parsing, e.g. "12,5" gives 12.5, while the
    /// second is parsed with the current culture.
    /// </summary>
    public double[] collect()
    {
        double[] collected = null;
        try
        {
            // This local stream hides the field and is taken from the current client.
            NetworkStream stream = client.GetStream();
            stream.Write(Encoding.ASCII.GetBytes("collect:" + id + ";"), 0, ("collect:" + id + ";").Length);
            string fulldata = string.Empty;
            string data = string.Empty;

            Byte[] bytes = new Byte[256];
            int i;
            // Like every action below, it reads until a chunk holds ';' and then leaves the loop
            // whatever the reply, so one reply is consumed per call.
            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                fulldata += data;
                if (data.IndexOf(';') != -1)
                {
                    if (fulldata.IndexOf("OK:") == 0)
                    {
                        int charpos = fulldata.IndexOf(';');
                        fulldata = fulldata.Substring(0, charpos);
                        string[] datainfo = fulldata.Split(':');
                        collected = new double[2];
                        collected[0] = double.Parse(datainfo[1].Replace(',', '.'), CultureInfo.InvariantCulture.NumberFormat);
                        collected[1] = Convert.ToDouble(datainfo[2]);

                        break;
                    }
                    break;
                }
            }
        }
        catch(Exception e)
        {

        }
        return collected;
    }
    /// <summary>
    /// Success here is an "OK:" prefix (with a colon), unlike the "OK;" most other actions test;
    /// success refreshes user data, and failures are not reported to the caller.
    /// </summary>
    public void buy_pet(int petid)
    {
        try
        {
            NetworkStream stream = client.GetStream();
            stream.Write(Encoding.ASCII.GetBytes("buy_pet:" + id + ":" + petid + ";"), 0, ("buy_pet:" + id + ":" + petid + ";").Length);
            string fulldata = string.Empty;
            string data = string.Empty;

            Byte[] bytes = new Byte[256];
            int i;
            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                fulldata += data;
                if (data.IndexOf(';') != -1)
                {
                    if (fulldata.IndexOf("OK:") == 0)
                    {
                        reload_user_data();
                        reload = true;
                        break;
                    }
                    break;
                }
            }
        }
        catch(Exception e) { }
    }
    /// <summary>
    /// The reply is read and dropped whatever it says; the "password" key in PlayerPrefs, which
    /// init hashes at the next login, is not changed here.
    /// </summary>
    public void change_password(string pwd)
    {
        try
        {
            NetworkStream stream = client.GetStream();
            stream.Write(Encoding.ASCII.GetBytes("change_password:" + id + ":" + pwd + ";"), 0, ("change_password:" + id + ":" + pwd + ";").Length);
            string fulldata = string.Empty;
            string data = string.Empty;

            Byte[] bytes = new Byte[256];
            int i;
            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                fulldata += data;
                if (data.IndexOf(';') != -1)
                {
                    if (fulldata.IndexOf("OK;") == 0)
                    {
                        break;
                    }
                    break;
                }
            }
        }
        catch { }
    }
    /// <summary>
    /// Logs every chunk; "OK;" refreshes user data, and any other reply is only logged.
    /// </summary>
    public void check_connections()
    {
        Debug.Log("check");
        try
        {
            NetworkStream stream = client.GetStream();
            stream.Write(Encoding.ASCII.GetBytes("check_connections:" + id + ";"), 0, ("check_connections:" + id + ";").Length);
            string fulldata = string.Empty;
            string data = string.Empty;

            Byte[] bytes = new Byte[256];
            int i;
            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                fulldata += data;
                Debug.Log(fulldata);
                if (data.IndexOf(';') != -1)
                {
                    if (fulldata.IndexOf("OK;") == 0)
                    {
                        reload_user_data();
                        reload = true;
                        break;
                    } else
                    {
                        Debug.Log(fulldata);
                    }
                    break;
                }
            }
        }
        catch { }
    }
    /// <summary>
    /// Sends serverid after the player id; "OK;" refreshes user data and sets reload, anything else
    /// is ignored.
    /// </summary>
    public void buy_server(int serverid)
    {
        try
        {
            NetworkStream stream = client.GetStream();
            stream.Write(Encoding.ASCII.GetBytes("buy_server:" + id + ":" + serverid + ";"), 0, ("buy_server:" + id + ":" + serverid + ";").Length);
            string fulldata = string.Empty;
            string data = string.Empty;

            Byte[] bytes = new Byte[256];
            int i;
            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                fulldata += data;
                if (data.IndexOf(';') != -1)
                {
                    if (fulldata.IndexOf("OK;") == 0)
                    {
                        reload_user_data();
                        reload = true;
                        break;
                    }
                    break;
                }
            }
        }
        catch(Exception e) { }
    }
    /// <summary>
    /// Sent as the end_now_connection command with the given id after the player id.
    /// </summary>
    public void end_now(int attid)
    {
        try
        {
            NetworkStream stream = client.GetStream();
            stream.Write(Encoding.ASCII.GetBytes("end_now_connection:" + id + ":" + attid + ";"), 0, ("end_now_connection:" + id + ":" + attid + ";").Length);
            string fulldata = string.Empty;
            string data = string.Empty;

            Byte[] bytes = new Byte[256];
            int i;
            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                fulldata += data;
                if (data.IndexOf(';') != -1)
                {
                    if (fulldata.IndexOf("OK;") == 0)
                    {
                        reload_user_data();
                        reload = true;
                        break;
                    }
                    break;
                }
            }
        }
        catch { }
    }
    /// <summary>
    /// Same request and reply handling as buy_server, with the buy_router command.
    /// </summary>
    public void buy_router(int serverid)
    {
        try
        {
            NetworkStream stream = client.GetStream();
            stream.Write(Encoding.ASCII.GetBytes("buy_router:" + id + ":" + serverid + ";"), 0, ("buy_router:" + id + ":" + serverid + ";").Length);
            string fulldata = string.Empty;
            string data = string.Empty;

            Byte[] bytes = new Byte[256];
            int i;
            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                fulldata += data;
                if (data.IndexOf(';') != -1)
                {
                    if (fulldata.IndexOf("OK;") == 0)
                    {
                        reload_user_data();
                        reload = true;
                        break;
                    }
                    break;
                }
            }
        }
        catch(Exception e) { }
    }
    /// <summary>
    /// Same handling as buy_server, with the equip_router command.
    /// </summary>
    public void equip_router(int serverid)
    {
        try
        {
            NetworkStream stream = client.GetStream();
            stream.Write(Encoding.ASCII.GetBytes("equip_router:" + id + ":" + serverid + ";"), 0, ("equip_router:" + id + ":" + serverid + ";").Length);
            string fulldata = string.Empty;
            string data = string.Empty;

            Byte[] bytes = new Byte[256];
            int i;
            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                fulldata += data;
                if (data.IndexOf(';') != -1)
                {
                    if (fulldata.IndexOf("OK;") == 0)
                    {
                        reload_user_data();
                        reload = true;
                        break;
                    }
                    break;
                }
            }
        }
        catch { }
    }
    /// <summary>
    /// The command carries the target id and then the current attackservers text.
    /// </summary>
    public void start_attack(int opid)
    {
        try
        {
            NetworkStream stream = client.GetStream();
            stream.Write(Encoding.ASCII.GetBytes("start_attack:" + id + ":" + opid + ":" + attackservers + ";"), 0, ("start_attack:" + id + ":" + opid + ":" + attackservers + ";").Length);
            string fulldata = string.Empty;
            string data = string.Empty;

            Byte[] bytes = new Byte[256];
            int i;
            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                fulldata += data;
                Debug.Log(fulldata);
                if (data.IndexOf(';') != -1)
                {
                    if (fulldata.IndexOf("OK;") == 0)
                    {
                        reload_user_data();
                        reload = true;
                        break;
                    }
                    break;
                }
            }
        }
        catch(Exception e) { }
    }
    /// <summary>
    /// Maps the reply to a code: 0 for "OK;", -1 for "YOURPORTSFULL;", -2 for "TARGETPORTSFULL;",
    /// and -3 for any other reply, a closed stream or an exception.
    /// </summary>
    public int check_start_attack(int opid)
    {
        try
        {
            NetworkStream stream = client.GetStream();
            stream.Write(Encoding.ASCII.GetBytes("check_start_attack:" + id + ":" + opid + ";"), 0, ("check_start_attack:" + id + ":" + opid + ";").Length);
            string fulldata = string.Empty;
            string data = string.Empty;

            Byte[] bytes = new Byte[256];
            int i;
            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                fulldata += data;
                Debug.Log(fulldata);
                if (data.IndexOf(';') != -1)
                {
                    if (fulldata.IndexOf("OK;") == 0)
                    {
                        return 0;
                    }
                    else if (fulldata.IndexOf("YOURPORTSFULL;") == 0)
                    {
                        return -1;
                    }
                    else if (fulldata.IndexOf("TARGETPORTSFULL;") == 0)
                    {
                        return -2;
                    }
                    break;
                }
            }
        }
        catch(Exception e) { }
        return -3;
    }
    /// <summary>
    /// Same payload as start_attack under the config_attack command; "OK;" refreshes user data.
    /// </summary>
    public void config_attack(int opid)
    {
        try
        {
            NetworkStream stream = client.GetStream();
            stream.Write(Encoding.ASCII.GetBytes("config_attack:" + id + ":" + opid + ":" + attackservers + ";"), 0, ("config_attack:" + id + ":" + opid + ":" + attackservers + ";").Length);
            string fulldata = string.Empty;
            string data = string.Empty;

            Byte[] bytes = new Byte[256];
            int i;
            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                fulldata += data;
                if (data.IndexOf(';') != -1)
                {
                    if (fulldata.IndexOf("OK;") == 0)
                    {
                        reload_user_data();
                        reload = true;
                        break;
                    }
                    break;
                }
            }
        }
        catch(Exception e) { }
    }
    /// <summary>
    /// Success requires "OK;", unlike buy_pet's "OK:" test.
    /// </summary>
    public void equip_pet(int petid)
    {
        try
        {
            NetworkStream stream = client.GetStream();
            stream.Write(Encoding.ASCII.GetBytes("equip_pet:" + id + ":" + petid + ";"), 0, ("equip_pet:" + id + ":" + petid + ";").Length);
            string fulldata = string.Empty;
            string data = string.Empty;

            Byte[] bytes = new Byte[256];
            int i;
            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                fulldata += data;
                if (data.IndexOf(';') != -1)
                {
                    if (fulldata.IndexOf("OK;") == 0)
                    {
                        reload_user_data();
                        reload = true;
                        break;
                    }
                    break;
                }
            }
        }
        catch { }
    }
    /// <summary>
    /// Sends start_download with the attack id; "OK;" refreshes user data.
    /// </summary>
    public void start_download(int attackid)
    {
        try
        {
            NetworkStream stream = client.GetStream();
            stream.Write(Encoding.ASCII.GetBytes("start_download:" + id + ":" + attackid + ";"), 0, ("start_download:" + id + ":" + attackid + ";").Length);
            string fulldata = string.Empty;
            string data = string.Empty;

            Byte[] bytes = new Byte[256];
            int i;
            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                fulldata += data;
                if (data.IndexOf(';') != -1)
                {
                    if (fulldata.IndexOf("OK;") == 0)
                    {
                        reload_user_data();
                        reload = true;
                        break;
                    }
                    break;
                }
            }
        }
        catch { }
    }
    /// <summary>
    /// Sends start_disconnect with the attack id; "OK;" refreshes user data.
    /// </summary>
    public void start_disconnect(int attackid)
    {
        try
        {
            NetworkStream stream = client.GetStream();
            stream.Write(Encoding.ASCII.GetBytes("start_disconnect:" + id + ":" + attackid + ";"), 0, ("start_disconnect:" + id + ":" + attackid + ";").Length);
            string fulldata = string.Empty;
            string data = string.Empty;

            Byte[] bytes = new Byte[256];
            int i;
            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                fulldata += data;
                if (data.IndexOf(';') != -1)
                {
                    if (fulldata.IndexOf("OK;") == 0)
                    {
                        reload_user_data();
                        reload = true;
                        break;
                    }
                    break;
                }
            }
        }
        catch { }
    }
    /// <summary>
    /// Sends end_connection with the attack id; "OK;" refreshes user data.
    /// </summary>
    public void end_connection(int attackid)
    {
        try
        {
            NetworkStream stream = client.GetStream();
            stream.Write(Encoding.ASCII.GetBytes("end_connection:" + id + ":" + attackid + ";"), 0, ("end_connection:" + id + ":" + attackid + ";").Length);
            string fulldata = string.Empty;
            string data = string.Empty;

            Byte[] bytes = new Byte[256];
            int i;
            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                fulldata += data;
                if (data.IndexOf(';') != -1)
                {
                    if (fulldata.IndexOf("OK;") == 0)
                    {
                        reload_user_data();
                        reload = true;
                        break;
                    }
                    break;
                }
            }
        }
        catch { }
    }
    /// <summary>
    /// Sends abort_connection with the attack id; "OK;" refreshes user data.
    /// </summary>
    public void abort_connection(int attackid)
    {
        try
        {
            NetworkStream stream = client.GetStream();
            stream.Write(Encoding.ASCII.GetBytes("abort_connection:" + id + ":" + attackid + ";"), 0, ("abort_connection:" + id + ":" + attackid + ";").Length);
            string fulldata = string.Empty;
            string data = string.Empty;

            Byte[] bytes = new Byte[256];
            int i;
            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                fulldata += data;
                if (data.IndexOf(';') != -1)
                {
                    if (fulldata.IndexOf("OK;") == 0)
                    {
                        reload_user_data();
                        reload = true;
                        break;
                    }
                    break;
                }
            }
        }
        catch { }
    }
    /// <summary>
    /// The amount is turned into text with the current culture, so the decimal separator sent
    /// depends on the device locale, e.g. 12.5 may go out as "12,5".
    /// </summary>
    public void bank_deposit(double moneytodeposit)
    {
        try
        {
            NetworkStream stream = client.GetStream();
            stream.Write(Encoding.ASCII.GetBytes("bank_deposit:" + id + ":" + moneytodeposit + ";"), 0, ("bank_deposit:" + id + ":" + moneytodeposit + ";").Length);
            string fulldata = string.Empty;
            string data = string.Empty;

            Byte[] bytes = new Byte[256];
            int i;
            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                fulldata += data;
                if (data.IndexOf(';') != -1)
                {
                    if (fulldata.IndexOf("OK;") == 0)
                    {
                        reload_user_data();
                        reload = true;
                        break;
                    }
                    break;
                }
            }
        }
        catch { }
    }
    /// <summary>
    /// Formats the amount the same way as bank_deposit, with the current culture.
    /// </summary>
    public void bank_withdraw(double moneytowithdraw)
    {
        try
        {
            NetworkStream stream = client.GetStream();
            stream.Write(Encoding.ASCII.GetBytes("bank_withdraw:" + id + ":" + moneytowithdraw + ";"), 0, ("bank_withdraw:" + id + ":" + moneytowithdraw + ";").Length);
            string fulldata = string.Empty;
            string data = string.Empty;

            Byte[] bytes = new Byte[256];
            int i;
            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                fulldata += data;
                if (data.IndexOf(';') != -1)
                {
                    if (fulldata.IndexOf("OK;") == 0)
                    {
                        reload_user_data();
                        reload = true;
                        break;
                    }
                    break;
                }
            }
        }
        catch { }
    }
    /// <summary>
    /// The parameter id hides the field, so the command names the other player; returns the first
    /// field after "OK:" or "FAIL" otherwise. On success it also reloads the current player's data,
    /// since reload_user_data uses the field id.
    /// </summary>
    public string get_other_user_data(int id)
    {
        try
        {
            NetworkStream stream = client.GetStream();
            stream.Write(Encoding.ASCII.GetBytes("get_other_user_data:" + id + ";"), 0, ("get_other_user_data:" + id + ";").Length);
            string fulldata = string.Empty;
            string data = string.Empty;

            Byte[] bytes = new Byte[256];
            int i;
            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                fulldata += data;
                if (data.IndexOf(';') != -1)
                {
                    Debug.Log(fulldata);
                    if (fulldata.IndexOf("OK:") == 0)
                    {
                        int charpos = fulldata.IndexOf(';');
                        fulldata = fulldata.Substring(0, charpos);
                        string[] datainfo = fulldata.Split(':');
                        reload_user_data();
                        reload = true;
                        return datainfo[1];
                    }
                    break;
                }
            }
        }
        catch { }
        return "FAIL";
    }
    /// <summary>
    /// Expects "OK!row+row+...;" with each row "int:text:number". Returns an empty list on failure;
    /// a row that fails to parse throws into the catch, keeping the rows already added and dropping
    /// the rest.
    /// </summary>
    public List<object[]> get_user_list()
    {
        List<object[]> users = new List<object[]>();
        try
        {
            NetworkStream stream = client.GetStream();
            stream.Write(Encoding.ASCII.GetBytes("get_user_list;"), 0, ("get_user_list;").Length);
            string fulldata = string.Empty;
            string data = string.Empty;

            Byte[] bytes = new Byte[256];
            int i;
            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                fulldata += data;
                if (data.IndexOf(';') != -1)
                {
                    // The user list reply uses '!' after OK, not ':' as the other replies do.
                    if (fulldata.IndexOf("OK!") == 0)
                    {
                        fulldata = fulldata.Split(';')[0];
                        fulldata = fulldata.Split('!')[1];
                        string[] rows = fulldata.Split('+');
                        foreach (string s in rows)
                        {
                            string[] datainfo = s.Split(':');
                            object[] user = { Convert.ToInt32(datainfo[0]), datainfo[1], Convert.ToDouble(datainfo[2]) };
                            users.Add(user);
                        }
                        break;
                    }
                    break;
                }
            }
        }
        catch { }
        return users;
    }
    /// <summary>
    /// Parses "OK:f0:...:f14;" into fifteen PlayerPrefs strings and saves them. A reply with fewer
    /// fields throws partway, so earlier keys are set in memory but Save is skipped.
    /// </summary>
    public void reload_user_data()
    {
        try
        {
            NetworkStream stream = client.GetStream();
            stream.Write(Encoding.ASCII.GetBytes("get_user_data:" + id + ";"), 0, ("get_user_data:" + id + ";").Length);
            string fulldata = string.Empty;
            string data = string.Empty;

            Byte[] bytes = new Byte[256];
            int i;
            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                fulldata += data;
                if (data.IndexOf(';') != -1)
                {
                    if (fulldata.IndexOf("OK:") == 0)
                    {
                        int charpos = fulldata.IndexOf(';');
                        // Starting at index 3 drops the "OK:" prefix before splitting on ':'.
                        string datastr = fulldata.Substring(3, charpos - 3);
                        string[] datainfo = datastr.Split(':');
                        PlayerPrefs.SetString("name", datainfo[0]);
                        PlayerPrefs.SetString("money", datainfo[1]);
                        PlayerPrefs.SetString("lastcollect", datainfo[2]);
                        PlayerPrefs.SetString("ownedpets", datainfo[3]);
                        PlayerPrefs.SetString("equippedpet", datainfo[4]);
                        PlayerPrefs.SetString("ownedservers", datainfo[5]);
                        PlayerPrefs.SetString("ownedrouters", datainfo[6]);
                        PlayerPrefs.SetString("equippedrouter", datainfo[7]);
                        PlayerPrefs.SetString("connections", datainfo[8]);
                        PlayerPrefs.SetString("routerhp", datainfo[9]);
                        PlayerPrefs.SetString("bankmoney", datainfo[10]);
                        PlayerPrefs.SetString("score", datainfo[11]);
                        PlayerPrefs.SetString("moneyspeed", datainfo[12]);
                        PlayerPrefs.SetString("lastmoneycheck", datainfo[13]);
                        PlayerPrefs.SetString("pwdset", datainfo[14]);
                        PlayerPrefs.Save();
                        // Also clears working, the flag init's connect wait polls.
                        working = false;
                        reload = true;
                        break;
                    }
                    break;
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// Turns each character of text into a run of decimal digits derived from the server key and
    /// joins the runs. Each code c gives sin(tan(c/256·π·key))², a value from 0 to 1, scaled by
    /// 1e24 and printed without decimals.
    /// </summary>
    private string get_auth(double keyraw, string text)
    {
        // The raw key from the server is shifted by one and scaled down by a million before use.
        double key = (keyraw + 1.0) / 1000000;

        string auth = string.Empty;
        foreach (char c in text)
        {
            int ccode = Convert.ToInt32(c);
            double value = Math.Pow((Math.Sin((Math.Tan(ccode / 256f * Math.PI * key)))), 2);
            string digits = (value * 1e24f).ToString("F0");
            bool started = false;
            int digitsleft = 0;
            foreach (char q in digits)
            {
                // Digit collection starts at the first character of the printed number.
                if (q != 0 && started == false)
                {
                    // The first digit sets the run length: the digit plus 5, counting itself; e.g.
                    // "7123..." takes 12 characters, and a value of 0 prints "0" and contributes
                    // just "0".
                    digitsleft = Convert.ToInt32(Convert.ToString(q)) + 5;
                    started = true;
                }
                if (started == true)
                {
                    digitsleft--;
                    auth += q;
                }
                // Stops once the run length is reached; a shorter number contributes all its
                // digits.
                if (digitsleft == 0)
                {
                    break;
                }
            }
        }
        return auth;
    }

    /// <summary>
    /// Picks the largest step from 10^30 down to 10^3 where n/10^i is at least 0.5, rounds to two
    /// decimals and appends that step's suffix. For example, 1500 gives "1.5K", 600 gives "0.6K",
    /// and 400 matches no step and gives "400"; negative inputs keep a leading minus.
    /// </summary>
    public string numshort(double n)
    {
        string[] vals = { "K", "M", "T", "q", "Q", "s", "S", "O", "N", "D" };
        string negativestring = string.Empty;
        if (n < 0)
        {
            negativestring = "-";
            n = -n;
        }
        for (int i = 30; i > 0; i -= 3)
        {
            double dv = n / Math.Pow(10, i);
            if (dv >= 0.5)
            {
                // i/3-1 maps i=3 to "K" and i=30 to "D"; the number text follows the current
                // culture.
                return negativestring + (Math.Round((dv) * (100)) / 100) + vals[i / 3 - 1];
            }
        }
        // Reached only when n is below 500, which is printed without a suffix.
        return negativestring + (Math.Round(n * 100) / 100) + string.Empty;
    }
}
