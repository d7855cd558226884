// The start: builds the scene, runs the first frame, then plays the host's part from typed
// commands, one a line, until the input ends or the game quits.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    private static readonly string[] keys = { "mouse", "shift", "escape", "w", "a", "s", "d" };

    public static void Main()
    {
        Scene.Build();
        // One frame runs before any command is read, so each script that is live after Build has
        // had its Start and first Update, where it has them, before the first input.
        Engine.Frame();
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            Execute(line, Console.Out);
        }
    }

    /// <summary>
    /// Carries out one command; a line it can't read gets a one-line answer.
    /// </summary>
    public static void Execute(string line, TextWriter output)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string command = words.Length > 0 ? words[0] : "";
        // N counts from zero over the live objects that have a Button, in the order they were
        // made; a number past the end makes ElementAtOrDefault give null, the pattern fails and
        // the line falls through to the reply at the end.
        if (command == "button" && words.Length == 2 && int.TryParse(words[1], out int n)
            && Engine.LiveObjects().Select((o) => o.GetComponent<Button>()).Where((b) => b != null).ElementAtOrDefault(n) is Button button)
        {
            button.onClick.Invoke();
            Engine.Frame();
        }
        else if (command == "point" && words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
            && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
        {
            Engine.Pointer = new Vector3(x, y, 0);
            Engine.Frame();
        }
        else if ((command == "down" || command == "up") && words.Length == 2 && keys.Contains(words[1]))
        {
            if (command == "down")
            {
                Input.Press(words[1]);
            }
            else
            {
                Input.Release(words[1]);
            }
            // The down and up sets are cleared at the end of this frame, so GetKeyDown or GetKeyUp
            // sees the change in this frame only, while GetKey reports the key as held until an up
            // for it.
            Engine.Frame();
        }
        else if (command == "wait" && words.Length == 2 && int.TryParse(words[1], out int frames) && frames >= 0)
        {
            // wait 0 runs no frame, a negative count is refused by the condition above, and a quit
            // partway through skips the frames that are left.
            for (int i = 0; i < frames && !Engine.QuitRequested; i++)
            {
                Engine.Frame();
            }
        }
        else if (command == "show" && words.Length == 1)
        {
            Show(output);
        }
        else
        {
            // An empty line reaches here too, since its command is the empty string.
            output.WriteLine($"can't read \"{line}\": the commands are button N, point X Y, down KEY, up KEY (KEY one of {string.Join(", ", keys)}), wait N, show");
        }
    }

    /// <summary>
    /// The screen: the camera's position, then each live object that draws, with what it draws.
    /// </summary>
    private static void Show(TextWriter output)
    {
        List<GameObject> live = Engine.LiveObjects();
        output.WriteLine("Camera " + Format(live.First((o) => o.name == "Camera").transform.position));
        foreach (GameObject o in live)
        {
            List<string> drawn = new List<string>();
            SpriteRenderer sprite = o.GetComponent<SpriteRenderer>();
            if (sprite != null)
            {
                drawn.Add("sprite " + Format(sprite.color));
            }
            Image image = o.GetComponent<Image>();
            if (image != null)
            {
                drawn.Add("image " + Format(image.color));
            }
            TextMeshProUGUI text = o.GetComponent<TextMeshProUGUI>();
            if (text != null)
            {
                drawn.Add($"text \"{text.text}\" {Format(text.color)}");
            }
            LineRenderer ray = o.GetComponent<LineRenderer>();
            if (ray != null)
            {
                // Point 1 is read as an offset from the object, so a ray object at (2, 3) whose
                // point 1 is (4, 0) prints "line to (6, 3)".
                drawn.Add($"line to {Format(o.transform.position + ray.GetPosition(1))} {Format(ray.startColor)}");
            }
            ParticleSystem particles = o.GetComponent<ParticleSystem>();
            if (particles != null)
            {
                drawn.Add("particles " + Format(particles.main.startColor));
            }
            if (drawn.Count > 0)
            {
                output.WriteLine($"{o.name} {Format(o.transform.position)} {string.Join(" ", drawn)}");
            }
        }
    }

    private static string Format(Vector3 v)
    {
        // 0.## keeps at most two decimals and drops z: (1.5, 2.456, -10) prints as (1.5, 2.46).
        return string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##})", v.x, v.y);
    }

    private static string Format(Color c)
    {
        // Equality is exact, field by field, so a colour that is only near white or a palette
        // entry, such as a blend part way through, prints as rgba.
        if (c.Equals(Color.white))
        {
            return "white";
        }
        foreach ((string name, Color color) in Scene.Palette)
        {
            if (c.Equals(color))
            {
                return name;
            }
        }
        return string.Format(CultureInfo.InvariantCulture, "rgba({0:0.##}, {1:0.##}, {2:0.##}, {3:0.##})", c.r, c.g, c.b, c.a);
    }
}
