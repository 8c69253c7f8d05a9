/*
 * Checks the Main scene's HUD against the game state it shows, and the analytics lines that the
 * title and main screens write to the console.
 */
using System;
using System.IO;
using System.Linq;
using Quadavik.Shooter.Game;
using Quadavik.Shooter.HUD;
using Quadavik.Shooter.Player;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Xunit;

public class HudTests
{
    [Fact]
    public void HudShowsScoreHealthWaveTimeAndWeaponAndQualityZeroTurnsBloomOff()
    {
        Play.Load("Main");
        // Quality level 0 is set before the first frames run, and bloom in the manager's
        // post-processing profile must then be off.
        Host.qualityLevel = 0;
        Host.mousePosition = Play.ScreenCentre;
        Play.Frames(60);
        PlayerController player = UnityEngine.Object.FindObjectOfType<PlayerController>();
        GameManager manager = GameManager.GetInstance();
        var profile = (PostProcessProfile)Scenes.FieldOf(manager, "_postProcessProfile").GetValue(manager);
        Assert.False(profile.GetSetting<Bloom>().active);

        Play.FirstEnemy();
        // The HUD reads the wave timer before the generator counts the frame.
        Play.Frames(32);
        // Two points and 37 damage must read as score 2 and health 63.
        manager.AddScore(2);
        player.Damage(37f, Vector3.forward, 0f);

        Assert.Equal("2", Play.Text("Score"));
        Assert.Equal("63", Play.Text("Health"));
        Assert.Equal(0.65f, Play.Image("HealthBar").fillAmount, 3);
        Assert.Equal("1", Play.Text("Wave"));
        // Three seconds for a wave of one, 31 frames gone: the seconds, then whole hundredths.
        Assert.Equal("02:48", Play.Text("Time"));
        // Worked through: (3 - 31/60) / 3 = 2.483 / 3, about 0.828 of the bar left.
        Assert.Equal((3f - 31f / 60f) / 3f, Play.Image("TimeFill").fillAmount, 2);

        Play.NextWeapon(3);
        WeaponSelector selector = UnityEngine.Object.FindObjectOfType<WeaponSelector>();
        var icons = (Sprite[])Scenes.FieldOf(selector, "_gunIcons").GetValue(selector);
        // Switching to index 3 shows the fourth icon of the selector's _gunIcons, the Rocket name
        // and that weapon's ammo.
        Assert.Same(icons[3], selector.GetComponent<Image>().sprite);
        Assert.Equal("Rocket", Play.Text("WeaponName"));
        Assert.Equal(player.GetCurrentWeapon().GetCurrentAmmo().ToString(), Play.Text("Ammo"));
    }

    [Fact]
    public void AnalyticsLogsTheTitleScreenTheStartClickAndTheMainScreen()
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        // Console output is captured so the analytics lines can be read, and it is restored in
        // finally even if a step throws.
        Console.SetOut(log);
        try
        {
            Play.Load("Title");
            Play.Frames(1);
            Play.Click("Start");
            Play.Frames(90);
        }
        finally
        {
            Console.SetOut(console);
        }

        // Only trimmed lines starting with analytics: are kept, and the first four must come in
        // this order, ending with the Main screen's quality level 5.
        string[] lines = log.ToString().Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("analytics:")).ToArray();
        Assert.Equal(new[] { "analytics: screen Title", "analytics: event Navigation/Click/Start/0", "analytics: screen Main", "analytics: event Main/Quality/Level/5" }, lines.Take(4));
    }
}
