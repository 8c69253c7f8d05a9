// The start: runs the game from Title on input lines read from standard input, one status line
// after each. A line is "<frames> [token ...]": Horizontal=v, Vertical=v, Mouse_ScrollWheel=v,
// Right_Analog_X=v, Right_Analog_Y=v (an underscore stands for a space), Fire1, Fire2, Fire3,
// a key such as Escape, Mouse0, mouse=x,y, click=<button name>. --wav FILE writes the sound;
// --quality N sets the quality level (default 5).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Quadavik.Shooter.Common;
using Quadavik.Shooter.Enemy;
using Quadavik.Shooter.Player;
using Quadavik.Shooter.Powerups;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    public static void Main(string[] args)
    {
        int wav = Array.IndexOf(args, "--wav");
        var samples = new List<float>();
        if (wav >= 0)
        {
            Host.OnAudio = samples.AddRange;
        }

        int quality = Array.IndexOf(args, "--quality");
        if (quality >= 0)
        {
            Host.qualityLevel = int.Parse(args[quality + 1]);
        }

        Scenes.Setup();
        SceneManager.LoadScene("Title");
        Host.Frame();

        string line;
        while (!Host.quit && (line = Console.ReadLine()) != null)
        {
            string[] tokens = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length == 0 || tokens[0].StartsWith("#"))
            {
                continue;
            }
            // A click lands once the line's first frame has started the scene's behaviours.
            List<string> clicks = Hold(tokens.Skip(1));
            for (int i = 0; i < int.Parse(tokens[0]) && !Host.quit; i++)
            {
                Host.Frame();
                if (i == 0)
                {
                    clicks.ForEach(Click);
                }
            }
            Console.WriteLine(Status());
        }

        if (wav >= 0)
        {
            WriteWav(args[wav + 1], samples);
        }
    }

    private static List<string> Hold(IEnumerable<string> tokens)
    {
        var clicks = new List<string>();
        Host.axes.Clear();
        Host.held.Clear();
        foreach (string token in tokens)
        {
            string[] pair = token.Split('=', 2);
            if (pair.Length == 1)
            {
                Host.held.Add(token);
            }
            else if (pair[0] == "mouse")
            {
                float[] xy = pair[1].Split(',').Select(Number).ToArray();
                Host.mousePosition = new Vector3(xy[0], xy[1], 0f);
            }
            else if (pair[0] == "click")
            {
                clicks.Add(pair[1]);
            }
            else
            {
                Host.axes[pair[0].Replace('_', ' ')] = Number(pair[1]);
            }
        }
        return clicks;
    }

    /// <summary>Clicks the active button of that name, when it can be clicked.</summary>
    public static void Click(string name)
    {
        Button button = Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == name);
        if (button != null && button.interactable)
        {
            button.onClick.Invoke();
        }
    }

    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>What a player would see: the HUD's texts, where things are, the buttons on screen.</summary>
    public static string Status()
    {
        PlayerController player = Object.FindObjectOfType<PlayerController>();
        IEnumerable<Component> items = Object.FindObjectsOfType<AmmoBox>().Cast<Component>().Concat(Object.FindObjectsOfType<Powerup>());
        return string.Join(" ",
            "t=" + Time.time.ToString("0.0", CultureInfo.InvariantCulture),
            "scene=" + SceneManager.GetActiveScene().name,
            "player=" + (player != null ? Position(player) : "none"),
            "health=" + Label("Health"),
            "score=" + Label("Score"),
            "wave=" + Label("Wave"),
            "time=" + Label("Time"),
            "weapon=" + Label("WeaponName"),
            "ammo=" + Label("Ammo"),
            "enemies=" + string.Join(";", Object.FindObjectsOfType<Mover>().OfType<IEnemy>().Select(e => e.GetType().Name.Replace("Controller", "") + "@" + Position((Component)e))),
            "items=" + string.Join(";", items.Select(i => i.name.Replace("(Clone)", "") + "@" + Position(i))),
            "buttons=" + string.Join(";", Object.FindObjectsOfType<Button>().Select(b => b.name)));
    }

    /// <summary>The text of the HUD's Text object of that name, empty where there is none.</summary>
    public static string Label(string name) => Object.FindObjectsOfType<Text>().FirstOrDefault(t => t.name == name)?.text ?? "";

    private static string Position(Component c)
    {
        Vector3 p = c.transform.position;
        return string.Join(",", new[] { p.x, p.y, p.z }.Select(v => v.ToString("0.0", CultureInfo.InvariantCulture)));
    }

    /// <summary>16-bit stereo at the engine's output rate.</summary>
    private static void WriteWav(string path, List<float> samples)
    {
        using var writer = new BinaryWriter(File.Create(path));
        int rate = AudioSettings.outputSampleRate;
        writer.Write("RIFF".ToCharArray());
        writer.Write(36 + samples.Count * 2);
        writer.Write("WAVEfmt ".ToCharArray());
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)2);
        writer.Write(rate);
        writer.Write(rate * 4);
        writer.Write((short)4);
        writer.Write((short)16);
        writer.Write("data".ToCharArray());
        writer.Write(samples.Count * 2);
        foreach (float s in samples)
        {
            writer.Write((short)(Mathf.Clamp(s, -1f, 1f) * short.MaxValue));
        }
    }
}
