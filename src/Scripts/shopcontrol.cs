/*
 * Runs a shop screen with three tabs: pets, servers and routers. Each tab is a scrollable column
 * of rows built from a prefab, one row per catalog entry. Start wires the buttons, reads the saved
 * player state from PlayerPrefs through reload_user_data, and opens tab 0. Each row shows either a
 * buy button or a price label, depending on whether the live balance covers the price. Rows whose
 * state can flip as money rises or falls are kept in btnchange, and Update toggles them. Buy and
 * equip clicks start the moneychange animation and pass the row index to the tcp component; when
 * tcp.reload is set, the state is reread and the open tab rebuilt.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using System.Globalization;
public class shopcontrol : MonoBehaviour
{
    /// <summary>
    /// One of these prefabs is instantiated for each catalog entry, under the rows transform of the
    /// matching tab.
    /// </summary>
    public GameObject petprefab;
    public GameObject serverprefab;
    public GameObject routerprefab;

    public Button petslabelbtn;
    public Button serverslabelbtn;
    public Button routerslabelbtn;

    public tcp tcp;
    public moneychangecontrol moneychange;

    /// <summary>
    /// The pet catalog refers to these by position, so pet i previews with controller pet{i}.
    /// </summary>
    public RuntimeAnimatorController pet0;
    public RuntimeAnimatorController pet1;
    public RuntimeAnimatorController pet2;
    public RuntimeAnimatorController pet3;
    public RuntimeAnimatorController pet4;
    public RuntimeAnimatorController pet5;

    /// <summary>
    /// Indexed by row number, so a server or router catalog must not have more entries than these
    /// arrays hold.
    /// </summary>
    public Sprite[] serversimgs = new Sprite[5];
    public Sprite[] routersimgs = new Sprite[5];

    public Button backtocomputerbtn;

    public timer moneytext;
    /// <summary>
    /// Character i is '1' when pet i is owned; a pet whose index is past the end of the string is
    /// treated as not owned.
    /// </summary>
    private string ownedpets;
    private int equippedpet;
    private int equippedrouter;
    /// <summary>
    /// Owned counts by catalog position, parsed from comma-separated prefs; entries past the end of
    /// the array count as zero.
    /// </summary>
    private int[] ownedservers;
    private int[] ownedrouters;
    /// <summary>
    /// Balance snapshot: live balance = money + (tcp.timestamp - lastmoneycheck) * moneyspeed /
    /// 1000. For example, money 100, elapsed 2000 and speed 5 give 100 + 2000*5/1000 = 110.
    /// </summary>
    private double money;
    private double moneyspeed;
    private double lastmoneycheck;
    public Transform petsrowstransform;
    public Transform serversrowstransform;
    public Transform routersrowstransform;
    /// <summary>
    /// Set only by create_pets_rows; until then Update neither scrolls nor toggles buttons.
    /// </summary>
    private bool loaded;
    private float starty;
    /// <summary>
    /// Offset of the active tab's rows, kept within 0..maxscroll by the drag code.
    /// </summary>
    private float scroll;
    private float maxscroll;

    /// <summary>
    /// 0 pets, 1 servers, 2 routers; picks which rows Update scrolls and which builder
    /// reload_user_data reruns.
    /// </summary>
    private int selected;
    public object[][] petsstats;

    /// <summary>
    /// Entries are {price as boxed double, state as int (1 means buy shown, 0 means label shown),
    /// row GameObject}; each builder starts a new list because the old rows are destroyed.
    /// </summary>
    private List<object[]> btnchange = new List<object[]>();
    /// <summary>
    /// Sign of moneyspeed (-1, 0 or 1), used to decide which rows can change affordability.
    /// </summary>
    private int moneyupordown;

    void Start()
    {
        // Found by object name, replacing any inspector value; it must be set before
        // reload_user_data reads tcp.timestamp.
        tcp = GameObject.Find("tcp").GetComponent<tcp>();

        backtocomputerbtn.onClick.AddListener(backtocomputer);
        petslabelbtn.onClick.AddListener(delegate { select(0);});
        serverslabelbtn.onClick.AddListener(delegate { select(1); });
        routerslabelbtn.onClick.AddListener(delegate { select(2); });

        // Because selected starts at 0, this already builds the pet tab; select(0) then builds it
        // again and sets scroll from its position.
        reload_user_data();
        select(0);
    }

    void Update()
    {
        if(loaded)
        {
            // Resetting the baseline on press keeps the first drag frame from jumping by the
            // distance moved since the last release.
            if(Input.GetMouseButtonDown(0))
            {
                starty = Input.mousePosition.y;
            }
            if(Input.GetMouseButton(0))
            {
                // Vertical pointer movement since the last frame, clamped so scroll stays within
                // 0..maxscroll. For example, scroll 1080 with maxscroll 1100 and a 50 drag is cut
                // to 20.
                float delty = Input.mousePosition.y - starty;
                if(scroll + delty < 0)
                {
                    delty = -scroll;
                }
                if(scroll + delty > maxscroll)
                {
                    delty = maxscroll - scroll;
                }
                scroll = scroll + delty;
                // Only the active tab's rows move; hidden tabs keep their own positions.
                switch (selected)
                {
                    case 0:
                        RectTransform petsrows = petsrowstransform.gameObject.GetComponent<RectTransform>();
                        petsrows.localPosition += new Vector3(0, delty, 0);
                        break;
                    case 1:
                        RectTransform serversrows = serversrowstransform.gameObject.GetComponent<RectTransform>();
                        serversrows.localPosition += new Vector3(0, delty, 0);
                        break;
                    case 2:
                        RectTransform routersrows = routersrowstransform.gameObject.GetComponent<RectTransform>();
                        routersrows.localPosition += new Vector3(0, delty, 0);
                        break;
                }
                // Moving the baseline every frame keeps the applied delta incremental rather than
                // cumulative.
                starty = Input.mousePosition.y;
            }

            double actualmoney = money + (tcp.timestamp - lastmoneycheck) * moneyspeed / 1000;

            // The state flag makes each row toggle once per crossing instead of on every frame
            // while the balance stays on one side of the price.
            for (int i = 0; i < btnchange.Count; i++)
            {
                if ((double)btnchange[i][0] <= actualmoney && (int)btnchange[i][1] == 0)
                {
                    btnchange[i][1] = 1;
                    ((GameObject)btnchange[i][2]).transform.Find("buybtn").gameObject.SetActive(true);
                    ((GameObject)btnchange[i][2]).transform.Find("nomoneytext").gameObject.SetActive(false);
                }
                if ((double)btnchange[i][0] > actualmoney && (int)btnchange[i][1] == 1)
                {
                    btnchange[i][1] = 0;
                    ((GameObject)btnchange[i][2]).transform.Find("buybtn").gameObject.SetActive(false);
                    ((GameObject)btnchange[i][2]).transform.Find("nomoneytext").gameObject.SetActive(true);
                }
            }
        }
        // Checked even before loading; the flag is cleared after rereading, so each request
        // rebuilds once.
        if(tcp.reload)
        {
            reload_user_data();
            tcp.reload = false;
        }
    }

    /// <summary>
    /// All three containers are hidden before the chosen one is shown, so exactly one tab is
    /// visible. scroll is taken from the container's current local y, so the clamp in Update
    /// measures from where the rows actually sit.
    /// </summary>
    private void select (int id)
    {
        selected = id;

        petsrowstransform.gameObject.SetActive(false);
        serversrowstransform.gameObject.SetActive(false);
        routersrowstransform.gameObject.SetActive(false);

        switch (id)
        {
            case 0:
                petsrowstransform.gameObject.SetActive(true);
                create_pets_rows();
                scroll = petsrowstransform.gameObject.GetComponent<RectTransform>().localPosition.y;
                break;
            case 1:
                serversrowstransform.gameObject.SetActive(true);
                create_servers_rows();
                scroll = serversrowstransform.gameObject.GetComponent<RectTransform>().localPosition.y;
                break;
            case 2:
                routersrowstransform.gameObject.SetActive(true);
                create_routers_rows();
                scroll = routersrowstransform.gameObject.GetComponent<RectTransform>().localPosition.y;
                break;

        }
    }
    private void reload_user_data()
    {
        ownedpets = PlayerPrefs.GetString("ownedpets");
        equippedpet = Convert.ToInt32(PlayerPrefs.GetString("equippedpet"));
        // Commas are turned into points so a saved value written with a decimal comma still parses
        // under the invariant culture.
        money = Double.Parse(PlayerPrefs.GetString("money").Replace(',', '.'), CultureInfo.InvariantCulture);
        moneyspeed = Double.Parse(PlayerPrefs.GetString("moneyspeed"), CultureInfo.InvariantCulture);
        lastmoneycheck = Double.Parse(PlayerPrefs.GetString("lastmoneycheck"), CultureInfo.InvariantCulture);
        // A zero rate leaves moneyupordown at 0, so the builders track no rows and Update never
        // toggles any.
        if(moneyspeed == 0)
        {
            moneyupordown = 0;
        } else if(moneyspeed > 0)
        {
            moneyupordown = 1;
        } else if(moneyspeed < 0)
        {
            moneyupordown = -1;
        }
        // Gives the display timer the live balance and its rate, so the money text can advance
        // without further calls.
        moneytext.now = money + (tcp.timestamp - lastmoneycheck) * moneyspeed / 1000;
        moneytext.special = -1;
        moneytext.end = "$";
        moneytext.change = moneyspeed;
        equippedrouter = Int32.Parse(PlayerPrefs.GetString("equippedrouter"));
        Debug.Log(equippedrouter);
        // Each comma-separated entry must parse as an integer; position i holds the count for
        // catalog entry i.
        string[] ownedserverss = PlayerPrefs.GetString("ownedservers").Split(',');
        ownedservers = new int[ownedserverss.Length];
        for (int i = 0; i < ownedserverss.Length; i++)
        {
            ownedservers[i] = int.Parse(ownedserverss[i]);
        }
        string[] ownedrouterss = PlayerPrefs.GetString("ownedrouters").Split(',');
        ownedrouters = new int[ownedrouterss.Length];
        for (int i = 0; i < ownedrouterss.Length; i++)
        {
            ownedrouters[i] = int.Parse(ownedrouterss[i]);
        }
        // Rebuilds the open tab so ownership, equip state and affordability reflect the reread
        // data.
        switch (selected)
        {
            case 0:
                create_pets_rows();
                break;
            case 1:
                create_servers_rows();
                break;
            case 2:
                create_routers_rows();
                break;
        }
        Debug.Log(btnchange.Count);
    }

    private void create_pets_rows()
    {
        btnchange = new List<object[]>();
        // Columns: name, animator controller, price, speed (shown as $/min) and capacity (shown as
        // $). The entry at index 0 costs 0, so it is always affordable.
        petsstats = new object[][]
        {
            new object[] {"Parrot", pet0, 0d, 200d, 10000d },
            new object[] {"John", pet1, 40000d, 500d, 25000d },
            new object[] {"Nigga", pet2, 200000d, 1800d, 75000d },
            new object[] {"Banana", pet3, 500000d, 3200d, 125000d },
            new object[] {"Disco", pet4, 1000000d, 7000d, 240000d },
            new object[] {"Humus", pet5, 2500000d, 35000d, 1000000d },
        };
        // Destroy is deferred to the end of the frame, so old and new rows briefly coexist; new
        // rows are found by name and position, not by this tag.
        GameObject[] rowswithtag = GameObject.FindGameObjectsWithTag("pet_shop_row");
        foreach (GameObject r in rowswithtag)
        {
            Destroy(r);
        }
        int count = petsstats.Length;
        // Rows are spaced 275 apart, so the limit is 275*count - 550; with 6 pets that is 1100.
        maxscroll = -(-275 * count + 550);
        for (int i = 0; i < count; i++)
        {
            GameObject row = Instantiate(petprefab, petsrowstransform);
            // Click handlers recover i from this name with Substring(6), the length of "petrow",
            // so the prefix and the substring length must change together.
            row.name = "petrow" + i.ToString();
            row.transform.Find("petname").GetComponent<Text>().text = (string)petsstats[i][0];
            row.transform.Find("petpreview").GetComponent<Animator>().runtimeAnimatorController = (RuntimeAnimatorController)petsstats[i][1];
            row.transform.Find("speedtext").GetComponent<Text>().text = "Speed:\n" + tcp.numshort((double)petsstats[i][3]) + "$/min";
            row.transform.Find("capacitytext").GetComponent<Text>().text = "Capacity:\n" + tcp.numshort((double)petsstats[i][4]) + "$";
            // Pets past the end of the ownership string take the same buy path as unowned pets.
            if (ownedpets.Length - 1 < i)
            {
                row.transform.Find("buybtn").transform.GetComponent<Button>().onClick.AddListener(delegate
                {
                    // The index comes from the clicked button's parent name rather than the loop
                    // variable, so the button must be a direct child of the row.
                    string rowname = EventSystem.current.currentSelectedGameObject.transform.parent.name;
                    int rowid = Convert.ToInt32(rowname.Substring(6));

                    // The animation starts from the saved money snapshot, not the live balance,
                    // and subtracts the price before tcp.buy_pet is called with the index.
                    moneychange.startmoney = money;
                    moneychange.change = -(double)petsstats[rowid][2];
                    moneychange.start = true;

                    tcp.buy_pet(rowid);
                });
                row.transform.Find("buybtn").transform.Find("price").GetComponent<Text>().text = tcp.numshort((double)petsstats[i][2]) + "$";
                // For example, money 30000, elapsed 5000 and speed 2 give 30010, which is below
                // the 40000 price. The label is shown, and with a rising balance the row is
                // tracked with state 0 until Update shows its buy button.
                if (money + (tcp.timestamp - lastmoneycheck) * moneyspeed / 1000 >= (double)petsstats[i][2])
                {
                    // An affordable row only needs tracking when the balance is falling, since a
                    // rising balance cannot take it below the price.
                    if(moneyupordown == -1)
                    {
                        btnchange.Add(new object[] {petsstats[i][2], 1, row});
                    }
                    row.transform.Find("buybtn").gameObject.SetActive(true);
                }
                else
                {
                    if(moneyupordown == 1)
                    {
                        btnchange.Add(new object[] { petsstats[i][2], 0, row });
                    } 
                    row.transform.Find("nomoneytext").gameObject.SetActive(true);
                    row.transform.Find("nomoneytext").GetComponent<Text>().text = tcp.numshort((double)petsstats[i][2]) + "$";
                }
            }
            else
            {
                // An owned pet shows either the equipped label or an equip button; the button
                // calls tcp.collect before tcp.equip_pet with the parsed index.
                if (ownedpets[i] == '1')
                {
                    if (equippedpet == i)
                    {
                        row.transform.Find("equippedtext").gameObject.SetActive(true);
                    }
                    else
                    {
                        row.transform.Find("equipbtn").gameObject.SetActive(true);
                        row.transform.Find("equipbtn").transform.GetComponent<Button>().onClick.AddListener(delegate
                        {
                            string rowname = EventSystem.current.currentSelectedGameObject.transform.parent.name;
                            int rowid = Convert.ToInt32(rowname.Substring(6));
                            tcp.collect();
                            tcp.equip_pet(rowid);
                        });
                    }
                }
                else
                {
                    // A flag other than '1' is treated as not owned and gets the same buy and
                    // affordability handling as above.
                    row.transform.Find("nomoneytext").GetComponent<Text>().text = tcp.numshort((double)petsstats[i][2]) + "$";
                    row.transform.Find("buybtn").transform.GetComponent<Button>().onClick.AddListener(delegate
                    {
                        string rowname = EventSystem.current.currentSelectedGameObject.transform.parent.name;
                        int rowid = Convert.ToInt32(rowname.Substring(6));

                        moneychange.startmoney = money;
                        moneychange.change = -(double)petsstats[rowid][2];
                        moneychange.start = true;

                        tcp.buy_pet(rowid);
                    });
                    row.transform.Find("buybtn").transform.Find("price").GetComponent<Text>().text = tcp.numshort((double)petsstats[i][2]) + "$";
                    if (money + (tcp.timestamp - lastmoneycheck) * moneyspeed / 1000 >= (double)petsstats[i][2])
                    {
                        if (moneyupordown == -1)
                        {
                            btnchange.Add(new object[] { petsstats[i][2], 1, row });
                        }
                        row.transform.Find("buybtn").gameObject.SetActive(true);
                    }
                    else
                    {
                        if (moneyupordown == 1)
                        {
                            btnchange.Add(new object[] { petsstats[i][2], 0, row });
                        }
                        row.transform.Find("nomoneytext").gameObject.SetActive(true);
                    }
                }
            }
            // Row 0 sits at y 50, row 1 at -225 and row 5 at -1325.
            float positiony = -275 * i + 400 - 350;
            RectTransform rowform = row.GetComponent<RectTransform>();
            rowform.localPosition = new Vector3(0, positiony, 0);
        }
        // Enables scrolling and button toggling in Update.
        loaded = true;
    }
    private void create_servers_rows()
    {
        btnchange = new List<object[]>();
        // Columns read here: 0 name, 1 speed (shown in b/s), 2 price.
        object[][] serversstats = tcp.serversstats;

        maxscroll = -(-275 * serversstats.Length + 550);

        GameObject[] rowswithtag = GameObject.FindGameObjectsWithTag("server_shop_row");
        foreach (GameObject r in rowswithtag)
        {
            Destroy(r);
        }
        // A manual counter runs alongside foreach and gives the row name, position, sprite and
        // owned count.
        int i = 0;
        foreach (object[] server in serversstats)
        {
            GameObject row = Instantiate(serverprefab, serversrowstransform);
            row.name = "serverrow" + i.ToString();

            float positiony = -275 * i + 400 - 350;
            RectTransform rowform = row.GetComponent<RectTransform>();
            rowform.localPosition = new Vector3(0, positiony, 0);

            int owned = 0;
            // Servers past the end of the saved list show as owned zero times.
            if(ownedservers.Length > i)
            {
                owned = ownedservers[i];
            } else
            {
                owned = 0;
            }

            row.transform.Find("serverpreview").GetComponent<Image>().sprite = serversimgs[i];
            row.transform.Find("ownedtext").GetComponent<Text>().text = "Owned: " + tcp.numshort(owned) + "x";
            row.transform.Find("speedtext").GetComponent<Text>().text = "Speed:\n" + tcp.numshort((double)server[1]) + "b/s";
            row.transform.Find("servername").GetComponent<Text>().text = (string)server[0];
            row.transform.Find("buybtn").Find("price").gameObject.GetComponent<Text>().text = tcp.numshort((double)server[2]) + "$";
            // The price comes from the captured entry but the index from the row name
            // (Substring(9), the length of "serverrow"); the two agree because row i is named from
            // entry i.
            row.transform.Find("buybtn").transform.GetComponent<Button>().onClick.AddListener(delegate
            {
                string rowname = EventSystem.current.currentSelectedGameObject.transform.parent.name;
                int rowid = Convert.ToInt32(rowname.Substring(9));

                moneychange.startmoney = money;
                moneychange.change = -(double)server[2];
                moneychange.start = true;

                tcp.buy_server(rowid);
            });
            row.transform.Find("nomoneytext").gameObject.GetComponent<Text>().text = tcp.numshort((double)server[2]) + "$";
            // Same affordability and tracking rule as for pets.
            if (money + (tcp.timestamp - lastmoneycheck) * moneyspeed / 1000 >= (double)server[2])
            {
                if (moneyupordown == -1)
                {
                    btnchange.Add(new object[] { server[2], 1, row });
                }
                row.transform.Find("buybtn").gameObject.SetActive(true);
            }
            else
            {
                if (moneyupordown == 1)
                {
                    btnchange.Add(new object[] { server[2], 0, row });
                }
                row.transform.Find("nomoneytext").gameObject.SetActive(true);
            }
            i++;
        }
    }
    private void create_routers_rows()
    {
        btnchange = new List<object[]>();
        // Columns read here: 0 name, 1 firewall, 2 price, 3 download, 4 HP.
        object[][] routersstats = tcp.routersstats;

        GameObject[] rowswithtag = GameObject.FindGameObjectsWithTag("router_shop_row");
        maxscroll = -(-275 * routersstats.Length + 550);
        foreach (GameObject r in rowswithtag)
        {
            Destroy(r);
        }
        // Saved connections decide whether equipping another router needs a confirmation. Entries
        // starting with "E" are skipped, entries starting with "D-" or "-" count as incoming, and
        // any other entry counts as outgoing.
        string[] connections = PlayerPrefs.GetString("connections").Split(',');
        bool incominggoing = false;
        bool outcominggoing = false;
        bool show = false;
        string warningtext = string.Empty;
        // An empty saved string splits into a single empty entry; this test skips that case, so no
        // warning text is built.
        if (connections.Length != 1 || connections[0] != string.Empty)
        {
            foreach (string connection in connections)
            {
                if (!connection.StartsWith("E"))
                {
                    if (connection.StartsWith("D-") || connection.StartsWith("-"))
                    {
                        incominggoing = true;
                    }
                    else
                    {
                        outcominggoing = true;
                    }
                }
            }
            if (incominggoing)
            {
                warningtext = warningtext +
                    "Some incoming connection(s) are still active, switching router will cause loss of all money immediately.\n\n";
                show = true;
            }
            if (outcominggoing)
            {
                warningtext = warningtext +
                    "Some outcoming connection(s) are still active, these connection will be aborted.\n\n";
                show = true;
            }
            // "Proceed?" is appended whenever any entry exists, even if every entry was skipped;
            // show then stays false and the dialog is not used.
            warningtext = warningtext + "Proceed?";
        }
        Debug.Log(show);
        transform.Find("routerwarning").Find("text").gameObject.GetComponent<Text>().text = warningtext;
        for (int i = 0; i < routersstats.Length; i ++)
        {
            GameObject row = Instantiate(routerprefab, routersrowstransform);

            float positiony = -275 * i + 400 - 350;
            RectTransform rowform = row.GetComponent<RectTransform>();
            rowform.localPosition = new Vector3(0, positiony, 0);
            
            row.transform.Find("firewalltext").gameObject.GetComponent<Text>().text = "Firewall:\n" + tcp.numshort((double)routersstats[i][1]) + "B";
            row.transform.Find("downloadtext").gameObject.GetComponent<Text>().text = "Download:\n" + tcp.numshort((double)routersstats[i][3]) + "B/s";
            row.transform.Find("hptext").gameObject.GetComponent<Text>().text = "HP:" + tcp.numshort((double)routersstats[i][4]);
            row.transform.Find("routername").gameObject.GetComponent<Text>().text = "" + routersstats[i][0];
            row.transform.Find("routerpreview").gameObject.GetComponent<Image>().sprite = routersimgs[i];
            row.name = "routerrow" + i;

            // The equipped label depends only on equippedrouter, not on the owned count.
            if (equippedrouter == i)
            {
                row.transform.Find("equippedtext").gameObject.SetActive(true);
            }
            // Routers past the end of the owned list show zero and get no equip button; an equip
            // button appears only when the count is above zero.
            if (i >= ownedrouters.Length)
            {
                row.transform.Find("ownedtext").gameObject.GetComponent<Text>().text = "Owned: 0x";
            }
            else
            {
                row.transform.Find("ownedtext").gameObject.GetComponent<Text>().text = "Owned: " + tcp.numshort(ownedrouters[i]);
                if (ownedrouters[i] > 0)
                {
                    row.transform.Find("equipnewbtn").transform.gameObject.SetActive(true);
                    // With the warning in effect, the click stores the index in
                    // tcp.routertoequipid and replaces all listeners on the dialog's yes and no
                    // buttons, so handlers do not pile up across clicks. Yes equips the stored
                    // index, and both buttons hide the dialog through the clicked button's parent.
                    if (show == true)
                    {
                        row.transform.Find("equipnewbtn").transform.GetComponent<Button>().onClick.AddListener(delegate
                        {
                            string rowname = EventSystem.current.currentSelectedGameObject.transform.parent.name;
                            int rowid = Convert.ToInt32(rowname.Substring(9));
                            tcp.routertoequipid = rowid;
                            routersrowstransform.parent.Find("routerwarning").Find("nobtn").GetComponent<Button>().onClick.RemoveAllListeners();
                            routersrowstransform.parent.Find("routerwarning").Find("yesbtn").GetComponent<Button>().onClick.RemoveAllListeners();
                            routersrowstransform.parent.Find("routerwarning").Find("nobtn").GetComponent<Button>().onClick.AddListener(delegate
                            {
                                EventSystem.current.currentSelectedGameObject.transform.parent.gameObject.SetActive(false);
                            });
                            routersrowstransform.parent.Find("routerwarning").Find("yesbtn").GetComponent<Button>().onClick.AddListener(delegate
                            {
                                tcp.equip_router(tcp.routertoequipid);
                                EventSystem.current.currentSelectedGameObject.transform.parent.gameObject.SetActive(false);
                            });
                            routersrowstransform.parent.Find("routerwarning").gameObject.SetActive(true);
                        });
                    } else
                    {
                        // With no warning, the click equips directly using the index parsed from
                        // the row name.
                        row.transform.Find("equipnewbtn").transform.GetComponent<Button>().onClick.AddListener(delegate
                        {
                            string rowname = EventSystem.current.currentSelectedGameObject.transform.parent.name;
                            int rowid = Convert.ToInt32(rowname.Substring(9));
                            tcp.equip_router(rowid);
                        });
                    }
                }
            }
            // Buying is offered for every router whatever the owned count, since routers are
            // counted rather than owned once.
            row.transform.Find("buybtn").Find("price").gameObject.GetComponent<Text>().text = "BUY " + tcp.numshort((double)routersstats[i][2]) + "$";
            row.transform.Find("buybtn").transform.GetComponent<Button>().onClick.AddListener(delegate
            {
                string rowname = EventSystem.current.currentSelectedGameObject.transform.parent.name;
                int rowid = Convert.ToInt32(rowname.Substring(9));

                moneychange.startmoney = money;
                moneychange.change = -(double)routersstats[rowid][2];
                moneychange.start = true;

                tcp.buy_router(rowid);
            });
            row.transform.Find("nomoneytext").gameObject.GetComponent<Text>().text = tcp.numshort((double)routersstats[i][2]) + "$";
            // Same affordability and tracking rule as for pets and servers.
            if (money + (tcp.timestamp - lastmoneycheck) * moneyspeed / 1000 >= (double)routersstats[i][2])
            {
                if (moneyupordown == -1)
                {
                    btnchange.Add(new object[] { routersstats[i][2], 1, row });
                }
                row.transform.Find("buybtn").gameObject.SetActive(true);
            }
            else
            {
                if (moneyupordown == 1)
                {
                    btnchange.Add(new object[] { routersstats[i][2], 0, row });
                }
                row.transform.Find("nomoneytext").gameObject.SetActive(true);
            }
        }
    }

    private void backtocomputer()
    {
        // Clicks are ignored unless tcp.eventsenabled is true.
        if (tcp.eventsenabled == true)
        {
            SceneManager.LoadScene("computer");
        }
    }
}
