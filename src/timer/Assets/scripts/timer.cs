/*
 * Draws a number on this object's Text each frame and advances it at a set rate. Update formats
 * now by special (-1 shortened via tcp.numshort, 0 as hours:minutes:seconds, 1 to two decimals),
 * wraps it in prefix and end, then adds change per second.
 */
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

        // Needs a scene object named "tcp" with a tcp component.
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
            // now is in milliseconds: 3,725,000 gives 1 hour, then the 125,000 left gives 2
            // minutes, then 5,000 gives 5 seconds, shown as 01:02:05.
            double hours = Mathf.Floor((float)(tempnow / (1000.0 * 60.0 * 60.0)));
            tempnow = tempnow % (1000.0 * 60.0 * 60.0);
            double minutes = Mathf.Floor((float)(tempnow / (1000.0 * 60.0)));
            tempnow = tempnow % (1000.0 * 60.0);
            double seconds = Mathf.Floor((float)(tempnow / (1000.0)));


            string toprint = string.Empty;
            Debug.Log(minutes);
            // Values under ten get a leading zero; zero shows as 00.
            if (hours > 9.0)
            {
                toprint += hours;
            }
            else if (hours > 0.0)
            {
                toprint += ("0" + hours);
            }
            else
            {
                toprint += "00";
            }
            toprint += ":";
            if (minutes > 9.0)
            {
                toprint += minutes;
            }
            else if (minutes > 0.0)
            {
                toprint += ("0" + minutes);
            }
            else
            {
                toprint += "00";
            }
            toprint += ":";
            if (seconds > 9.0)
            {
                toprint += seconds;
            }
            else if (seconds > 0.0)
            {
                toprint += ("0" + seconds);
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
            // Truncates rather than rounds: 12.3456 becomes 12.34.
            text.text = prefix + (Mathf.Floor((float)(now * 100.0))/100f) + end;
        }

        // The text is drawn before this step, so it lags one frame behind now.
        now += change * Time.deltaTime;

        // now is not reset here, so this call repeats every frame while now stays at or above 100.
        if (end == "%" && now >= 100.0)
        {
            tcp.check_connections();
        }
    }
}
