using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Globalization;


public class connectionscontrol : MonoBehaviour
{
    public GameObject connectionrow;
    public Transform connectionstransform;

    public string[] connections;
    public Button backtocomputerbtn;
    private float scroll;
    private float starty;
    public tcp tcp;
    private float maxscroll;
    
    void Start()
    {
        tcp = GameObject.Find("tcp").GetComponent<tcp>();
        tcp.check_connections();
        reload_user_data();
        backtocomputerbtn.onClick.AddListener(backtocomputer);
        
        create_rows();
    }
    
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            starty = Input.mousePosition.y;
        }
        
        if (Input.GetMouseButton(0))
        {
            float delty = Input.mousePosition.y - starty;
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
        if (tcp.reload)
        {
            reload_user_data();
            create_rows();
            tcp.reload = false;
        }
    }

    private void backtocomputer()
    {
        if(tcp.eventsenabled)
        SceneManager.LoadScene("computer");
    }
    
    private void reload_user_data()
    {
        connections = PlayerPrefs.GetString("connections").Split(',');
        if (PlayerPrefs.GetString("connections") == string.Empty)
        {
            connections = new string[0];
        }
    }

    private void create_rows()
    {
        Debug.Log(PlayerPrefs.GetString("connections"));
        for (int i = 0; i < connectionstransform.childCount; i++)
        {
            Destroy(connectionstransform.GetChild(i).gameObject);
        }

        int r = int.Parse(""+tcp.routersstats[int.Parse(PlayerPrefs.GetString("equippedrouter"))][4]);
        if (r < connections.Length)
        {
            r = connections.Length;
        }

        maxscroll = r/2;
        if (r % 2 > 0)
        {
            maxscroll++;
        }

        maxscroll *= 225;
        maxscroll -= 775;
        Debug.Log(maxscroll);
        if (maxscroll < 0+26f)
        {
            maxscroll = 0f;
        }

        for (int i = 0; i < r; i++)
        {
            GameObject a =  Instantiate(connectionrow, connectionstransform);
            if (i % 2 == 0)
            {
                a.gameObject.GetComponent<RectTransform>().localPosition = new Vector3(-300f, i/2 * -225 + 275, 0f);
            }
            else
            {
                a.gameObject.GetComponent<RectTransform>().localPosition = new Vector3(300f, i/2 * -225 + 275, 0f);
            }

            if (i < connections.Length)
            {
                Debug.Log(connections[i]);
                string[] t = connections[i].Split('/');
                a.name = "connection" + t[0];
                if (t[0].StartsWith("D"))
                {
                    Debug.Log("douwnload:" + connections[i]);
                    if (int.Parse(t[0].Substring(1)) > -1)
                    {
                        a.transform.Find("out").gameObject.SetActive(true);
                        
                    a.transform.Find("endnowbtn").gameObject.SetActive(true);
                    a.transform.Find("endnowbtn").GetComponent<Button>().onClick.AddListener(()=>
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
                        a.transform.Find("in").gameObject.SetActive(true);
                    }
                    if (t[4] == "-1")
                    {
                        if (int.Parse(t[0].Substring(1)) > -1)
                        {
                            a.transform.Find("startdownload").gameObject.SetActive(true);
                            Debug.Log(a.transform.Find("startdownload").gameObject.GetComponent<Button>().interactable);
                            a.transform.Find("startdownload").gameObject.GetComponent<Button>().onClick.AddListener(()=>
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
                            a.transform.Find("downloadprogress").gameObject.SetActive(true);
                            a.transform.Find("downloadprogress").gameObject.GetComponent<Text>().text =
                                "Download:\nNOT STARTED";
                        }
                    }
                    else
                    {
                        a.transform.Find("downloadprogress").gameObject.SetActive(true);
                        a.transform.Find("downloadprogress").gameObject.GetComponent<timer>().now =
                            (double.Parse(t[4], CultureInfo.InvariantCulture) * ((tcp.timestamp - double.Parse(t[5], CultureInfo.InvariantCulture)) / 1000));
                        a.transform.Find("downloadprogress").gameObject.GetComponent<timer>().change =
                            (double.Parse(t[4], CultureInfo.InvariantCulture));
                        a.transform.Find("downloadprogress").gameObject.GetComponent<timer>().end = "$";
                        a.transform.Find("downloadprogress").gameObject.GetComponent<timer>().prefix = "Download:\n";
                        a.transform.Find("downloadprogress").gameObject.GetComponent<timer>().enabled = true;
                    }

                    if (t[6] == "-1")
                    {
                        if (int.Parse(t[0].Substring(1)) < 0)
                        {
                            a.transform.Find("startdisconnect").gameObject.SetActive(true);
                            Debug.Log(a.transform.Find("startdisconnect").gameObject.GetComponent<Button>().interactable);
                            a.transform.Find("startdisconnect").gameObject.GetComponent<Button>().onClick.AddListener(()=>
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
                            a.transform.Find("disconnectprogress").gameObject.SetActive(true);
                            a.transform.Find("disconnectprogress").gameObject.GetComponent<Text>().text =
                                "Disconnect:\nNOT STARTED";
                        }
                    }
                    else
                    {
                        a.transform.Find("disconnectprogress").gameObject.SetActive(true);
                        a.transform.Find("disconnectprogress").gameObject.GetComponent<timer>().now =
                            (double.Parse(t[3], CultureInfo.InvariantCulture) / double.Parse(t[6], CultureInfo.InvariantCulture) * 1000) + double.Parse(t[7], CultureInfo.InvariantCulture) - tcp.timestamp;
                        a.transform.Find("disconnectprogress").gameObject.GetComponent<timer>().change = -1000;
                        a.transform.Find("disconnectprogress").gameObject.GetComponent<timer>().special = 0;
                        a.transform.Find("disconnectprogress").gameObject.GetComponent<timer>().prefix =
                            "Disconnect:\n";
                        a.transform.Find("disconnectprogress").gameObject.GetComponent<timer>().enabled = true;
                    }
                }
                else if (t[0].StartsWith("E"))
                {
                    Debug.Log("end:" + connections[i]);
                    a.transform.Find("downloadprogress").gameObject.SetActive(true);
                    if (double.Parse(t[2], CultureInfo.InvariantCulture) > -1)
                    {
                        if (int.Parse(t[0].Substring(1)) > -1)
                        {
                            a.transform.Find("downloadprogress").gameObject.GetComponent<Text>().text = t[2] + "$";
                        }
                        else
                        {
                            a.transform.Find("downloadprogress").gameObject.GetComponent<Text>().text = "-" + t[2]+ "$";
                            a.transform.Find("downloadprogress").gameObject.GetComponent<Text>().color = new Color32(242, 9, 9, 255);
                        }
                    }
                    else if(t[2] == "-1")
                    {
                        a.transform.Find("downloadprogress").gameObject.GetComponent<Text>().text = "Failed";
                    }
                    else
                    {
                        a.transform.Find("downloadprogress").gameObject.GetComponent<Text>().text = "Aborted";
                    }

                    a.transform.Find("endok").gameObject.SetActive(true);
                    a.transform.Find("endok").gameObject.GetComponent<Button>().onClick.AddListener(() =>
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
                    Debug.Log(t[0]);
                    double s = 0;
                    if (int.Parse(t[0]) > -1)
                    {
                        a.transform.Find("out").gameObject.SetActive(true);
                        
                    }
                    else
                    {
                        
                        a.transform.Find("in").gameObject.SetActive(true);
                    }

                    if (int.Parse(t[0]) > -1)
                    {
                        s = double.Parse(t[4], CultureInfo.InvariantCulture) - double.Parse(t[9], CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        s = double.Parse(t[9], CultureInfo.InvariantCulture) - double.Parse(t[4], CultureInfo.InvariantCulture);
                    }

                    Debug.Log(s);
                    
                    a.transform.Find("name").gameObject.SetActive(true);
                    a.transform.Find("name").gameObject.GetComponent<Text>().text = tcp.get_other_user_data(int.Parse(t[1]));
                    
                    a.transform.Find("speed").gameObject.GetComponent<Text>().text = tcp.numshort(s);
                    a.transform.Find("speed").gameObject.SetActive(true);
                    a.transform.Find("progress").gameObject.GetComponent<timer>().now =(float) ((double.Parse(t[7], CultureInfo.InvariantCulture) + s * (float)(tcp.timestamp - double.Parse(t[6], CultureInfo.InvariantCulture)) / 1000) / double.Parse(t[5], CultureInfo.InvariantCulture) * 100.0);
                    a.transform.Find("progress").gameObject.GetComponent<timer>().change =(float) ((s) / double.Parse(t[5], CultureInfo.InvariantCulture) * 100.0);
                    a.transform.Find("progress").gameObject.GetComponent<timer>().end = "%";
                    a.transform.Find("progress").gameObject.GetComponent<timer>().special = 1;
                    a.transform.Find("progress").gameObject.SetActive(true);

                    a.transform.Find("configbtn").gameObject.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        tcp.attackon = int.Parse(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.transform
                            .parent.name.Substring(10));
                        tcp.startorconfig = 1;
                        SceneManager.LoadScene("attackconfig");
                    });
                    a.transform.Find("configbtn").gameObject.SetActive(true);
                    
                    if (int.Parse(t[0]) > -1)
                    {
                        a.transform.Find("abortbtn").gameObject.GetComponent<Button>().onClick.AddListener(() =>
                        {
                            int conid =
                                int.Parse(
                                    UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.transform
                                        .parent.name.Substring(10));
                            tcp.abort_connection(conid);
                        });
                        a.transform.Find("abortbtn").gameObject.SetActive(true);
                    }
                }
            }
            else
            {
                a.transform.Find("portfree").gameObject.SetActive(true);
            }
        }
    }
}
