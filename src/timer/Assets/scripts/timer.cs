using UnityEngine;
using UnityEngine.UI;

public class timer : MonoBehaviour
{

    private tcp tcp;
    private Text text;

    public double now, change;
    public string end = string.Empty;
    public string prefix = string.Empty;
    public int special = -1;


    // Start is called before the first frame update
    void Start()
    {

        tcp = GameObject.Find("tcp").GetComponent<tcp>();
        text = GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        //no change
        if (special == -1)
        {
            text.text = prefix + tcp.numshort(now) + end;
        }
        //hour timer
        else if (special == 0)
        {
            double tempnow = now;
            double plquant = Mathf.Floor((float)(tempnow / (1000.0 * 60.0 * 60.0)));
            tempnow = tempnow % (1000.0 * 60.0 * 60.0);
            double plmin = Mathf.Floor((float)(tempnow / (1000.0 * 60.0)));
            tempnow = tempnow % (1000.0 * 60.0);
            double plsec = Mathf.Floor((float)(tempnow / (1000.0)));


            string toprint = string.Empty;
            Debug.Log(plmin);
            if (plquant > 9.0)
            {
                toprint += plquant;
            }
            else if (plquant > 0.0)
            {
                toprint += ("0" + plquant);
            }
            else
            {
                toprint += "00";
            }
            toprint += ":";
            if (plmin > 9.0)
            {
                toprint += plmin;
            }
            else if (plmin > 0.0)
            {
                toprint += ("0" + plmin);
            }
            else
            {
                toprint += "00";
            }
            toprint += ":";
            if (plsec > 9.0)
            {
                toprint += plsec;
            }
            else if (plsec > 0.0)
            {
                toprint += ("0" + plsec);
            }
            else
            {
                toprint += "00";
            }

            text.text = prefix + toprint + end;
        }
        //two decimal timer
        else if (special == 1)
        {
            text.text = prefix + (Mathf.Floor(float.Parse(string.Empty + (now * 100.0)))/100f) + end;
        }

        now += change * Time.deltaTime;

        if (end == "%" && now >= 100.0)
        {
            tcp.check_connections();
        }
    }
}
