// Stand-in for the game's Unity scenes, which are not in the repository: for each scene that the
// scripts load, the objects that they look up, are wired to or show (shared/scenes.md), and no others.
// A line is `name #tag (Components) [off]`, indented two spaces a level; `prefab` makes a template,
// `-Component` starts disabled; `@field=object` wires a script's field to an object of another name.
// Every other public field is wired to the object of its name (`xgo` to `x`), else to its own object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds each scene the scripts load from the text specs above and wires every null public
/// Unity-object field of its scripts by reflection at build time: a name found below the script's
/// own object wins, then one anywhere in the scene, then a persistent one. A field that matches
/// nothing throws InvalidOperationException. Null Sprite and RuntimeAnimatorController fields, and
/// null slots of Sprite arrays, get new empty instances. In Unity, by contrast, a scene is loaded
/// from a serialized scene asset, and its references and sprites are assigned in the editor, not
/// looked up by name.
/// </summary>
public static class scenes
{
    static readonly Dictionary<string, string> specs = new Dictionary<string, string>
    {
        ["loading"] = @"
tcp (tcp)
disconnected [off]
  reboottext (Text)
moneychange (CanvasGroup, moneychangecontrol)
  oldmoneytext (Text)
  moneychangetext (Text)
  newmoneytext (Text)
loading (loadingbarcontrol)
  loadingbar
    bar (Image)
    text (Text)
  loadinggo (loadingmove)
    up
    down
  loadingstatustext (Text)
  errortext (Text) [off]
  retrybtn (Button) [off]
  newplayerbtn (Button) [off]
  playercreatecanvasgo [off]
    playernamefield (Text)
    playercreateconfirmbtn (Button)
    loginbtn (Button)
    playercreateerrortext (Text) [off]
  logincanvasgo [off]
    loginnamefield (InputField)
    loginpwdfield (InputField)
    loginconfirmbtn (Button)
    backbtn (Button)
    loginerrortext (Text) [off]
@barsprite=bar",
        ["table"] = @"
table (tablecontrol)
  computerbtn (Button)
  petbtn (Button, Animator)
  petcounter (Text)
  routerhp (Text)
  routerimg (Image)
@petanim=petbtn",
        ["computer"] = @"
computer (computercontrol)
  backtotablebtn (Button)
  hackingbtn (Button)
  eshopbtn (Button)
  connectionsbtn (Button)
  bankbtn (Button)
  helpbtn (Button)
  settingsbtn (Button)
  moneycounter (Text, timer)
  moneyspeedtext (Text)
  playernametext (Text)
  time (Text)",
        ["hacking"] = @"
canvas (hackingcontrol)
  userrows
  catlabel (Text)
  catscore (Text)
  uponebtn (Button)
    uponetext (Text)
  upthreebtn (Button)
    upthreetext (Text)
  downonebtn (Button)
    downonetext (Text)
  downthreebtn (Button)
    downthreetext (Text)
  backtocomputerbtn1 (Button)
  portsfullwarning [off]
    text (Text)
    okbtn (Button)
loadingcanvas
  backtocomputerbtn2 (Button)
prefab row #user_row
  name (Text)
  score (Text)
  globalrank (Text)
  catrank (Text)
  attackbtn (Button)
  youbg [off]
@prefab=row",
        ["attackconfig"] = @"
attackconfig (attackconfigcontrol)
  owned
  equipped
  totalspeedtext (Text)
  confirmbtn (Button)
  cancelbtn (Button)
  countselector [off]
    okbtn (Button)
    cancelbtn (Button)
    slider (Slider)
    count (Text)
    preview (Image)
prefab server (Image, Button)
  count (Text)
@ownedtransform=owned
@equippedtransform=equipped",
        ["eshop"] = @"
eshop (shopcontrol)
  petslabelbtn (Button)
  serverslabelbtn (Button)
  routerslabelbtn (Button)
  backtocomputerbtn (Button)
  moneytext (Text, timer)
  petsrows
  serversrows
  routersrows
  routerwarning [off]
    text (Text)
    yesbtn (Button)
    nobtn (Button)
prefab petprefab #pet_shop_row
  petname (Text)
  petpreview (Animator)
  speedtext (Text)
  capacitytext (Text)
  buybtn (Button) [off]
    price (Text)
  nomoneytext (Text) [off]
  equippedtext (Text) [off]
  equipbtn (Button) [off]
prefab serverprefab #server_shop_row
  serverpreview (Image)
  ownedtext (Text)
  speedtext (Text)
  servername (Text)
  buybtn (Button) [off]
    price (Text)
  nomoneytext (Text) [off]
prefab routerprefab #router_shop_row
  firewalltext (Text)
  downloadtext (Text)
  hptext (Text)
  routername (Text)
  ownedtext (Text)
  routerpreview (Image)
  equippedtext (Text) [off]
  equipnewbtn (Button) [off]
  buybtn (Button) [off]
    price (Text)
  nomoneytext (Text) [off]
@petsrowstransform=petsrows
@serversrowstransform=serversrows
@routersrowstransform=routersrows",
        ["connections"] = @"
connections (connectionscontrol)
  backtocomputerbtn (Button)
  connectionsrows
prefab connectionrow
  out [off]
  in [off]
  name (Text) [off]
  speed (Text) [off]
  progress (Text, timer) [off]
  downloadprogress (Text, -timer) [off]
  disconnectprogress (Text, -timer) [off]
  startdownload (Button) [off]
  startdisconnect (Button) [off]
  endnowbtn (Button) [off]
  configbtn (Button) [off]
  abortbtn (Button) [off]
  endok (Button) [off]
  portfree (Text) [off]
@connectionstransform=connectionsrows",
        ["bank"] = @"
bank (bankcontrol)
  keyboard [off]
    btn0 (Button)
    btn1 (Button)
    btn2 (Button)
    btn3 (Button)
    btn4 (Button)
    btn5 (Button)
    btn6 (Button)
    btn7 (Button)
    btn8 (Button)
    btn9 (Button)
    btnbackspace (Button)
    btnenter (Button)
    keybamounttext (Text)
    keybfeetext (Text)
  amountbtn (Button)
  amounttext (Text)
  feetext (Text)
  depositbtn (Button)
  withdrawbtn (Button)
  depositallbtn (Button)
  withdrawallbtn (Button)
  backtocomputerbtn (Button)
  depositnomoney (Text) [off]
  withdrawnomoney (Text) [off]
  bankmoneytext (Text)
  cashtext (Text, timer)",
        ["help"] = @"
help (helpcontrol)
  backtocomputerbtn (Button)
  scrollable",
        ["settings"] = @"
settings (settingcontrol)
  backtocomputerbtn (Button)
  statusgroup
    pwdstatustext (Text)
    statuschangebtn (Button)
    errortext (Text)
  inputgroup [off]
    pwdlabeltext (Text)
    pwdtextfield (InputField)
    inputchagebtn (Button)
    inputerrortext (Text)",
    };

    static readonly Dictionary<string, Type> types = typeof(GameObject).Assembly.GetTypes().Concat(typeof(tcp).Assembly.GetTypes())
        .Where(t => t.IsSubclassOf(typeof(Component))).ToDictionary(t => t.Name);

    // The address that the scripts connect to: this machine.
    public static string server = "127.0.0.1";

    public static void build(string scene)
    {
        List<GameObject> made = new List<GameObject>(), path = new List<GameObject>(), templates = new List<GameObject>();
        Dictionary<string, string> wires = new Dictionary<string, string>();
        foreach (string line in specs[scene].Split('\n').Where(l => l.Trim().Length > 0))
        {
            if (line.StartsWith("@"))
            {
                wires[line.Substring(1).Split('=')[0]] = line.Split('=')[1];
                continue;
            }
            int depth = (line.Length - line.TrimStart().Length) / 2;
            Match m = Regex.Match(line.Trim(), @"^(prefab )?(\w+)(?: #(\w+))?(?: \(([^)]*)\))?( \[off\])?$");
            GameObject g = new GameObject(m.Groups[2].Value);
            g.SetActive(!m.Groups[5].Success);
            if (m.Groups[3].Success) g.tag = m.Groups[3].Value;
            if (depth > 0) g.transform.SetParent(path[depth - 1].transform);
            path = path.Take(depth).Append(g).ToList();
            if (m.Groups[1].Success) templates.Add(g);
            foreach (string c in m.Groups[4].Value.Split(", ", StringSplitOptions.RemoveEmptyEntries))
            {
                ((Behaviour)g.AddComponent(types[c.TrimStart('-')])).enabled = !c.StartsWith("-");
            }
            made.Add(g);
        }
        templates.ForEach(t => engine.template(t));
        foreach (MonoBehaviour s in made.Select(g => g.GetComponent<MonoBehaviour>()).Where(s => s != null)) wire(s, made, wires);
        if (scene == "loading")
        {
            made[0].GetComponent<tcp>().server = server;
            made.Find(g => g.name == "loading").GetComponent<loadingbarcontrol>().server = server;
            made.Find(g => g.name == "moneychange").GetComponent<CanvasGroup>().alpha = 0f;
        }
    }

    static void wire(MonoBehaviour s, List<GameObject> made, Dictionary<string, string> wires)
    {
        foreach (FieldInfo f in s.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            object value = f.GetValue(s);
            if (value is Sprite[] sprites)
            {
                for (int i = 0; i < sprites.Length; i++) sprites[i] ??= new Sprite();
            }
            if (!typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) || value != null) continue;
            if (f.FieldType == typeof(Sprite) || f.FieldType == typeof(RuntimeAnimatorController))
            {
                f.SetValue(s, Activator.CreateInstance(f.FieldType));
                continue;
            }
            string n = wires.GetValueOrDefault(f.Name, f.Name);
            GameObject o = named(s.gameObject, made, n) ?? (n.EndsWith("go") ? named(s.gameObject, made, n.Substring(0, n.Length - 2)) : null) ?? s.gameObject;
            object v = f.FieldType == typeof(GameObject) ? o : o.GetComponent(f.FieldType);
            if (v == null) throw new InvalidOperationException(s.GetType().Name + "." + f.Name + " has nothing to be wired to");
            f.SetValue(s, v);
        }
    }

    // The object of that name: below the script's own (nearest first), else in the scene, else a persistent one.
    static GameObject named(GameObject from, List<GameObject> made, string name)
    {
        List<GameObject> level = new List<GameObject> { from };
        while (level.Count > 0)
        {
            GameObject hit = level.Find(g => g.name == name);
            if (hit != null) return hit;
            level = level.SelectMany(g => Enumerable.Range(0, g.transform.childCount).Select(i => g.transform.GetChild(i).gameObject)).ToList();
        }
        return made.Find(g => g.name == name) ?? engine.hierarchy().Reverse().FirstOrDefault(g => g.name == name);
    }
}
