/*
 * Handles password entry on the settings screen in two phases tracked by pwdph: the status button
 * opens the input group, the first input press checks the password and asks for confirmation, and
 * the second calls tcp.change_password if both entries match. Either way the second press returns
 * to the status group and resets the phase to 0.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class settingcontrol : MonoBehaviour {

    public Button backtocomputerbtn;
    public Button statuschangebtn;
    public Button inputchagebtn;
    public GameObject statusgroup;
    public GameObject inputgroup;
    public Text pwdlabeltext;
    public InputField pwdtextfield;
    public Text pwdstatustext;
    public Text errortext;
    public Text inputerrortext;
    public tcp tcp;

    private int pwdph = 0;
    private string pwd;

	// Use this for initialization
	void Start () {
        tcp = GameObject.Find("tcp").GetComponent<tcp>();
        backtocomputerbtn.onClick.AddListener(backtocomp);
        statuschangebtn.onClick.AddListener(statusbtn);
        inputchagebtn.onClick.AddListener(inputbtn);
        // pwdset is field 14 of the player data saved during loading; "1" means a password is
        // already set.
        if (PlayerPrefs.GetString("pwdset") == "1")
        {
            pwdstatustext.text = "OK";
            pwdstatustext.color = new Color(9.0f / 255.0f, 242.0f / 255.0f, 39.0f / 255.0f);
        }
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    private void backtocomp()
    {
        SceneManager.LoadScene("computer");
    }

    private void statusbtn()
    {
        statusgroup.SetActive(false);
        inputgroup.SetActive(true);
        pwdtextfield.text = "";
        errortext.text = "";
        pwdlabeltext.text = "Set new password:";
    }

    private void inputbtn()
    {   
        // Phase 0 needs at least 4 ASCII letters or digits; on failure pwdph stays 0, so the next
        // press checks a fresh entry.
        if(pwdph == 0)
        {
            pwd = pwdtextfield.text;
            if(pwd.Length >= 4){
                bool notallowedchar = false;
                foreach(char c in pwd)
                {
                    if (!(c >= 'A' && c <= 'Z') &&
                        !(c >= 'a' && c <= 'z') &&
                        !(c >= '0' && c <= '9'))
                        notallowedchar = true;
                }
                if (!notallowedchar)
                {
                    pwdtextfield.text = "";
                    pwdlabeltext.text = "Confirm password:";
                    inputerrortext.text = "";
                    pwdph = 1;
                    return;
                }
                else
                    inputerrortext.text = "Name should only contain allowed characters(A-Z a-z 0-9).";
            }
            else
                inputerrortext.text = "Password must have at least 4 characters.";

        }
        else
        {
            // Phase 1 compares the field with the saved first entry; on a match the status is set
            // to OK right after change_password is called.
            if(pwd == pwdtextfield.text)
            {
                tcp.change_password(pwd);
                pwdstatustext.text = "OK";
                pwdstatustext.color = new Color(9.0f / 255.0f, 242.0f / 255.0f, 39.0f / 255.0f);
            }
            else
            {
                errortext.text = "Passwords do not match.";
            }
            statusgroup.SetActive(true);
            inputgroup.SetActive(false);
            pwdlabeltext.text = "Recovery password:";
            pwdph = 0;
        }
    }

}
