/*
 * Help screen with a scrolling panel and a button back to the computer scene. Dragging moves the
 * panel by the pointer's vertical movement each frame, and the offset is kept between 0 and
 * maxscroll.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class helpcontrol : MonoBehaviour
{
    public Transform scrollable;
    public Button backtocomputerbtn;
    private float scroll;
    private float starty;
    /// <summary>
    /// A fixed scroll limit that is not computed from the panel's content.
    /// </summary>
    private float maxscroll = 5000f;
    
    void Start()
    {
        backtocomputerbtn.onClick.AddListener(()=>
        {
            SceneManager.LoadScene("computer");
        });
        Debug.Log(maxscroll);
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
            RectTransform t = scrollable.gameObject.GetComponent<RectTransform>();
            t.localPosition += new Vector3(0f, delty, 0f);
            starty = Input.mousePosition.y;
        }
    }
}
