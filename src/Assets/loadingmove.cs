using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Both transforms move 2 units per frame and snap back by 50 every 25 frames, looping the
/// animation.
/// </summary>
public class loadingmove : MonoBehaviour {

    public Transform up;
    public Transform down;
    float state;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
        // state only takes even whole values, so the exact == 50 test holds.
        if (state == 50)
        {
            up.Translate(0, -50, 0);
            down.Translate(0, 50, 0);
            state = 0;
        }
        up.Translate(0, 2, 0);
        down.Translate(0, -2, 0);
        state+=2;
    }
}
