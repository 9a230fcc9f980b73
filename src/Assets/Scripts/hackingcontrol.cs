/*
 * Shows a leaderboard of players split into 48 score categories of 150 points each, and lets the
 * player start an attack on someone in their own category or a higher one. Start sets the category
 * from the stored score, fills users through load, draws that category and scrolls so the player's
 * own row comes into view. Four buttons move the category by one or three, clamped to 0..47, and
 * each one redraws the label and the rows. draw_rows and catdraw both read catn and users, so both
 * must be set before either method runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using UnityEngine.SceneManagement;

public class hackingcontrol : MonoBehaviour
{
    
    public GameObject prefab;
    public tcp tcp;
    public Button backtocomputerbtn1;
    public Button backtocomputerbtn2;
    public GameObject canvas;
    public GameObject loadingcanvas;
    public Transform userrows;
    public Text catlabel;
    public Text catscore;
    public Button uponebtn;
    public Button upthreebtn;
    public Button downonebtn;
    public Button downthreebtn;
    public Text uponetext;
    public Text upthreetext;
    public Text downonetext;
    public Text downthreetext;
    /// <summary>
    /// Category being shown; category n covers scores from n*150 up to, but not including,
    /// (n+1)*150.
    /// </summary>
    private int catn = 0;

    private int id = -1;
    private bool loaded = false;
    private float starty;
    private float scroll;
    private float maxscroll;
    /// <summary>
    /// Each entry holds the user id, name and score at indexes 0, 1 and 2; load sorts the entries
    /// by score, highest first.
    /// </summary>
    private List<object[]> users;
    /// <summary>
    /// The player's own category, taken from the stored score.
    /// </summary>
    private int usercatn;
    void Start()
    {
        backtocomputerbtn1.onClick.AddListener(backtocomputer);
        backtocomputerbtn2.onClick.AddListener(backtocomputer);
        // Each shift button changes catn, clamps it to the 48 valid categories, and then redraws.
        uponebtn.onClick.AddListener(() =>
        {
            catn++;
            if (catn < 0)
            {
                catn = 0;
            }

            if (catn > 47)
            {
                catn = 47;
            }

            catdraw();
            draw_rows();
        });
        upthreebtn.onClick.AddListener(() =>
        {
            catn += 3;
            if (catn < 0)
            {
                catn = 0;
            }

            if (catn > 47)
            {
                catn = 47;
            }

            catdraw();
            draw_rows();
        });
        downonebtn.onClick.AddListener(() =>
        {
            catn--;
            if (catn < 0)
            {
                catn = 0;
            }

            if (catn > 47)
            {
                catn = 47;
            }

            catdraw();
            draw_rows();
        });
        downthreebtn.onClick.AddListener(() =>
        {
            catn -= 3;
            if (catn < 0)
            {
                catn = 0;
            }

            if (catn > 47)
            {
                catn = 47;
            }

            catdraw();
            draw_rows();
        });
        tcp = GameObject.Find("tcp").GetComponent<tcp>();
        id = int.Parse(PlayerPrefs.GetString("PlayerID"));
        int s = int.Parse(PlayerPrefs.GetString("score"));
        // A score of 1000 gives category 6; scores of 7200 and above would give 48 or more and are
        // capped at 47.
        usercatn = s / 150;
        if (usercatn > 47)
        {
            usercatn = 47;
        }


        // load does all its work before its only yield, so StartCoroutine runs it to completion
        // here and users is filled before the next lines read it.
        StartCoroutine(load());
        catn = usercatn;
        double catstart = catn * 150;
        List<object[]> catusers = users
            .Where(x => (double)x[2] >= catstart && (double)x[2] < catstart + 150).ToList();
        int userindex = catusers.FindIndex(x => (int)x[0] == id);
        // Offset that brings the player's row into view, 125*index - 195; e.g. index 3 gives 180,
        // and an index of -1 (player not found) gives -320, which the clamp below turns into 0.
        float delty = -(125 * userindex*-1 +400 - 75)+130;
        
        // draw_rows resets the list position and scroll, so the offset must be applied after it.
        draw_rows();

        scroll = delty;
            if (scroll < 0)
            {
                scroll = 0f;
            }

            if (scroll > maxscroll)
            {
                scroll = maxscroll;
            }
            RectTransform r = userrows.GetComponent<RectTransform>();
            r.localPosition += new Vector3(0f, scroll, 0f);
            Debug.Log(scroll);
            catdraw();


    }

    void Update()
    {
        // Dragging is ignored until load has run; after that the list moves by the pointer delta
        // each frame, clamped to 0..maxscroll.
        if (loaded)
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
                RectTransform t = userrows.GetComponent<RectTransform>();
                t.localPosition += new Vector3(0f, delty, 0f);
                starty = Input.mousePosition.y;
            }
        }
    }
    private void backtocomputer()
    {
        SceneManager.LoadScene("computer");
    }

    IEnumerator load()
    {
        users = tcp.get_user_list();
        // Scores are parsed through a string for sorting, so list position plus one is the global
        // rank used in draw_rows.
        users = users.OrderByDescending(o => int.Parse(""+o[2])).ToList();
        draw_rows();
        loadingcanvas.SetActive(false);
        loaded = true;
        
        yield break;
    }

    private void draw_rows()
    {
        // A redraw puts the list back at its top position with zero scroll; old rows are found
        // through the user_row tag.
        userrows.gameObject.GetComponent<RectTransform>().localPosition = new Vector3(0f, -200f,0f);
        scroll = 0f;
        GameObject[] gos = GameObject.FindGameObjectsWithTag("user_row");
        int i = 0;
        foreach (GameObject g in gos)
        {
            Destroy(g);
        }
        double catstart = catn * 150;
        List<object[]> catusers = users
            .Where(x => (double)x[2] >= catstart && (double)x[2] < catstart + 150).ToList();
        float count = catusers.Count();

        for (i = 0; i < count; i++)
        {
            GameObject g = Instantiate(prefab, userrows);
            g.name = "row" + catusers[i][0];
            g.transform.Find("name").GetComponent<Text>().text = (string)catusers[i][1];
            g.transform.Find("score").GetComponent<Text>().text = Convert.ToString(catusers[i][2]);
            // Global rank is the position in the full sorted list plus one; category rank is the
            // position in the filtered list plus one.
            g.transform.Find("globalrank").GetComponent<Text>().text =
                "#" + (users.FindIndex(x => x[0] == catusers[i][0]) + 1);
            g.transform.Find("catrank").GetComponent<Text>().text = "#" + (i + 1);
            Debug.Log(id+"=="+catusers[i][0]);
            // The attack button is hidden on the player's own row and in every category below the
            // player's.
            if (id == (int) catusers[i][0] || catn < usercatn)
                g.transform.Find("attackbtn").gameObject.SetActive(false);
            if (id == (int) catusers[i][0])
                g.transform.Find("youbg").gameObject.SetActive(true);
            g.transform.Find("attackbtn").GetComponent<Button>().onClick.AddListener(()=>
            {
            string attackto =
                UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.transform
                    .parent.name;
            // The target id is the part after the three-letter "row" prefix in the name of the
            // clicked button's parent.
            int userid = Convert.ToInt32(attackto.Substring(3));
            // -1 and -2 show the matching ports-full warning, 0 opens attackconfig with
            // startorconfig 0, and any other value does nothing.
            int returned = tcp.check_start_attack(userid);
            if (returned == -1)
            {
                canvas.transform.Find("portsfullwarning").gameObject.SetActive(true);
                canvas.transform.Find("portsfullwarning").Find("text").gameObject.GetComponent<Text>().text =
                    "Your ports are full!";
                // Old listeners are removed first so that repeated warnings do not pile up close
                // handlers.
                canvas.transform.Find("portsfullwarning").Find("okbtn").gameObject.GetComponent<Button>().onClick
                    .RemoveAllListeners();
                canvas.transform.Find("portsfullwarning").Find("okbtn").gameObject.GetComponent<Button>().onClick.AddListener(()=>
                {
                canvas.transform.Find("portsfullwarning").gameObject.SetActive(false);
                });
            }else if (returned == -2)
            {
                canvas.transform.Find("portsfullwarning").gameObject.SetActive(true);
                canvas.transform.Find("portsfullwarning").Find("text").gameObject.GetComponent<Text>().text =
                    "Target ports are full!";
                canvas.transform.Find("portsfullwarning").Find("okbtn").gameObject.GetComponent<Button>().onClick
                    .RemoveAllListeners();
                canvas.transform.Find("portsfullwarning").Find("okbtn").gameObject.GetComponent<Button>().onClick.AddListener(()=>
                {
                    canvas.transform.Find("portsfullwarning").gameObject.SetActive(false);
                });
            }
            else if (returned == 0)
            {
                tcp.attackon = userid;
                tcp.startorconfig = 0;
                SceneManager.LoadScene("attackconfig");
            }
        });
            // Rows stack 125 apart from y 300 downward; e.g. row 2 sits at 50.
            float deltpos = 125 * i *-1 +400- 100;
            RectTransform rect = g.GetComponent<RectTransform>();
            rect.localPosition = new Vector3(0f, deltpos, 0f);
        }
        // maxscroll is 125*(count-1) - 325; five rows give 175, and short lists clamp to 0.
        maxscroll = -(125 * (count-1) *-1 +400- 75);
        if (maxscroll < 0)
        {
            maxscroll = 0f;
        }
    }

    private void catdraw()
    {
        char[] letter = new[]
            {'F', 'E', 'D', 'C', 'B', 'A', '9', '8', '7', '6', '5', '4', '3', '2', '1', '0'};
        string[] plmi = new[] {"-", "", "+"};
        // The label is a letter picked by catn/3, running F down to 0, and a sign picked by
        // catn%3; e.g. catn 0 gives F-, 16 gives A, and 47 gives 0+.
        string catt = letter[catn / 3] + plmi[catn % 3];
        catlabel.text = "Category " + catt;
        catscore.text = catn*150 + "";
        // The neighbour labels use the same clamp as the buttons, so at either end they repeat the
        // edge category.
        int l = catn+1;
        if (l < 0)
        {
            l = 0;
        }

        if (l > 47)
        {
            l = 47;
        }
        uponetext.text = letter[l / 3] + plmi[l % 3];
        l = catn+3;
        if (l < 0)
        {
            l = 0;
        }

        if (l > 47)
        {
            l = 47;
        }
        upthreetext.text = letter[l / 3] + plmi[l % 3];
        l = catn-1;
        if (l < 0)
        {
            l = 0;
        }

        if (l > 47)
        {
            l = 47;
        }
        downonetext.text = letter[l / 3] + plmi[l % 3];
        l = catn-3;
        if (l < 0)
        {
            l = 0;
        }

        if (l > 47)
        {
            l = 47;
        }
        downthreetext.text = letter[l / 3] + plmi[l % 3];
    }
}
