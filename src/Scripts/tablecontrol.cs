/*
 * Runs the table scene. It shows the equipped pet's animation, the router's HP and image, and a
 * live counter of pet earnings accrued since lastcollect, capped by the pet's capacity. Tapping
 * the pet calls tcp.collect, stores the returned balance and collect time in PlayerPrefs, and
 * animates the gain. When tcp.reload is set, the saved state is reread.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System.Text;
using System;
using System.Globalization;
public class tablecontrol : MonoBehaviour
{
    public Button computerbtn;
    public Text petcounter;
    public Button petbtn;
    public Animator petanim;
    public tcp tcp;
    public moneychangecontrol moneychange;
    public Text routerhp;
    public Image routerimg;
    public int timechange;

    public RuntimeAnimatorController pet0;
    public RuntimeAnimatorController pet1;
    public RuntimeAnimatorController pet2;
    public RuntimeAnimatorController pet3;
    public RuntimeAnimatorController pet4;
    public RuntimeAnimatorController pet5;

    public Sprite[] routerimgs = new Sprite[5];

    private string playername;
    private double money;
    private double moneyspeed;
    private double lastmoneycheck;
    private double lastcollect;
    private int equippedpet;

    public object[][] petsstats;

    void Start()
    {
        tcp = GameObject.Find("tcp").GetComponent<tcp>();
        petbtn.onClick.AddListener(collect);
        computerbtn.onClick.AddListener(computer);

        reload_user_data();

        // Same pet catalog as the shop: column 3 is the rate per minute and column 4 the capacity.
        // Update reads it every frame, so it must be built here.
        petsstats = new object[][]
        {
            new object[] {"Parrot", pet0, 0d, 200d, 10000d },
            new object[] {"John", pet1, 40000d, 500d, 25000d },
            new object[] {"Nigga", pet2, 200000d, 1800d, 75000d },
            new object[] {"Banana", pet3, 500000d, 3200d, 125000d },
            new object[] {"Disco", pet4, 1000000d, 7000d, 240000d },
            new object[] {"Humus", pet5, 2500000d, 35000d, 1000000d },
        };

        petanim.runtimeAnimatorController = (RuntimeAnimatorController)petsstats[equippedpet][1];
        // Shows the saved HP over the maximum from column 4 of the equipped router's catalog
        // entry.
        routerhp.text = int.Parse(PlayerPrefs.GetString("routerhp")) + "/" + tcp.routersstats[int.Parse(PlayerPrefs.GetString("equippedrouter"))][4];
        routerimg.sprite = routerimgs[int.Parse(PlayerPrefs.GetString("equippedrouter"))];
    }

    void Update()
    {
        double msfrompet = tcp.timestamp - lastcollect;
        // Rate 200 with 90000 elapsed gives floor(90000*200/60000) = 300. The result is then
        // clamped to 0..capacity, 10000 for that pet.
        msfrompet = Math.Floor(msfrompet * ((double)petsstats[equippedpet][3] / 60000d));

        if (msfrompet < 0)
        {
            msfrompet = 0;
        }
        if (msfrompet > (double)petsstats[equippedpet][4])
        {
            msfrompet = (double)petsstats[equippedpet][4];
        }

        petcounter.text = tcp.numshort(msfrompet) + "$";

        if(tcp.reload)
        {
            reload_user_data();
            tcp.reload = false;
        }
    }

    private void computer()
    {
        if (tcp.eventsenabled == true)
        {
            SceneManager.LoadScene("computer");
        }
    }

    private void collect()
    {
        if (tcp.eventsenabled == true)
        { 
            double[] collected = tcp.collect();
            // A null result leaves money and lastcollect untouched.
            if (collected == null)
            {
                return;
            }
            double moneyold = money;
            Debug.Log(collected[0]);
            money = collected[0];
            // The gain must be computed from the old lastcollect, so this runs before lastcollect
            // is overwritten with collected[1].
            double msfrompet = tcp.timestamp - lastcollect;
            double moneychangemsfrompet = Math.Floor(msfrompet * ((double)petsstats[equippedpet][3] / 60000d));
            moneychangemsfrompet = Math.Min(moneychangemsfrompet, (double)petsstats[equippedpet][4]);
            lastcollect = collected[1];

            // The animation starts from the live balance before collecting and adds the capped pet
            // gain.
            moneychange.startmoney = moneyold + (tcp.timestamp - lastmoneycheck) * moneyspeed / 1000;
            moneychange.change = moneychangemsfrompet;
            moneychange.start = true;

            // Convert.ToString uses the current culture and can write a decimal comma; the money
            // parse in reload_user_data turns commas back into points.
            PlayerPrefs.SetString("lastcollect", Convert.ToString(lastcollect));
            PlayerPrefs.SetString("money", Convert.ToString(money));
            PlayerPrefs.Save();
        }
    }

    private void reload_user_data()
    {
        playername = PlayerPrefs.GetString("name");
        money = Double.Parse(PlayerPrefs.GetString("money").Replace(',', '.'), CultureInfo.InvariantCulture);
        moneyspeed = Double.Parse(PlayerPrefs.GetString("moneyspeed"), CultureInfo.InvariantCulture);
        lastmoneycheck = Double.Parse(PlayerPrefs.GetString("lastmoneycheck"), CultureInfo.InvariantCulture);
        lastcollect = Double.Parse(PlayerPrefs.GetString("lastcollect"), CultureInfo.InvariantCulture);
        equippedpet = Convert.ToInt32(PlayerPrefs.GetString("equippedpet"));
    }
}
