/*
 * Runs the bank screen, where an on-screen keypad builds an amount and the deposit and withdraw
 * buttons pass it, or an all-in amount, to tcp. reload_user_data reads the balances from
 * PlayerPrefs at start and whenever tcp.reload is raised. Cash is projected forward from
 * lastcashcheck at the per-second cashspeed. btns_check and Update show each button only while the
 * matching balance covers the entered amount.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class bankcontrol : MonoBehaviour {
	public Transform keyboard;

	public Text keybamounttext;
	public Text keybfeetext;
	public Button amountbtn;
	public Text amounttext;
	public Text feetext;

	public Button backtocomputerbtn;

	public Text bankmoneytext;
	public timer cashtext;

	public GameObject depositnomoney;
	public GameObject withdrawnomoney;

	public tcp tcp;

	/// <summary>
	/// Digits typed so far; amount only takes their value when enter is pressed, so typing alone
	/// changes no button.
	/// </summary>
	string amountstr = string.Empty;
	double amount;

	double bankmoney;
	double cash;
	double cashspeed;

	double lastcashcheck;

	/// <summary>
	/// Mirrors whether depositbtn is shown, so Update only touches it when the projected cash
	/// crosses amount.
	/// </summary>
	bool depositbtnenabled = true;

	void Start() {
		tcp = GameObject.Find("tcp").GetComponent<tcp>();
		reload_user_data();

		keybamounttext.text = "0$";
		keybfeetext.text = "0$";

		backtocomputerbtn.onClick.AddListener(backtocomputer);

		keyboard.Find("btn0").GetComponent<Button>().onClick.AddListener(() => {
			keyboard_click(0);
		});
		keyboard.Find("btn1").GetComponent<Button>().onClick.AddListener(() => {
			keyboard_click(1);
		});
		keyboard.Find("btn2").GetComponent<Button>().onClick.AddListener(() => {
			keyboard_click(2);
		});
		keyboard.Find("btn3").GetComponent<Button>().onClick.AddListener(() => {
			keyboard_click(3);
		});
		keyboard.Find("btn4").GetComponent<Button>().onClick.AddListener(() => {
			keyboard_click(4);
		});
		keyboard.Find("btn5").GetComponent<Button>().onClick.AddListener(() => {
			keyboard_click(5);
		});
		keyboard.Find("btn6").GetComponent<Button>().onClick.AddListener(() => {
			keyboard_click(6);
		});
		keyboard.Find("btn7").GetComponent<Button>().onClick.AddListener(() => {
			keyboard_click(7);
		});
		keyboard.Find("btn8").GetComponent<Button>().onClick.AddListener(() => {
			keyboard_click(8);
		});
		keyboard.Find("btn9").GetComponent<Button>().onClick.AddListener(() => {
			keyboard_click(9);
		});
		keyboard.Find("btnbackspace").GetComponent<Button>().onClick.AddListener(() => {
			keyboard_backspace();
		});
		keyboard.Find("btnenter").GetComponent<Button>().onClick.AddListener(() => {
			keyboard_enter();
		});
		transform.Find("depositbtn").GetComponent<Button>().onClick.AddListener(() => {
			tcp.bank_deposit(amount);
		});
		transform.Find("withdrawbtn").GetComponent<Button>().onClick.AddListener(() => {
			tcp.bank_withdraw(amount);
		});
		transform.Find("depositallbtn").GetComponent<Button>().onClick.AddListener(() => {
			// Deposits all projected cash minus three seconds' worth of |cashspeed| as a margin,
			// floored: cash 500, 2000 elapsed and speed 10 give 520 - 30 = 490.
			tcp.bank_deposit(Math.Floor(cash + (tcp.timestamp - lastcashcheck) * cashspeed/1000 - Math.Abs(cashspeed) * 3));
		});
		transform.Find("withdrawallbtn").GetComponent<Button>().onClick.AddListener(() => {
			tcp.bank_withdraw(Math.Floor(bankmoney));
		});
		
		amountbtn.onClick.AddListener(() => {
			keyboard.gameObject.SetActive(true);
		});
	}

	void Update() {
		if (tcp.reload) {
			tcp.reload = false;
			reload_user_data();
		}
		// Cash keeps changing between reloads, so the deposit button is checked every frame
		// against the projected value.
		if (cash + (tcp.timestamp - lastcashcheck) * cashspeed / 1000 < amount && depositbtnenabled){ 
			depositbtnenabled = false;
			transform.Find("depositbtn").gameObject.SetActive(false);
			depositnomoney.SetActive(true);
		}
		if(cash + (tcp.timestamp - lastcashcheck) * cashspeed / 1000 >= amount && !depositbtnenabled) {
			depositbtnenabled = true;
			transform.Find("depositbtn").gameObject.SetActive(true);
			depositnomoney.SetActive(false);
		}
	}

	void keyboard_click(int n){
		amountstr = amountstr + "" + n;
		// After an append the string is never empty, so only the else branch runs here; the fee
		// shown is 10% of the amount.
		if (amountstr.Length == 0) {
			keybamounttext.text = "0$";
			keybfeetext.text = "0$";
		} else {
			keybamounttext.text = amountstr + "$";
			keybfeetext.text = double.Parse(amountstr) *0.1 + "$";
		}
		// A value of zero clears the string, which drops leading zeros: pressing 0 then 5 leaves
		// "5".
		if(double.Parse(amountstr) == 0) {
			amountstr = string.Empty;
		}
	}

	void keyboard_backspace(){
		if(amountstr != string.Empty) {
			if (amountstr.Length > 0) {
				// Removes the last digit; once none are left, the labels fall back to 0$.
				amountstr = amountstr.Substring(0, amountstr.Length - 1);
				if (amountstr.Length == 0) {
					keybamounttext.text = "0$";
					keybfeetext.text = "0$";
				} else {
					keybamounttext.text = amountstr + "$";
					keybfeetext.text = double.Parse(amountstr) * 0.1 + "$";
				}
			} else {
					keybamounttext.text = "0$";
					keybfeetext.text = "0$";
			}
		}
	}

	void keyboard_enter() {
		if (amountstr.Length > 0 ) {
			amount = double.Parse(amountstr);
		} else {
			amount = 0;
		}
		amounttext.text = tcp.numshort(amount) + "$";
		feetext.text = tcp.numshort(amount*0.1) + "$";
		Debug.Log(cash + ":" + amount);
		btns_check();
		keyboard.gameObject.SetActive(false);
	}

	void backtocomputer() {
		if (tcp.eventsenabled) SceneManager.LoadScene("computer");
	}

	void reload_user_data() {
		// Commas become dots before invariant parsing, so either decimal separator is accepted;
		// moneyspeed and lastmoneycheck are parsed as stored.
		bankmoney = double.Parse(PlayerPrefs.GetString("bankmoney").Replace(',', '.'), CultureInfo.InvariantCulture);
		cash = double.Parse(PlayerPrefs.GetString("money").Replace(',', '.'), CultureInfo.InvariantCulture);
		cashspeed = double.Parse(PlayerPrefs.GetString("moneyspeed"), CultureInfo.InvariantCulture);
		lastcashcheck = double.Parse(PlayerPrefs.GetString("lastmoneycheck"), CultureInfo.InvariantCulture);
		// Gives the timer the projected cash, its per-second change and the text placed around the
		// number.
		cashtext.now = cash + (tcp.timestamp - lastcashcheck) * cashspeed / 1000;
		cashtext.special = -1;
		cashtext.change = cashspeed;
		cashtext.end = "$";
		cashtext.prefix = "Cash:";
		bankmoneytext.text ="Money in bank:" + tcp.numshort(bankmoney);
		btns_check();
	}

	void btns_check() {
		Debug.Log("check");
		// Deposit needs amount within projected cash, and withdraw needs amount within bankmoney.
		if (amount <= cash + (tcp.timestamp - lastcashcheck) * cashspeed / 1000) {
			transform.Find("depositbtn").gameObject.SetActive(true);
			depositnomoney.SetActive(false);
			depositbtnenabled = true;
		} else {
			transform.Find("depositbtn").gameObject.SetActive(false);
			depositnomoney.SetActive(true);
			depositbtnenabled = false;
		}
		if (amount <= bankmoney) {
			transform.Find("withdrawbtn").gameObject.SetActive(true);
			withdrawnomoney.SetActive(false);
		} else {
			transform.Find("withdrawbtn").gameObject.SetActive(false);
			withdrawnomoney.SetActive(true);
		}
	}
}
