// The start: does Unity's part for the game. It registers the scenes (composed in code from the
// game's classes), loads Bootstrap, runs the frames and reads the player's actions from standard
// input, one a line. It holds no game logic of its own.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        // --scene NAME boots into that scene instead of the main menu; any other argument is the data folder.
        int scene = Array.IndexOf(args, "--scene");
        if (scene >= 0 && scene + 1 < args.Length)
            BootstrapScene.NextScene = args[scene + 1];
        string folder = Array.Find(args, a => !a.StartsWith("--") && (scene < 0 || a != args[scene + 1]));
        Application.persistentDataPath = folder ?? Path.Combine(Path.GetTempPath(), "game-example-" + Environment.ProcessId);
        Directory.CreateDirectory(Application.persistentDataPath);

        Scenes.RegisterAll();
        Engine.LoadScene("Bootstrap");
        Engine.Step();

        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                continue;

            Console.WriteLine($"> {line}");
            Perform(line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries));
        }
    }

    private static void Perform(string[] action)
    {
        string arg = action.Length > 1 ? action[1] : string.Empty;
        switch (action[0])
        {
            case "wait":
                Engine.RunSeconds(Number(arg, 0));
                return;
            case "key":
                Engine.PressKey(Enum.Parse<KeyCode>(arg, true));
                break;
            case "click":
                // A click presses the mouse button too; without a name it lands on no object.
                Engine.PressMouse(0);
                if (arg.Length > 0)
                    Report(Engine.Click(arg), arg);
                break;
            case "hover":
                Report(Engine.Hover(arg), arg);
                break;
            case "leave":
                Report(Engine.Leave(arg), arg);
                break;
            case "move":
                Engine.Move(Pair(arg));
                break;
            case "look":
                Engine.Look(Pair(arg));
                break;
            case "slide":
                Slide(arg);
                break;
            case "show":
                GameObject go = Engine.Find(arg);
                Console.WriteLine(go == null ? $"[show] {arg}: not found" : $"[show] {Engine.Describe(go)}");
                return;
            case "file":
                string path = Path.Combine(Application.persistentDataPath, arg);
                Console.WriteLine(File.Exists(path) ? $"[file] {arg}:\n{File.ReadAllText(path)}" : $"[file] {arg}: not found");
                return;
            default:
                Console.WriteLine($"[input] unknown action '{action[0]}'");
                return;
        }
        Engine.Step();
    }

    private static void Report(bool handled, string name)
    {
        if (!handled)
            Console.WriteLine($"[input] nothing took the pointer on '{name}'");
    }

    private static void Slide(string arg)
    {
        string[] parts = arg.Split(' ');
        UnityEngine.UI.Slider slider = Engine.Find(parts[0])?.GetComponent<UnityEngine.UI.Slider>();
        if (slider == null || !slider.gameObject.activeInHierarchy)
            Console.WriteLine($"[input] no slider '{parts[0]}'");
        else
            slider.value = Number(parts[1], 0);
    }

    private static Vector2 Pair(string arg)
    {
        string[] parts = arg.Split(' ');
        return new Vector2(Number(parts[0], 0), Number(parts.Length > 1 ? parts[1] : "0", 0));
    }

    private static float Number(string text, float fallback) =>
        float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : fallback;
}
