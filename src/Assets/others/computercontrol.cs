/*
 * Runs the computer desktop: its buttons open the other scenes, each only while tcp.eventsenabled
 * is true. It also shows the player's name, a clock and a money counter. Start loads the data and
 * calls tcp.check_connections, and Update redraws the clock and reloads the data whenever
 * tcp.reload is set.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class computercontrol : MonoBehaviour {
	public Button backtotablebtn;
	public Button hackingbtn;
	public Button eshopbtn;
	public Button connectionsbtn;
	public Button bankbtn;
	public Button helpbtn;
	public Button settingsbtn;

	public timer moneycounter;
	public Text moneyspeedtext;
	public Text playernametext;
	public Text time;

	public tcp tcp;

	string playername;

	double money;
	double moneyspeed;
	double lastcollect;
	double lastmoneycheck;

	void Start() {
		tcp = GameObject.Find("tcp").GetComponent<tcp>();
		backtotablebtn.onClick.AddListener(backtotable);
		hackingbtn.onClick.AddListener(hacking);
		eshopbtn.onClick.AddListener(eshop);
		connectionsbtn.onClick.AddListener(connections);
		bankbtn.onClick.AddListener(bank);
		helpbtn.onClick.AddListener(help);
		settingsbtn.onClick.AddListener(settings);
		reload_user_data();
		tcp.check_connections();
	}

	void Update() {
		// Pads hour and minute to two digits, giving 09:05 rather than 9:5.
		string hour = "" + System.DateTime.Now.Hour;
		if (hour.Length == 1) hour = "0" + hour;
		string minute = "" + System.DateTime.Now.Minute;
		if (minute.Length == 1) minute = "0" + minute;
		time.text = hour + ":" + minute;
		
		if (tcp.reload) {
			reload_user_data();
			// Clearing the flag keeps the reload from repeating every frame.
			tcp.reload = false;
		}
	}

	void backtotable() {
		if(tcp.eventsenabled) SceneManager.LoadScene("table");
	}
	void hacking() {
		if (tcp.eventsenabled) SceneManager.LoadScene("hacking");
	}
	void eshop() {
		if (tcp.eventsenabled) SceneManager.LoadScene("eshop");
	}
	void connections() {
		if (tcp.eventsenabled) SceneManager.LoadScene("connections");
	}
	void bank() {
		if (tcp.eventsenabled) SceneManager.LoadScene("bank");
	}
	void help() {
		if (tcp.eventsenabled) SceneManager.LoadScene("help");
	}
	void settings() {
		if (tcp.eventsenabled) SceneManager.LoadScene("settings");
	}

	void reload_user_data() {
		playername = PlayerPrefs.GetString("name");
		// Commas become dots before invariant parsing, so either decimal separator is accepted.
		money = double.Parse(PlayerPrefs.GetString("money").Replace(',', '.'), CultureInfo.InvariantCulture);
		moneyspeed = double.Parse(PlayerPrefs.GetString("moneyspeed"), CultureInfo.InvariantCulture);
		lastmoneycheck = double.Parse(PlayerPrefs.GetString("lastmoneycheck"), CultureInfo.InvariantCulture);
		Debug.Log(PlayerPrefs.GetString("money"));
		Debug.Log(money);
		lastcollect = double.Parse(PlayerPrefs.GetString("lastcollect"), CultureInfo.InvariantCulture);
		// Projects money forward by the elapsed timestamp difference over 1000 times moneyspeed:
		// 100 plus 3000 elapsed at 2 gives 106.
		moneycounter.now = money + (tcp.timestamp - lastmoneycheck) * moneyspeed / 1000 ;
		moneycounter.special = -1;
		moneycounter.change = moneyspeed;
		moneycounter.end = "$";
		moneyspeedtext.text = tcp.numshort(moneyspeed) + "$/s";
		playernametext.text = playername;
	}
}
