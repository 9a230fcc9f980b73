using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds a time label. Start and Update do nothing.
/// </summary>
public class computerdetails : MonoBehaviour {
	public Text time;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
