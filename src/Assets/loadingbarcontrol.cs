/*
 * Runs the loading screen: a progress bar grows by random steps each frame, and at 20, 40, 60 and
 * 80 percent Update starts one step that checks reachability, asks the status port for server
 * state and version, opens the tcp connection, then downloads player data or shows the
 * create/login panels. While working is set the bar pauses; steps clear it on success and leave it
 * set on failure, freezing the bar behind an error. Account creation and password login both end
 * by starting login. At 100% with nothing working, tcp gets the stored PlayerID and the table
 * scene loads.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class loadingbarcontrol : MonoBehaviour {

    public RectTransform bar;
    public Image barsprite;
    public Text text;
    public Text errortext;
    public GameObject loadinggo;
    public GameObject errortextgo;
    public GameObject loadingbar;
    public GameObject loadingstatustextgo;
    public Text loadingstatustext;
    public Button retrybtn;
    public GameObject retrybtngo;
    public GameObject playercreatecanvasgo;
    public GameObject logincanvasgo;
    public Button playercreateconfirmbtn;
    public Button loginconfirmbtn;
    public Text playernamefield;
    public Text playercreateerrortext;
    public GameObject playercreateerrortextgo;
    public GameObject newplayerbtngo;
    public Button newplayerbtn;
    public tcp tcp;
    public GameObject disconnected;
    public Button loginbtn;
    public Button backbtn;
    public GameObject loginerrortextgo;
    public Text loginerrortext;
    public InputField loginnamefield;
    public InputField loginpwdfield;

    private bool completed = false;
    /// <summary>
    /// Highest milestone already triggered (0, 20, 40, 60 or 80); a milestone fires only while this
    /// is still below it, so each step starts once even though percentage stays above it in later
    /// frames.
    /// </summary>
    private float lastpercentage = 0.0f;
    /// <summary>
    /// Set while a step runs; Update neither advances the bar nor loads the next scene until it is
    /// cleared.
    /// </summary>
    private bool working = false;
    /// <summary>
    /// Parsed with IPAddress.Parse in getinfo, so it must be a literal IP address; a value that
    /// fails to parse leaves connectworking set, so getinfo waits the full 5 s and then shows the
    /// connect error.
    /// </summary>
    public String server = "203.0.113.10";
    /// <summary>
    /// Used only by getinfo's status exchange; the game connection is opened by tcp.init.
    /// </summary>
    private int infoport = 1241;
    /// <summary>
    /// Only a status reply that starts with "OK:UP:" followed by this value and ';' lets loading
    /// continue.
    /// </summary>
    private String version = "release1";
    /// <summary>
    /// Horizontal size of bar, growing from 100 to 1400; Update maps it to percent as (width - 100)
    /// / 13, so 1400 gives exactly 100%.
    /// </summary>
    private float width = 100;
    private string playername;
    private string id = null;
    /// <summary>
    /// True from BeginConnect until connectcallback runs, which ends getinfo's wait loop early.
    /// </summary>
    private bool connectworking;
    private double money;

    public int userselected;

    // Use this for initialization
    void Start () {
        retrybtn.onClick.AddListener(retry);
    }
	
	// Update is called once per frame
	void Update () {
        // A step started in this branch still lets width grow once this frame, because the
        // increment comes after the milestone checks.
        if (!completed && !working)
        {
            bar.sizeDelta = new Vector2(width, 100);
            // Example: width 360 gives (360 - 100) / 13 = 20, which does not pass 20; width 361
            // gives about 20.08 and starts checkInternet.
            float percentage = (width - 100) / 13;
            text.text = Mathf.Round(percentage) + "%";
            // The else-if chain starts at most one step per frame.
            if (percentage > 20 && lastpercentage < 20)
            {
                lastpercentage = 20.0f;
                // checkInternet sets working itself; with a reachable network it runs to its end
                // inside this call and clears working again.
                StartCoroutine("checkInternet");
            }
            else if (percentage > 40 && lastpercentage < 40)
            {
                lastpercentage = 40.0f;
                working = true;
                StartCoroutine("getinfo");
            }
            else if (percentage > 60 && lastpercentage < 60)
            {
                lastpercentage = 60.0f;
                working = true;
                StartCoroutine("ConnectToServer");
            }
            else if (percentage > 80 && lastpercentage < 80)
            {
                lastpercentage = 80.0f;
                working = true;
                // With no stored PlayerID the user must create an account or log in, and working
                // stays set until that path reaches login and it succeeds.
                if (!PlayerPrefs.HasKey("PlayerID"))
                {
                    loadingbar.SetActive(false);
                    playercreatecanvasgo.SetActive(true);
                    loadingstatustextgo.SetActive(false);
                    loadinggo.SetActive(false);
                    playercreateconfirmbtn.onClick.AddListener(checkName);
                    loginbtn.onClick.AddListener(loginbtne);
                }
                else
                {
                    StartCoroutine("login");
                }
            }

            // Random.Range with int bounds excludes the maximum, so each frame adds 0 to 19, at
            // most about 1.5%.
            width += UnityEngine.Random.Range(0, 20);
            // The 80% step fires at width above 1140, before width can reach 1400, so by the time
            // completed is set every milestone has fired.
            if (width >= 1400)
            {
                completed = true;
                text.text = "100%";
            }
        }
        else if(!working)
        {
            // Reached only after login succeeded, so PlayerID holds the id it used; it is parsed
            // as an int, which throws if it is not numeric.
            tcp.id = Convert.ToInt32(PlayerPrefs.GetString("PlayerID"));
            tcp.checkerallowed = true;
            SceneManager.LoadScene("table");
        }
    }

    /// <summary>
    /// Switches from the create panel to the password panel. The confirm button's listeners are
    /// cleared first so each click starts logwithpwd once, with the field values read at click
    /// time.
    /// </summary>
    private void loginbtne()
    {
        playercreatecanvasgo.SetActive(false);
        logincanvasgo.SetActive(true);
        backbtn.onClick.AddListener(backbtne);
        loginconfirmbtn.onClick.RemoveAllListeners();
        loginconfirmbtn.onClick.AddListener(() => {
            StartCoroutine(logwithpwd(loginnamefield.text, loginpwdfield.text));
         });
        
    }

    private void backbtne()
    {
        playercreatecanvasgo.SetActive(true);
        logincanvasgo.SetActive(false);
    }

    /// <summary>
    /// Checks the name before createUser: at least one character and only ASCII letters and digits,
    /// which also keeps out the ':' and ';' that delimit protocol messages. On failure it shows the
    /// reason and returns without contacting the server.
    /// </summary>
    private void checkName()
    {
        if(playernamefield.text.Length < 1)
        {
            playercreateerrortext.text = "You must enter a name.";
            playercreateerrortextgo.SetActive(true);
            return;
        }
        bool notallowedchar = false;
        foreach(char c in playernamefield.text)
        {
            if (!(c >= 'A' && c <= 'Z') &&
                !(c >= 'a' && c <= 'z') &&
                !(c >= '0' && c <= '9')) {
                notallowedchar = true;
            }
        }
        if (notallowedchar)
        {
            playercreateerrortext.text = "Name should only contain\nallowed characters(A-Z a-z 0-9).";
            playercreateerrortextgo.SetActive(true);
            return;
        }
        playername = playernamefield.text;
        StartCoroutine("createUser");
    }

    /// <summary>
    /// True when s contains ':' or ';', the field and message separators of the server protocol;
    /// null counts as having none.
    /// </summary>
    private static bool hasseparator(string s)
    {
        return s != null && s.IndexOfAny(new char[] { ':', ';' }) != -1;
    }

    /// <summary>
    /// Opens a separate connection to infoport, asks for the server status and closes it. A
    /// matching version clears working; another version shows Outdated with no retry button; a DOWN
    /// reply shows Server Closed with retry; any exception, including a connect that never
    /// completed, shows the connect error with retry.
    /// </summary>
    IEnumerator getinfo()
    {
        loadingstatustext.text = "Obtaining server info...";
        TcpClient client = new TcpClient();
        try
        {
            connectworking = true;
            // The callback only flips connectworking; whether the connect succeeded shows up when
            // GetStream is called below, which throws on an unconnected client.
            client.BeginConnect(System.Net.IPAddress.Parse(server), infoport, new AsyncCallback(connectcallback), client);
        }
        catch(Exception e) { }
        // Polls every 0.25 s for at most 5 s (20 checks), ending early once connectcallback has
        // run.
        float waitingtime = 5;
        do
        {
            yield return new WaitForSeconds(0.25f);
            waitingtime -= 0.25f;
        } while (connectworking && waitingtime > 0);

        try
        {
            NetworkStream stream = client.GetStream();
            stream.ReadTimeout = 5000;
            // ASCII gives one byte per character, so the string length is also the byte count.
            stream.Write(Encoding.ASCII.GetBytes("get_status;"), 0, "get_status;".Length);
            Byte[] data = new Byte[256];
            Int32 bufferlength = 0;
            String responseData = String.Empty;
            String whole = String.Empty;

            // Read returns 0 when the server closes the connection, ending the loop with no branch
            // taken; a read past ReadTimeout throws into the catch.
            while ((bufferlength = stream.Read(data, 0, data.Length)) != 0)
            {
                responseData = System.Text.Encoding.ASCII.GetString(data, 0, bufferlength);
                whole += responseData;

                // Replies end with ';': chunks are appended to whole until a chunk contains one,
                // then whole is matched from its start. Example: "OK:UP:" and "release1;" arriving
                // separately match on the second chunk.
                if (responseData.IndexOf(';') != -1)
                {
                    if (whole.IndexOf("OK:UP:" + version + ";") == 0)
                    {
                        working = false;
                        break;
                    }
                    else if (whole.IndexOf("OK:UP:") == 0)
                    {
                        errortext.text = "Outdated\nVersion";
                        errortextgo.SetActive(true);
                        loadingbar.SetActive(true);
                        playercreatecanvasgo.SetActive(false);
                        loadingstatustextgo.SetActive(false);
                        loadinggo.SetActive(false);
                        break;
                    }
                    else if (whole.IndexOf("OK:DOWN;") == 0)
                    {
                        errortext.text = "Server\nClosed";
                        errortextgo.SetActive(true);
                        loadingbar.SetActive(true);
                        playercreatecanvasgo.SetActive(false);
                        loadingstatustextgo.SetActive(false);
                        loadinggo.SetActive(false);
                        retrybtngo.SetActive(true);
                        break;
                    }
                    else
                        whole = String.Empty;

                }
            }

            // Reached after every break, including the error branches, so the server always gets
            // exit before the client is closed.
            stream.Write(Encoding.ASCII.GetBytes("exit;"), 0, "exit;".Length);

            client.Close();
        }
        catch (Exception e)
        {
            client.Close();
            errortext.text = "Cannot connect to\n the server.";
            Debug.Log("E1");
            errortextgo.SetActive(true);
            loadingbar.SetActive(true);
            playercreatecanvasgo.SetActive(false);
            loadingstatustextgo.SetActive(false);
            loadinggo.SetActive(false);

            retrybtngo.SetActive(true);
        }

    }

    /// <summary>
    /// Sends create_user over tcp.stream, opened earlier by ConnectToServer. The coroutine never
    /// yields before finishing, so each Read blocks the frame for up to ReadTimeout, 5000 ms, and a
    /// timeout throws into the catch. NAMEUSEDERR leaves the create panel open for another try.
    /// </summary>
    IEnumerator createUser()
    {
        try
        {
            tcp.stream.ReadTimeout = 5000;
            tcp.stream.Write(Encoding.ASCII.GetBytes("create_user:" + playername + ";"), 0, ("create_user:" + playername + ";").Length);
            Byte[] data = new Byte[256];
            Int32 bufferlength = 0;
            String responseData = String.Empty;
            String whole = String.Empty;

            while ((bufferlength = tcp.stream.Read(data, 0, data.Length)) != 0)
            {
                responseData = System.Text.Encoding.ASCII.GetString(data, 0, bufferlength);
                whole += responseData;

                if (responseData.IndexOf(';') != -1)
                {
                    if (whole.IndexOf("INTERNALERR;") == 0)
                    {
                        errortext.text = "Internal\nServer Error";
                        errortextgo.SetActive(true);
                        loadingbar.SetActive(true);
                        playercreatecanvasgo.SetActive(false);
                        loadingstatustextgo.SetActive(false);
                        loadinggo.SetActive(false);
                        retrybtngo.SetActive(true);
                        break;
                    }
                    else if (whole.IndexOf("NAMEUSEDERR;") == 0)
                    {
                        playercreateerrortext.text = "This name is already used.";
                        playercreateerrortextgo.SetActive(true);
                        break;       
                    }
                    else if (whole.IndexOf("OK:") == 0)
                    {
                        // Example: "OK:42:abc;" becomes "OK:42:abc", then ["OK", "42", "abc"],
                        // giving id "42" and password "abc".
                        whole = whole.Split(';')[0];
                        String[] datainfo = whole.Split(':');
                        id = datainfo[1];
                        string pwd = datainfo[2];
                        errortextgo.SetActive(false);
                        loadingstatustextgo.SetActive(true);
                        playercreatecanvasgo.SetActive(false);
                        loadingbar.SetActive(true);
                        // Saved before login starts because login reads PlayerID back from
                        // PlayerPrefs, not from id.
                        PlayerPrefs.SetString("PlayerID", id);
                        PlayerPrefs.SetString("password", pwd);
                        PlayerPrefs.Save();
                        StartCoroutine("login");
                        break;
                    }
                }

            }

        }
        catch (Exception e)
        {
            errortext.text = "Cannot connect to\n the server.";
            Debug.Log("E1");
            errortextgo.SetActive(true);
            loadingbar.SetActive(true);
            playercreatecanvasgo.SetActive(false);
            loadingstatustextgo.SetActive(false);
            loadinggo.SetActive(false);
            retrybtngo.SetActive(true);
        }
        yield break;
    }

    /// <summary>
    /// Logs in with the name and password typed on the login panel. Inputs containing a separator
    /// are rejected locally with the same message as an unknown user, since they would split the
    /// log_in message into the wrong fields. On OK the server returns an id and a password that
    /// replace the stored ones before login starts.
    /// </summary>
    IEnumerator logwithpwd(string name, string pwd)
    {
        if (hasseparator(name) || hasseparator(pwd))
        {
            loginerrortext.text = "Wrong name or password.";
            loginerrortextgo.SetActive(true);
            yield break;
        }
        try
        {
            tcp.stream.ReadTimeout = 5000;
            tcp.stream.Write(Encoding.ASCII.GetBytes("log_in:" + name + ":" + pwd + ";"), 0, ("log_in:" + name + ":" + pwd + ";").Length);
            Byte[] data = new Byte[256];
            Int32 bufferlength = 0;
            String responseData = String.Empty;
            String whole = String.Empty;

            while ((bufferlength = tcp.stream.Read(data, 0, data.Length)) != 0)
            {
                responseData = System.Text.Encoding.ASCII.GetString(data, 0, bufferlength);
                whole += responseData;

                if (responseData.IndexOf(';') != -1)
                {
                    if (whole.IndexOf("INTERNALERR;") == 0)
                    {
                        errortext.text = "Internal\nServer Error";
                        errortextgo.SetActive(true);
                        loadingbar.SetActive(true);
                        logincanvasgo.SetActive(false);
                        loadingstatustextgo.SetActive(false);
                        loadinggo.SetActive(false);
                        retrybtngo.SetActive(true);
                        break;
                    }
                    else if (whole.IndexOf("USERNOTEXISTSERR;") == 0)
                    {
                        loginerrortext.text = "Wrong name or password.";
                        loginerrortextgo.SetActive(true);
                        break;
                    }
                    else if (whole.IndexOf("OK:") == 0)
                    {
                        whole = whole.Split(';')[0];
                        String[] datainfo = whole.Split(':');
                        id = datainfo[1];
                        string newpwd = datainfo[2];
                        errortextgo.SetActive(false);
                        loadingstatustextgo.SetActive(true);
                        logincanvasgo.SetActive(false);
                        loadingbar.SetActive(true);
                        PlayerPrefs.SetString("PlayerID", id);
                        PlayerPrefs.SetString("password", newpwd);
                        PlayerPrefs.Save();
                        StartCoroutine("login");
                        break;
                    }
                }

            }

        }
        catch (Exception e)
        {
            errortext.text = "Cannot connect to\n the server.";
            Debug.Log("E1");
            errortextgo.SetActive(true);
            loadingbar.SetActive(true);
            logincanvasgo.SetActive(false);
            loadingstatustextgo.SetActive(false);
            loadinggo.SetActive(false);
            retrybtngo.SetActive(true);
        }
        yield break;
    }

    /// <summary>
    /// Fetches the record for the stored PlayerID and copies its fields to PlayerPrefs. Only the OK
    /// reply clears working; after USERNOTEXISTSERR the bar stays paused until the user creates a
    /// new account, whose createUser starts this coroutine again.
    /// </summary>
    IEnumerator login()
    {
        loadingstatustext.text = "Downloading player data...";
        id = PlayerPrefs.GetString("PlayerID");
        try
        {
            tcp.stream.ReadTimeout = 5000;
            tcp.stream.Write(Encoding.ASCII.GetBytes("get_user_data:" + id +";"), 0, ("get_user_data:" + id + ";").Length);
            Byte[] data = new Byte[256];
            Int32 bufferlength = 0;
            String responseData = String.Empty;
            String whole = String.Empty;

            while ((bufferlength = tcp.stream.Read(data, 0, data.Length)) != 0)
            {
                responseData = System.Text.Encoding.ASCII.GetString(data, 0, bufferlength);
                whole += responseData;

                if (responseData.IndexOf(';') != -1)
                {
                    if (whole.IndexOf("INTERNALERR;") == 0)
                    {
                        errortext.text = "Internal\nServer Error";
                        errortextgo.SetActive(true);
                        loadingbar.SetActive(true);
                        playercreatecanvasgo.SetActive(false);
                        loadingstatustextgo.SetActive(false);
                        loadinggo.SetActive(false);
                        retrybtngo.SetActive(true);
                        break;
                    }
                    else if (whole.IndexOf("USERNOTEXISTSERR;") == 0)
                    {
                        errortext.text = "Your account seems\nto be deleted.";
                        errortextgo.SetActive(true);
                        newplayerbtngo.SetActive(true);
                        // Only reveals the create panel and hooks checkName; the account is
                        // created when the confirm button is pressed.
                        newplayerbtn.onClick.AddListener(() => {
                            loadingbar.SetActive(false);
                            playercreatecanvasgo.SetActive(true);
                            newplayerbtngo.SetActive(false);
                            loadingstatustextgo.SetActive(false);
                            loadinggo.SetActive(false);
                            errortextgo.SetActive(false);
                            playercreateconfirmbtn.onClick.AddListener(checkName);
                        });
                        loadingstatustextgo.SetActive(false);
                        loadinggo.SetActive(false);
                        break;
                    }
                    else if (whole.IndexOf("OK:") == 0)
                    {
                        // Example: for "OK:bob:100:...;" first is the index of ';', and
                        // Substring(3, first - 3) takes the text between "OK:" and ';'; it must
                        // split into at least 15 fields, indexes 0 to 14 saved below, or the
                        // indexing throws and the connect error shows.
                        int first = whole.IndexOf(';');
                        Debug.Log(whole);
                        string datastr = whole.Substring(3, first - 3);
                        String[] datainfo = datastr.Split(':');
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
                        // Once player data is in, later reads on the shared stream wait without a
                        // time limit.
                        tcp.stream.ReadTimeout = System.Threading.Timeout.Infinite;
                        working = false;
                        break;
                    }

                }

            }

        }
        catch (Exception e)
        {
            errortext.text = "Cannot connect to\nthe server.";
            Debug.Log(e.StackTrace);
            errortextgo.SetActive(true);
            loadingbar.SetActive(true);
            playercreatecanvasgo.SetActive(false);
            loadingstatustextgo.SetActive(false);
            loadinggo.SetActive(false);
            retrybtngo.SetActive(true);
        }
        yield break;
    }
    /// <summary>
    /// Starts tcp.init and polls tcp.connected every 0.25 s for up to 2.5 s (10 checks). working is
    /// cleared only if connected, so a failure leaves the bar stopped behind the error and retry
    /// button.
    /// </summary>
    IEnumerator ConnectToServer()
    {
        working = true;
        StartCoroutine(tcp.init(true));
        float waitingtime = 2.5f;
        do
        {
            yield return new WaitForSeconds(0.25f);
            waitingtime -= 0.25f;
        } while (!tcp.connected && waitingtime > 0);
        if (tcp.connected)
        {
            working = false;
        }
        else
        {
            errortext.text = "Cannot connect to\nthe server.";
            Debug.Log("E1");
            errortextgo.SetActive(true);
            loadingbar.SetActive(true);
            playercreatecanvasgo.SetActive(false);
            loadingstatustextgo.SetActive(false);
            loadinggo.SetActive(false);

            retrybtngo.SetActive(true);
        }
    }

    /// <summary>
    /// Pauses loading for as long as the device reports no network, with no time limit, then
    /// restores the loading indicators and clears working. With a network present it never yields,
    /// so it finishes inside the StartCoroutine call.
    /// </summary>
    IEnumerator checkInternet()
    {
        working = true;
        loadingstatustext.text = "Checking internet connection...";
        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            errortextgo.SetActive(true);
            errortext.text = "No Connection";
            loadingstatustextgo.SetActive(false);
            loadinggo.SetActive(false);
            yield return new WaitUntil(() => Application.internetReachability != NetworkReachability.NotReachable);
        }
        errortextgo.SetActive(false);
        loadingstatustextgo.SetActive(true);
        loadinggo.SetActive(true);
        working = false;
    }

    /// <summary>
    /// Runs when the connect attempt ends, whether or not it succeeded, and only clears the flag
    /// getinfo polls.
    /// </summary>
    private void connectcallback(IAsyncResult result)
    {
        connectworking = false;
    }

    /// <summary>
    /// Destroys the tcp object and the disconnected object, then reloads the loading scene.
    /// </summary>
    private void retry()
    {
        Destroy(tcp.gameObject);
        Destroy(disconnected);
        SceneManager.LoadScene("loading");
    }
    
}
