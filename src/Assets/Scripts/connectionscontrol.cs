/*
 * Lists the player's network connections as rows, one per router port, in two columns, and lets
 * the player drag the list up and down. On start, and whenever the shared tcp object has its
 * reload flag set, the comma-separated connection records in PlayerPrefs are read again and every
 * row is rebuilt. Each record is split on '/' and its first field picks the row kind: a D prefix
 * gives a download row, an E prefix a finished row, and no prefix a running transfer. Row buttons
 * get their connection id from the parent row's name and pass it to methods on tcp.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Globalization;


public class connectionscontrol : MonoBehaviour
{
    /// <summary>
    /// Row prefab; create_rows makes one copy per port under connectionstransform.
    /// </summary>
    public GameObject connectionrow;
    public Transform connectionstransform;

    public string[] connections;
    public Button backtocomputerbtn;
    /// <summary>
    /// scroll is the total drag offset applied to the list and is kept between 0 and maxscroll;
    /// starty is the pointer height from the previous frame.
    /// </summary>
    private float scroll;
    private float starty;
    public tcp tcp;
    /// <summary>
    /// Upper bound for scroll, computed again by create_rows from the number of row lines.
    /// </summary>
    private float maxscroll;
    
    void Start()
    {
        // Every button handler below calls methods on this reference, so it must be found before
        // any rows are built.
        tcp = GameObject.Find("tcp").GetComponent<tcp>();
        tcp.check_connections();
        reload_user_data();
        backtocomputerbtn.onClick.AddListener(backtocomputer);
        
        create_rows();
    }
    
    void Update()
    {
        // Dragging works on deltas: a press stores the pointer height, and while the button is
        // held each frame moves the list by the pointer's movement since the last frame.
        if (Input.GetMouseButtonDown(0))
        {
            starty = Input.mousePosition.y;
        }
        
        if (Input.GetMouseButton(0))
        {
            float delty = Input.mousePosition.y - starty;
            // The delta is trimmed so scroll stays within 0..maxscroll; e.g. with scroll 100 and
            // maxscroll 125, a drag of +60 becomes +25.
            if (scroll + delty < 0)
            {
                delty = -scroll;
            }

            if (scroll + delty > maxscroll)
            {
                delty = maxscroll - scroll;
            }
            scroll += delty;
            RectTransform t = connectionstransform.gameObject.GetComponent<RectTransform>();
            t.localPosition += new Vector3(0f, delty, 0f);
            starty = Input.mousePosition.y;
        }
        // A set reload flag on tcp causes one reread and rebuild; clearing it afterwards stops the
        // rebuild from running again every frame.
        if (tcp.reload)
        {
            reload_user_data();
            create_rows();
            tcp.reload = false;
        }
    }

    private void backtocomputer()
    {
        // A click on the back button does nothing while tcp.eventsenabled is false.
        if(tcp.eventsenabled)
        SceneManager.LoadScene("computer");
    }
    
    private void reload_user_data()
    {
        // Splitting an empty string yields one empty element, so an empty preference is replaced
        // by a zero-length array, which means no connections.
        connections = PlayerPrefs.GetString("connections").Split(',');
        if (PlayerPrefs.GetString("connections") == string.Empty)
        {
            connections = new string[0];
        }
    }

    private void create_rows()
    {
        Debug.Log(PlayerPrefs.GetString("connections"));
        // Destroy is deferred to the end of the frame, so the children stay in place and the index
        // loop over childCount still reaches every old row.
        for (int i = 0; i < connectionstransform.childCount; i++)
        {
            Destroy(connectionstransform.GetChild(i).gameObject);
        }

        // The port count is field 4 of the stats entry for the router index stored under
        // equippedrouter; it is unboxed as double before the int cast. If there are more records
        // than ports, each record still gets a row.
        int ports = (int)(double)tcp.routersstats[int.Parse(PlayerPrefs.GetString("equippedrouter"))][4];
        if (ports < connections.Length)
        {
            ports = connections.Length;
        }

        // maxscroll is the number of row lines, rounded up, times the 225 line height, minus 775;
        // e.g. 7 ports give 3+1 = 4 lines and 900-775 = 125, while 6 ports give 675-775 = -100.
        maxscroll = ports/2;
        if (ports % 2 > 0)
        {
            maxscroll++;
        }

        maxscroll *= 225;
        maxscroll -= 775;
        Debug.Log(maxscroll);
        // An overflow under 26 counts as no scrolling; this also clears negative results.
        if (maxscroll < 26f)
        {
            maxscroll = 0f;
        }

        // Rows fill two columns at x -300 and 300, and each pair sits 225 below the last, starting
        // at y 275; e.g. index 3 sits at x 300, y 50.
        for (int i = 0; i < ports; i++)
        {
            GameObject row =  Instantiate(connectionrow, connectionstransform);
            if (i % 2 == 0)
            {
                row.GetComponent<RectTransform>().localPosition = new Vector3(-300f, i/2 * -225 + 275, 0f);
            }
            else
            {
                row.GetComponent<RectTransform>().localPosition = new Vector3(300f, i/2 * -225 + 275, 0f);
            }

            if (i < connections.Length)
            {
                Debug.Log(connections[i]);
                // Record fields are read by position; field 0 is the connection id, possibly
                // prefixed by D or E, and a non-negative id shows the out marker while a negative
                // one shows in.
                string[] connection = connections[i].Split('/');
                // Handlers take the id back from this name: "connection" is ten characters, so
                // Substring(11) also skips the D or E prefix, and Substring(10) is used for ids
                // with no prefix.
                row.name = "connection" + connection[0];
                if (connection[0].StartsWith("D"))
                {
                    Debug.Log("douwnload:" + connections[i]);
                    // For an outgoing download row the end-now button is shown and wired to
                    // tcp.end_now; incoming rows get only the in marker.
                    if (int.Parse(connection[0].Substring(1)) > -1)
                    {
                        row.transform.Find("out").gameObject.SetActive(true);
                        
                    row.transform.Find("endnowbtn").gameObject.SetActive(true);
                    row.transform.Find("endnowbtn").GetComponent<Button>().onClick.AddListener(()=>
                    {
                        int conid =
                            int.Parse(
                                UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.transform
                                    .parent.name.Substring(11));
                        tcp.end_now(conid);
                    });
                    }
                    else
                    {
                        row.transform.Find("in").gameObject.SetActive(true);
                    }
                    // Field 4 equal to "-1" is treated as not started: the outgoing side gets a
                    // start button that calls tcp.start_download, and the incoming side gets a NOT
                    // STARTED label.
                    if (connection[4] == "-1")
                    {
                        if (int.Parse(connection[0].Substring(1)) > -1)
                        {
                            row.transform.Find("startdownload").gameObject.SetActive(true);
                            Debug.Log(row.transform.Find("startdownload").gameObject.GetComponent<Button>().interactable);
                            row.transform.Find("startdownload").gameObject.GetComponent<Button>().onClick.AddListener(()=>
                            {
                                int conid =
                                    int.Parse(
                                        UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.transform
                                            .parent.name.Substring(11));
                            Debug.Log("STARTING");
                                tcp.start_download(conid);
                            });
                        }
                        else
                        {
                            row.transform.Find("downloadprogress").gameObject.SetActive(true);
                            row.transform.Find("downloadprogress").gameObject.GetComponent<Text>().text =
                                "Download:\nNOT STARTED";
                        }
                    }
                    else
                    {
                        row.transform.Find("downloadprogress").gameObject.SetActive(true);
                        // Otherwise the timer starts at the field-4 rate times the seconds since
                        // field 5, with field 4 as its change; e.g. rate 2 with a start 30000
                        // behind tcp.timestamp gives 2*30 = 60.
                        row.transform.Find("downloadprogress").gameObject.GetComponent<timer>().now =
                            (double.Parse(connection[4], CultureInfo.InvariantCulture) * ((tcp.timestamp - double.Parse(connection[5], CultureInfo.InvariantCulture)) / 1000));
                        row.transform.Find("downloadprogress").gameObject.GetComponent<timer>().change =
                            (double.Parse(connection[4], CultureInfo.InvariantCulture));
                        row.transform.Find("downloadprogress").gameObject.GetComponent<timer>().end = "$";
                        row.transform.Find("downloadprogress").gameObject.GetComponent<timer>().prefix = "Download:\n";
                        row.transform.Find("downloadprogress").gameObject.GetComponent<timer>().enabled = true;
                    }

                    // Disconnect mirrors download with the sides swapped: a field 6 of "-1" gives
                    // the incoming side a start button and the outgoing side a NOT STARTED label.
                    if (connection[6] == "-1")
                    {
                        if (int.Parse(connection[0].Substring(1)) < 0)
                        {
                            row.transform.Find("startdisconnect").gameObject.SetActive(true);
                            Debug.Log(row.transform.Find("startdisconnect").gameObject.GetComponent<Button>().interactable);
                            row.transform.Find("startdisconnect").gameObject.GetComponent<Button>().onClick.AddListener(()=>
                            {
                                int conid =
                                    int.Parse(
                                        UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.transform
                                            .parent.name.Substring(11));
                            Debug.Log("STARTING");
                                tcp.start_disconnect(conid);
                            });
                        }
                        else
                        {
                            row.transform.Find("disconnectprogress").gameObject.SetActive(true);
                            row.transform.Find("disconnectprogress").gameObject.GetComponent<Text>().text =
                                "Disconnect:\nNOT STARTED";
                        }
                    }
                    else
                    {
                        row.transform.Find("disconnectprogress").gameObject.SetActive(true);
                        // The running disconnect timer starts at field 3 over field 6, times 1000,
                        // plus field 7, minus tcp.timestamp; e.g. 500/10*1000 = 50000 past a start
                        // read 20000 later gives 30000, with change -1000.
                        row.transform.Find("disconnectprogress").gameObject.GetComponent<timer>().now =
                            (double.Parse(connection[3], CultureInfo.InvariantCulture) / double.Parse(connection[6], CultureInfo.InvariantCulture) * 1000) + double.Parse(connection[7], CultureInfo.InvariantCulture) - tcp.timestamp;
                        row.transform.Find("disconnectprogress").gameObject.GetComponent<timer>().change = -1000;
                        row.transform.Find("disconnectprogress").gameObject.GetComponent<timer>().special = 0;
                        row.transform.Find("disconnectprogress").gameObject.GetComponent<timer>().prefix =
                            "Disconnect:\n";
                        row.transform.Find("disconnectprogress").gameObject.GetComponent<timer>().enabled = true;
                    }
                }
                else if (connection[0].StartsWith("E"))
                {
                    Debug.Log("end:" + connections[i]);
                    row.transform.Find("downloadprogress").gameObject.SetActive(true);
                    // Field 2 holds the result: values above -1 show as an amount, in red with a
                    // minus sign for the incoming side; exactly "-1" shows Failed and lower values
                    // show Aborted.
                    if (double.Parse(connection[2], CultureInfo.InvariantCulture) > -1)
                    {
                        if (int.Parse(connection[0].Substring(1)) > -1)
                        {
                            row.transform.Find("downloadprogress").gameObject.GetComponent<Text>().text = connection[2] + "$";
                        }
                        else
                        {
                            row.transform.Find("downloadprogress").gameObject.GetComponent<Text>().text = "-" + connection[2]+ "$";
                            row.transform.Find("downloadprogress").gameObject.GetComponent<Text>().color = new Color32(242, 9, 9, 255);
                        }
                    }
                    else if(connection[2] == "-1")
                    {
                        row.transform.Find("downloadprogress").gameObject.GetComponent<Text>().text = "Failed";
                    }
                    else
                    {
                        row.transform.Find("downloadprogress").gameObject.GetComponent<Text>().text = "Aborted";
                    }

                    row.transform.Find("endok").gameObject.SetActive(true);
                    // Confirming a finished row passes its id to tcp.end_connection.
                    row.transform.Find("endok").gameObject.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        int conid =
                            int.Parse(
                                UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.transform
                                    .parent.name.Substring(11));
                        tcp.end_connection(conid);
                    });
                }
                else
                {
                    Debug.Log("else:"+connections[i]);
                    Debug.Log(connection[0]);
                    // For a running transfer the net speed is field 4 minus field 9 on the
                    // outgoing side, and field 9 minus field 4 on the incoming side.
                    double speed = 0;
                    if (int.Parse(connection[0]) > -1)
                    {
                        row.transform.Find("out").gameObject.SetActive(true);
                        
                    }
                    else
                    {
                        
                        row.transform.Find("in").gameObject.SetActive(true);
                    }

                    if (int.Parse(connection[0]) > -1)
                    {
                        speed = double.Parse(connection[4], CultureInfo.InvariantCulture) - double.Parse(connection[9], CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        speed = double.Parse(connection[9], CultureInfo.InvariantCulture) - double.Parse(connection[4], CultureInfo.InvariantCulture);
                    }

                    Debug.Log(speed);
                    
                    row.transform.Find("name").gameObject.SetActive(true);
                    // Field 1 is the other user's id, which tcp turns into the displayed name.
                    row.transform.Find("name").gameObject.GetComponent<Text>().text = tcp.get_other_user_data(int.Parse(connection[1]));
                    
                    row.transform.Find("speed").gameObject.GetComponent<Text>().text = tcp.numshort(speed);
                    row.transform.Find("speed").gameObject.SetActive(true);
                    // Progress in percent is field 7, plus speed times the seconds since field 6,
                    // over field 5; e.g. 200 + 10*5 = 250 out of 1000 gives 25, and change is
                    // 10/1000*100 = 1.
                    row.transform.Find("progress").gameObject.GetComponent<timer>().now =(float) ((double.Parse(connection[7], CultureInfo.InvariantCulture) + speed * (float)(tcp.timestamp - double.Parse(connection[6], CultureInfo.InvariantCulture)) / 1000) / double.Parse(connection[5], CultureInfo.InvariantCulture) * 100.0);
                    row.transform.Find("progress").gameObject.GetComponent<timer>().change =(float) ((speed) / double.Parse(connection[5], CultureInfo.InvariantCulture) * 100.0);
                    row.transform.Find("progress").gameObject.GetComponent<timer>().end = "%";
                    row.transform.Find("progress").gameObject.GetComponent<timer>().special = 1;
                    row.transform.Find("progress").gameObject.SetActive(true);

                    // Config and abort read the id with Substring(10) because these names have no
                    // prefix; config stores it in tcp.attackon with startorconfig 1 before it
                    // opens attackconfig.
                    row.transform.Find("configbtn").gameObject.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        tcp.attackon = int.Parse(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.transform
                            .parent.name.Substring(10));
                        tcp.startorconfig = 1;
                        SceneManager.LoadScene("attackconfig");
                    });
                    row.transform.Find("configbtn").gameObject.SetActive(true);
                    
                    // Only outgoing transfers get an abort button, which calls
                    // tcp.abort_connection.
                    if (int.Parse(connection[0]) > -1)
                    {
                        row.transform.Find("abortbtn").gameObject.GetComponent<Button>().onClick.AddListener(() =>
                        {
                            int conid =
                                int.Parse(
                                    UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.transform
                                        .parent.name.Substring(10));
                            tcp.abort_connection(conid);
                        });
                        row.transform.Find("abortbtn").gameObject.SetActive(true);
                    }
                }
            }
            else
            {
                // A port with no record shows as free.
                row.transform.Find("portfree").gameObject.SetActive(true);
            }
        }
    }
}
