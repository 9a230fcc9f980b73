// Stand-in for Unity's player: not Unity's. It starts the game with the scene "loading", runs
// frames (about 60 a second) and takes one command a line from standard input (shared/engine.md):
// look, click PATH, type PATH TEXT, slide PATH VALUE, drag X DY, wait SECONDS, quit.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class player
{
    public static int framems = 16;

    public player(string prefs = "PlayerPrefs.txt")
    {
        engine.reset();
        PlayerPrefs.use(prefs);
        engine.builder = scenes.build;
        engine.load("loading");
    }

    public static void Main()
    {
        player p = new player();
        BlockingCollection<string> lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string l;
            while ((l = Console.ReadLine()) != null) lines.Add(l);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        while (!lines.IsCompleted)
        {
            p.frame();
            if (!lines.TryTake(out string line)) continue;
            if (line.Trim() == "quit") break;
            string output = p.run(line);
            if (output.Length > 0) Console.WriteLine(output);
        }
    }

    public void frame()
    {
        engine.frame();
        Thread.Sleep(framems);
    }

    public void wait(double seconds)
    {
        Stopwatch w = Stopwatch.StartNew();
        do frame(); while (w.Elapsed.TotalSeconds < seconds);
    }

    // Runs one command and at least one frame after it; returns what it prints. The frame before
    // it starts what the last frame loaded, as Unity does before it takes input.
    public string run(string line)
    {
        frame();
        string[] w = line.Trim().Split(' ');
        string output = string.Empty;
        GameObject g = w.Length > 1 ? find(w[1], w[0] == "click" ? typeof(Button) : w[0] == "slide" ? typeof(Slider) : typeof(Behaviour)) : null;
        if (w.Length > 1 && g == null && w[0] != "drag" && w[0] != "wait") return "no such object: " + w[1];
        switch (w[0])
        {
            case "look":
                output = look();
                break;
            case "click":
                EventSystem.current.currentSelectedGameObject = g;
                try
                {
                    // Listeners run even when the button is not interactable, while Unity's Button
                    // ignores clicks when interactable is false.
                    g.GetComponent<Button>().onClick.Invoke();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.Log(e);
                }
                break;
            case "type":
                string text = string.Join(" ", w.Skip(2));
                // Only the text is replaced, and no input-field events fire, while typing in Unity
                // raises the field's change events.
                if (g.GetComponent<InputField>() != null) g.GetComponent<InputField>().text = text;
                else g.GetComponent<Text>().text = text;
                break;
            case "slide":
                g.GetComponent<Slider>().value = float.Parse(w[2], CultureInfo.InvariantCulture);
                break;
            case "drag":
                drag(float.Parse(w[1], CultureInfo.InvariantCulture), float.Parse(w[2], CultureInfo.InvariantCulture));
                break;
            case "wait":
                wait(double.Parse(w[1], CultureInfo.InvariantCulture));
                break;
            default:
                return "unknown command: " + w[0];
        }
        frame();
        return output;
    }

    void drag(float x, float dy)
    {
        Input.mousePosition = new Vector3(x, 0, 0);
        Input.down = Input.held = true;
        frame();
        Input.down = false;
        for (int i = 1; i <= 5; i++)
        {
            Input.mousePosition = new Vector3(x, dy * i / 5, 0);
            frame();
        }
        Input.held = false;
    }

    public string look()
    {
        StringBuilder s = new StringBuilder("== " + engine.scene + "\n");
        foreach (GameObject g in engine.hierarchy().Where(shown))
        {
            string p = path(g);
            Text t = g.GetComponent<Text>();
            InputField i = g.GetComponent<InputField>();
            Slider r = g.GetComponent<Slider>();
            if (t != null) s.Append(p + ": " + t.text.Replace("\n", "\\n") + "\n");
            if (i != null) s.Append(p + " [input]: " + i.text + "\n");
            if (r != null) s.Append(p + " [slider " + r.minValue + ".." + r.maxValue + "]: " + r.value + "\n");
            if (g.GetComponent<Button>() != null) s.Append(p + " [button]\n");
        }
        return s.ToString().TrimEnd('\n');
    }

    static bool shown(GameObject g)
    {
        if (!g.activeInHierarchy) return false;
        for (Transform t = g.transform; t != null; t = t.parent)
        {
            if (t.GetComponent<CanvasGroup>()?.alpha == 0f) return false;
        }
        return true;
    }

    static string path(GameObject g)
    {
        return g.transform.parent == null ? g.name : path(g.transform.parent.gameObject) + "/" + g.name;
    }

    // The first active object in hierarchy order whose path ends with PATH and that has such a component.
    static GameObject find(string p, Type component)
    {
        return engine.hierarchy().FirstOrDefault(g => g.activeInHierarchy && g.GetComponent(component) != null
            && (path(g) == p || path(g).EndsWith("/" + p)));
    }
}
