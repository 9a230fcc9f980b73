/*
 * Lets the player split server units between an owned column and an equipped column, then starts
 * or reconfigures the attack on tcp.attackon. Start fills both per-type count arrays from
 * PlayerPrefs, reading equipped only in config mode, and create_servers builds one tile for each
 * nonzero type. Tapping a tile opens countselector, and countselectdone moves the chosen number of
 * units across, creating or destroying tiles and re-laying them out with sort. attack turns the
 * equipped counts into tcp.attackservers and hands off to tcp. The arrays, the two tile counts and
 * the tile names "server"+index must stay in step across all these methods.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class attackconfigcontrol : MonoBehaviour {
	public Transform ownedtransform;
	public Transform equippedtransform;
	public GameObject server;
	public Text totalspeedtext;
	public Button confirmbtn;
	public Button cancelbtn;
	public GameObject countselector;
	public Sprite[] serverimgs = new Sprite[5];
	/// <summary>
	/// Unit counts per server type, indexed like serversstats; the same index names each tile and
	/// picks its sprite from serverimgs.
	/// </summary>
	int[] owned;
	int[] equipped;
	/// <summary>
	/// Number of tiles under each container; sort stops searching once it has placed this many.
	/// </summary>
	int equippedcount;
	int ownedcount;
	string[] connections;
	string[] connection;
	tcp tcp;
	object[][] serversstats;
	int opid;
	int startorconfig; //0-start 1-config
	int tmpserverdir; //0-from owned to equipped 1-back 
	/// <summary>
	/// Tile whose click opened countselector; countselectdone reads the type index back from its
	/// name.
	/// </summary>
	GameObject tmpservergo;

	float starty = -1;
	int scrollselected;
	/// <summary>
	/// Per-column vertical offset, index 0 for owned and 1 for equipped, kept between 0 and the
	/// maxscroll that sort sets.
	/// </summary>
	float[] scroll = new float[2];
	float[] maxscroll = new float[2];
	float oldval = -1;

	void Start() {
		tcp = GameObject.Find("tcp").GetComponent<tcp>();
		countselector.transform.Find("okbtn").GetComponent<Button>().onClick.AddListener(countselectdone);
		countselector.transform.Find("cancelbtn").GetComponent<Button>().onClick.AddListener(() => {
			countselector.SetActive(false);
		});
		connections = PlayerPrefs.GetString("connections").Split(new char[] {','});
		opid = tcp.attackon;
		startorconfig = tcp.startorconfig;
		serversstats = tcp.serversstats;
		owned = new int[serversstats.Length];
		equipped = new int[serversstats.Length];
		if (startorconfig == 1) {
			// The matching entry starts with the opid and a '/'; its field 3 holds the equipped
			// counts per type, joined by '!'.
			for(int i = 0; i < connections.Length; ++i) if (connections[i].StartsWith(opid + "/")) {
				connection = connections[i].Split(new char[] {'/'});
				break;
			}
			string[] tmpservers = connection[3].Split(new char[] {'!'});
			for (int i = 0; i < tmpservers.Length; ++i) equipped[i] = int.Parse(tmpservers[i]);
			Debug.Log(equipped);
		}
		string[] tmpowned = PlayerPrefs.GetString("ownedservers").Split(new char[] {','});
		for (int i = 0; i < tmpowned.Length; ++i) owned[i] = int.Parse(tmpowned[i]);
		create_servers();

		cancelbtn.onClick.AddListener(() => {
			SceneManager.LoadScene("hacking");
		});
		confirmbtn.onClick.AddListener(attack);
	}

	void attack() {
		int n = 0;
		// Finds the highest type index with a nonzero count so trailing zeros are dropped:
		// {2,0,5,0,0} gives n=2 and "2!0!5". If every count is zero, n stays 0 and a single "0" is
		// sent.
		if (equipped.Length != 0) for (int i = equipped.Length - 1; i > -1; --i) {
			Debug.Log(i);
			if (equipped[i] != 0) {
				n = i;
				break;
			}
		}
		string[] tmpservers = new string[n+1];
		for (int i = 0; i < n+1; ++i) {
			tmpservers[i] = "" + equipped[i];
		}
		tcp.attackservers = string.Join("!", tmpservers);
		if(startorconfig == 0) tcp.start_attack(opid); else tcp.config_attack(opid);

		SceneManager.LoadScene("hacking");
	}

	void Update() {
		if (countselector.activeInHierarchy) {
			float val = countselector.transform.Find("slider").GetComponent<Slider>().value;
			if (val != oldval) {
				countselector.transform.Find("count").GetComponent<Text>().text = tcp.numshort(val);
				oldval = val;
			}
		} else {
			// The press position picks the column, with x below 640 meaning owned. starty is reset
			// every frame, so delty is only this frame's movement.
			if(Input.GetMouseButtonDown(0)) {
				starty = Input.mousePosition.y;
				if(Input.mousePosition.x < 640) {
					scrollselected = 0;
				} else {
					scrollselected = 1;
				}
			}

			if (Input.GetMouseButton(0)){
				float delty = Input.mousePosition.y - starty;
				// Clamps the move so scroll stays within 0..maxscroll: scroll 100, maxscroll 225
				// and delty 200 give delty 125 and scroll 225.
				if (scroll[scrollselected] + delty < 0) delty = -scroll[scrollselected];
				if (scroll[scrollselected] + delty > maxscroll[scrollselected]) delty = maxscroll[scrollselected] - scroll[scrollselected];
				scroll[scrollselected] += delty;
				if (scrollselected == 0) {
					ownedtransform.gameObject.GetComponent<RectTransform>().localPosition = new Vector3(0, scroll[scrollselected], 0);
				} else {
					equippedtransform.gameObject.GetComponent<RectTransform>().localPosition = new Vector3(0, scroll[scrollselected], 0);
				}
				starty = Input.mousePosition.y;
			}
		}
	}

	void create_servers() {
		for (int i = 0; i < owned.Length; ++i) if (owned[i] > 0) create_server(0, i);
		for (int i = 0; i < equipped.Length; ++i) if (equipped[i] > 0) create_server(1, i);
		count_stats();
	}

	/// <summary>
	/// Lays out tiles server0..server9 in a three-column grid and skips absent indices so gaps
	/// close. Position p = i - missing goes to x = p%3*200-200 and y = -225 per row. With tiles at
	/// 0, 2 and 4 they take positions 0, 1 and 2 in row 0, and the loop breaks at i=4, so maxscroll
	/// is 0.
	/// </summary>
	void sort(int what) {
		Transform tmp;
		int count;
		if (what == 0) {
			tmp = ownedtransform;
		} else {
			tmp = equippedtransform;
		}
		if(what == 0) { //OWNED
			count = ownedcount;
		} else { //EQUIPPED
			count = equippedcount;
		}
		int missing = 0;
		int objs = 0;
		int i = 0;
		for (; i < 10; ++i) {
			if (tmp.Find("server" + i)) {
				++objs;
				tmp.Find("server" + i).GetComponent<RectTransform>().localPosition = new Vector3((i - missing) % 3 * 200 - 200, Mathf.Floor((i - missing) / 3) * -225, 0);
			} else {
				++missing;
			}
			if (objs == count) break; //skip searching for more objects in the array
		}
		maxscroll[what] = Mathf.Floor((i - missing) / 3) * 225;
	}

	/// <summary>
	/// Builds a tile for type i under owned (where 0) or equipped (1) and counts it before sort so
	/// the new tile is placed. Its click handler reads the type's count at click time, so the
	/// slider cap reflects later moves.
	/// </summary>
	void create_server(int where, int i) {
		Transform tmp;
		if (where == 0) {
			tmp = ownedtransform;
			++ownedcount;
		} else {
			tmp = equippedtransform;
			++equippedcount;
		}
		GameObject tmpserver = Instantiate(server, tmp);
		tmpserver.name = "server" + i;
		sort(where);
		tmpserver.gameObject.GetComponent<Image>().sprite = serverimgs[i];
		
		
		if (where == 0) {
			tmpserver.transform.Find("count").GetComponent<Text>().text = tcp.numshort(owned[i]);
			tmpserver.GetComponent<Button>().onClick.AddListener(() => {
				tmpservergo = EventSystem.current.currentSelectedGameObject;
				tmpserverdir = 0;
				countselector.transform.Find("slider").GetComponent<Slider>().minValue = 1;
				countselector.transform.Find("slider").GetComponent<Slider>().value = 1;
				countselector.transform.Find("preview").GetComponent<Image>().sprite = serverimgs[i];
				countselector.transform.Find("slider").GetComponent<Slider>().maxValue = owned[i];
				countselector.SetActive(true);
			});
		} else {
			tmpserver.transform.Find("count").GetComponent<Text>().text = tcp.numshort(equipped[i]);
			tmpserver.GetComponent<Button>().onClick.AddListener(() => {
				tmpservergo = EventSystem.current.currentSelectedGameObject;
				tmpserverdir = 1;
				countselector.transform.Find("slider").GetComponent<Slider>().minValue = 1;
				countselector.transform.Find("slider").GetComponent<Slider>().value = 1;
				countselector.transform.Find("preview").GetComponent<Image>().sprite = serverimgs[i];
				countselector.transform.Find("slider").GetComponent<Slider>().maxValue = equipped[i];
				countselector.SetActive(true);
			});
		}
	}

	void count_stats() {
		double sum = 0;
		for (int i = 0; i < equipped.Length; ++i) {
			// serversstats[i][1] is unboxed as double, so that entry must hold a boxed double; it
			// is weighted by the equipped count.
			sum += (double)serversstats[i][1] * equipped[i];
		}
		totalspeedtext.text = "Speed:" + tcp.numshort(sum) + "B/s";
	}

	void countselectdone() {
		int n = (int)countselector.transform.Find("slider").GetComponent<Slider>().value;
		if (tmpserverdir == 0) {
			Text tmpcount = tmpservergo.transform.Find("count").GetComponent<Text>();
			// Substring(6) skips "server" to recover the type index.
			int tmpn = Int32.Parse(tmpservergo.name.Substring(6));
			owned[tmpn] -= n;
			equipped[tmpn] += n;
			if (equippedtransform.Find("server" + tmpn)) {
				equippedtransform.Find("server" + tmpn).Find("count").GetComponent<Text>().text = tcp.numshort(equipped[tmpn]);
			} else {
				create_server(1, tmpn);
				equippedtransform.Find("server" + tmpn).Find("count").GetComponent<Text>().text = tcp.numshort(equipped[tmpn]);
			}
			tmpcount.text = tcp.numshort(owned[tmpn]);
			if (owned[tmpn] == 0) {
				--ownedcount;
				// Destroy takes effect only at the end of the frame, so the tile is renamed first
				// to keep sort from finding and placing it.
				tmpservergo.name = "tobedeleted";
				sort(0);
				Destroy(tmpservergo);
			}
			count_stats();
		} else {
			Text tmpcount = tmpservergo.transform.Find("count").GetComponent<Text>();
			int tmpn = Int32.Parse(tmpservergo.name.Substring(6));
			owned[tmpn] += n;
			equipped[tmpn] -= n;
			if (ownedtransform.Find("server" + tmpn)) {
				ownedtransform.Find("server" + tmpn).Find("count").GetComponent<Text>().text = tcp.numshort(owned[tmpn]);
			} else {
				create_server(0, tmpn);
				ownedtransform.Find("server" + tmpn).Find("count").GetComponent<Text>().text = tcp.numshort(owned[tmpn]);
			}
			tmpcount.text = tcp.numshort(equipped[tmpn]);
			if (equipped[tmpn] == 0) {
				--equippedcount;
				tmpservergo.name = "tobedeleted";
				sort(1);
				Destroy(tmpservergo);
			}
			count_stats();
		}
		countselector.SetActive(false);
	}
}
