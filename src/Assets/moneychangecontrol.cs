/*
 * Shows a money change popup: another component sets startmoney, change and start, and the next
 * Update fills the old, change and new amounts through tcp.numshort, red with a minus sign for a
 * loss and green otherwise, then fades the canvas group.
 */
using UnityEngine;
using UnityEngine.UI;

public class moneychangecontrol : MonoBehaviour {

    public CanvasGroup canvasgroup;
    public Text oldmoneytext;
    public Text moneychangetext;
    public Text newmoneytext;
    public tcp tcp;
    public double startmoney;
    public double change;
    public bool start;

    private bool started;

    private float alpha = 1.0f;
    private float alphachange = 2.0f;

	// Use this for initialization
	void Start () {
        tcp = GameObject.Find("tcp").GetComponent<tcp>();

    }
	
	// Update is called once per frame
	void Update () {
        if (start && !started)
        {
            oldmoneytext.text = tcp.numshort(startmoney) + "$";
            if(change < 0)
            {
                moneychangetext.color = new Color(232.0f/255.0f, 18.0f/255.0f, 18.0f/255.0f);
                moneychangetext.text = "-" + tcp.numshort(-change) + "$";
            }
            else
            {
                moneychangetext.color = new Color(9.0f / 255.0f, 242.0f / 255.0f, 39.0f / 255.0f);
                moneychangetext.text = tcp.numshort(change) + "$";
            }
            newmoneytext.text = tcp.numshort(startmoney + change) + "$";
            started = true;
            start = false;
            alphachange = 2.0f;
        }

        if (started)
        {
            // alpha starts at 1, so the first show overshoots at once and fades out over about 4
            // s; it ends slightly below 0, so later shows fade in over about 2 s, then out over
            // about 4 s.
            alpha += Time.deltaTime / alphachange;
            if(alpha > 1.0f)
            {
                alphachange = -4.0f;
            }
            if(alpha < 0.0f)
            {
                started = false;
                canvasgroup.alpha = 0;
            }
            canvasgroup.alpha = alpha;
        }
    }
}
