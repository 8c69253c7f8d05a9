/*
 * Drives whole scenes frame by frame through the Play and Host helpers and checks the game's rules
 * from outside. It covers the title screen's fade and buttons, walking and jumping, enemy waves
 * and spawning, beholder and giodai attacks, quad damage, death and respawn, hue scrolling, the
 * credits key and the sound generator's output. Private fields are read and written by name
 * through Scenes.
 */
using System.Collections.Generic;
using System.Linq;
using Quadavik.Shooter.Common;
using Quadavik.Shooter.Enemy;
using Quadavik.Shooter.Game;
using Quadavik.Shooter.Player;
using Quadavik.Shooter.Sound;
using Quadavik.Shooter.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class GameTests
{
    [Fact]
    public void TitleStartFadesOutAndLoadsMainAndQuitEndsTheRun()
    {
        Play.Load("Title");
        Play.Frames(10);
        Image overlay = Play.Image("Overlay");

        Play.Click("Start");
        Play.Frames(30);
        // Thirty frames after the click the overlay is part way through its fade and the scene is
        // still Title; forty frames later Main is active.
        Assert.InRange(overlay.color.a, 0.3f, 0.9f);
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
        Play.Frames(40);
        Assert.Equal("Main", SceneManager.GetActiveScene().name);

        Play.Load("Title");
        // 300 frames is five seconds at 60 frames a second, past the 4.5 s by which the title's
        // colour has risen.
        Play.Frames(300);
        TitleFade fade = Object.FindObjectOfType<TitleFade>();
        var material = (Material)Scenes.FieldOf(fade, "_material").GetValue(fade);
        // Black for 1.5 s, then up to 0.75 of the title's red by 4.5 s.
        Assert.Equal(0.75f * 191f / 255f, material.GetColor("_Color").r, 3);
        Play.Click("Quit");
        Assert.True(Host.quit);
    }

    [Fact]
    public void VerticalWalksThePlayerTheWayTheCameraFacesAndFire3Jumps()
    {
        PlayerController player = Play.Main();
        Vector3 start = player.transform.position;

        Host.axes["Vertical"] = 1f;
        // A full Vertical axis for one second must carry the player over five units across the
        // ground, within 10 degrees of where the camera faces.
        Play.Frames(60);
        Host.axes.Clear();

        Vector3 moved = player.transform.position - start;
        moved.y = 0f;
        Vector3 facing = Camera.main.transform.forward;
        facing.y = 0f;
        Assert.True(moved.magnitude > 5f);
        Assert.True(Vector3.Angle(moved, facing) < 10f);

        // Standing height is taken after thirty more frames; holding Fire3 for ten frames must
        // then lift the player over half a unit.
        Play.Frames(30);
        float standing = player.transform.position.y;
        Play.Frames(10, "Fire3");
        Assert.True(player.transform.position.y > standing + 0.5f);

        // A crate under a player in mid-air is no ground to jump from.
        Play.Frames(60);
        Vector3 air = player.transform.position + Vector3.up * 4f;
        GameObject crate = new GameObject("Crate");
        crate.AddComponent<BoxCollider>().size = new Vector3(6f, 0.2f, 6f);
        // The crate's top lies about 1.1 units below the player, so the player is over it but not
        // on it, and a Fire3 press must leave the vertical velocity at or below zero.
        crate.transform.position = air + Vector3.down * 1.2f;
        player.transform.position = air;
        Play.Frames(1, "Fire3");
        Assert.True(player.GetComponent<Rigidbody>().velocity.y <= 0f);
    }

    [Fact]
    public void FirstWaveSpawnsAroundThePlayerAndClearingItBringsABiggerOne()
    {
        PlayerController player = Play.Main();
        Mover enemy = Play.FirstEnemy();
        Vector3 offset = enemy.transform.position - player.transform.position;
        offset.y = 0f;
        Assert.InRange(offset.magnitude, 20f, 27f);
        Play.Frames(1);
        Assert.Equal("1", Play.Text("Wave"));

        // 500 explosion damage kills the lone first-wave enemy; two frames later the kill has
        // scored and wave 2 has come with two enemies.
        enemy.Damage(500f, Vector3.forward, 0f, DamageType.Explosion);
        Play.Frames(2);

        Assert.Equal("1", Play.Text("Score"));
        Assert.Equal("2", Play.Text("Wave"));
        Assert.Equal(2, Play.Enemies().Length);
    }

    [Fact]
    public void WhereNoGroundIsBelowItsSpotAnEnemyStillAppearsAroundThePlayer()
    {
        PlayerController player = Play.Main();
        // The test takes the ground away by turning off every MeshCollider in the scene.
        foreach (MeshCollider ground in Object.FindObjectsOfType<MeshCollider>())
        {
            ground.enabled = false;
        }
        Mover spawned = Play.FirstEnemy();
        // A beholder over 50 units away is moved to a spot 25 units from the player.
        GameObject beholder = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Beholder"));
        beholder.transform.position = player.transform.position + new Vector3(60f, 0f, 0f);
        Play.Frames(2);

        foreach (Transform enemy in new[] { spawned.transform, beholder.transform })
        {
            Vector3 offset = enemy.position - player.transform.position;
            offset.y = 0f;
            Assert.InRange(offset.magnitude, 5f, 27f);
        }
    }

    [Fact]
    public void WavesKeepComingAfterARespawnWhileEnemiesWereAlive()
    {
        PlayerController player = Play.Main();
        Play.FirstEnemy();
        // 150 damage is more than the 100 health a respawn restores, so the player dies while the
        // wave's enemy is still alive.
        player.Damage(150f, Vector3.forward, 0f);
        Play.Frames(1);
        Play.Click("Respawn");

        for (int wave = 0; wave < 3; wave++)
        {
            foreach (Mover enemy in Play.Enemies())
            {
                enemy.Damage(500f, Vector3.forward, 0f, DamageType.Explosion);
            }
            Play.Frames(1);
            // After a wave is killed, the loop allows up to 600 frames (ten seconds) for the next
            // one to bring a living enemy.
            for (int i = 0; i < 600 && Play.Enemies().All(e => e.IsDead()); i++)
            {
                Host.Frame();
            }
            Assert.Contains(Play.Enemies(), e => !e.IsDead());
        }
    }

    [Fact]
    public void ABeholderNearThePlayerSwellsAndExplodesHurtingIt()
    {
        PlayerController player = Play.Main();
        GameObject beholder = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Beholder"));
        beholder.transform.position = player.transform.position + new Vector3(3f, 1f, 0f);
        SkinnedMeshRenderer body = beholder.transform.Find("Body").GetComponent<SkinnedMeshRenderer>();

        Play.Frames(30);
        // Half a second in, the body has swollen part way, with its first blend shape weight
        // between 20 and 99.
        Assert.InRange(body.GetBlendShapeWeight(0), 20f, 99f);
        Play.Frames(60);

        // After a second and a half the beholder has destroyed itself; the blast took some, but
        // not all, of the player's health and counted as a kill.
        Assert.True(beholder == null);
        Assert.InRange(Play.Health(), 1f, 99f);
        Assert.Equal("1", Play.Text("Score"));
    }

    [Fact]
    public void AGiodaiInRangeShootsThePlayerWhoseBarFollowsItsLife()
    {
        PlayerController player = Play.Main();
        GameObject giodai = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Giodai"));
        giodai.transform.position = player.transform.position + new Vector3(10f, 1f, 0f);

        Play.Frames(60);

        Assert.True(Play.Health() < 100f);
        Transform fill = player.transform.Find("Lifebar").Find("Fill");
        Assert.Equal(Play.Health() / 100f, fill.localScale.x, 2);
        // Turning either way inclines its body.
        ProceduralAnimator animator = giodai.transform.Find("Rig").GetComponent<ProceduralAnimator>();
        Assert.False(float.IsNaN((float)Scenes.FieldOf(animator, "_incline").GetValue(animator)));
    }

    [Fact]
    public void QuadDamageQuadruplesDamageForTwentySeconds()
    {
        PlayerController player = Play.Main();
        // The generator is turned off so that no wave spawns while the test waits over twenty
        // seconds.
        Object.FindObjectOfType<EnemyGenerator>().enabled = false;
        GameObject powerup = Object.Instantiate(Resources.Load<GameObject>("Prefabs/QuadDamage"));
        powerup.transform.position = player.transform.position;

        Play.Frames(2);
        Assert.True(powerup == null);
        Assert.Equal(4f, player.GetDamageMultiplier());

        // After 2 + 1140 frames, about 19 s, the multiplier is still 4; after 60 frames more, just
        // over 20 s in all, it is back to 1.
        Play.Frames(60 * 19);
        Assert.Equal(4f, player.GetDamageMultiplier());
        Play.Frames(60);
        Assert.Equal(1f, player.GetDamageMultiplier());
    }

    [Fact]
    public void DeathDropsTheGunAndRespawnRestoresLifeAmmoAndScore()
    {
        PlayerController player = Play.Main();
        // Thirty frames of fire and three points of score make the respawn's reset visible.
        Play.Frames(30, "Fire1");
        GameManager.GetInstance().AddScore(3);
        Transform gun = player.transform.Find("Gun");

        player.Damage(150f, Vector3.forward, 0f);
        // Thrown forward at 10 units a second, it slides to rest on the ground.
        Play.Frames(240);
        Assert.Null(gun.parent);
        // Four seconds after the death, the gun is no longer a child of the player. It counts as
        // resting if it moves under 0.01 units over the next thirty frames, and it must then lie
        // within a unit above the ground and within 25 units of the player.
        Vector3 resting = gun.position;
        Play.Frames(30);
        Assert.True(Vector3.Distance(resting, gun.position) < 0.01f);
        Assert.InRange(resting.y - Play.Ground(resting), 0f, 1f);
        Assert.InRange(Vector3.Distance(resting, player.transform.position), 0f, 25f);
        Assert.Equal("0", Play.Text("Health"));

        Play.Click("Respawn");
        Play.Frames(1);

        // Respawn puts the gun back under the player and resets health to 100, ammo to 800 and
        // score to 0.
        Assert.Same(player.transform, gun.parent);
        Assert.Equal("100", Play.Text("Health"));
        Assert.Equal("800", Play.Text("Ammo"));
        Assert.Equal("0", Play.Text("Score"));
    }

    [Fact]
    public void ScrollingShiftsTheHueAndSavesIt()
    {
        PlayerController player = Play.Main();
        float before = PlayerPrefs.GetFloat("_HUE");

        Host.axes["Mouse ScrollWheel"] = 0.4f;
        Play.Frames(1);
        Host.axes.Clear();

        // The test expects a 0.4 scroll to shift the hue by 0.1, wrapping past 1: a hue of 0.95
        // becomes 0.05.
        float expected = (before + 0.1f + 1f) % 1f;
        var material = (Material)Scenes.FieldOf(player, "_material").GetValue(player);
        Assert.Equal(expected, material.GetFloat("_HueShift"), 4);
        // Reading PlayerPrefs after Host.Reset shows that the new hue was saved, not just set on
        // the material.
        Host.Reset();
        Assert.Equal(expected, PlayerPrefs.GetFloat("_HUE"), 4);
    }

    [Fact]
    public void EscapeLoadsTheCredits()
    {
        Play.Main();
        Assert.False(Cursor.visible);

        Play.Frames(1, "Escape");

        Assert.Equal("Credits", SceneManager.GetActiveScene().name);
        Assert.Null(Object.FindObjectOfType<PlayerController>());
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void SoundGeneratorPlaysAToneFallingFrom220To40HzEachSecondWithAnEchoOfItsLastFiveBuffers()
    {
        List<float[]> Buffers(float echo, int frames)
        {
            // Each call loads Main afresh before recording, and the echo check compares the dry
            // and wet runs buffer by buffer at the same index.
            Play.Load("Main");
            Scenes.Set(Object.FindObjectOfType<SoundGenerator>(), "_echo", echo);
            var buffers = new List<float[]>();
            Host.OnAudio = data => buffers.Add((float[])data.Clone());
            Play.Frames(frames);
            return buffers;
        }
        List<float[]> dry = Buffers(0f, 120);
        // Even indices are taken as the left channel; 120 frames give two seconds of it.
        var left = dry.SelectMany(data => data.Where((_, i) => i % 2 == 0)).ToList();

        // 48000 samples a second; a falling tone crosses zero far more often early in each second.
        int Crossings(double from, double to) => Enumerable.Range((int)(from * 48000), (int)((to - from) * 48000)).Count(i => left[i] * left[i + 1] < 0f);
        Assert.True(Crossings(0.0, 0.1) > 3 * Crossings(0.85, 0.95));
        Assert.True(Crossings(1.0, 1.1) > 3 * Crossings(1.85, 1.95));

        // Each buffer adds the last five it played, at 5/5 down to 1/5 of the echo.
        List<float[]> wet = Buffers(0.1f, 10);
        // The loop starts at the sixth buffer, the first with five earlier ones to echo; the
        // buffer just before adds 0.1 of its sample, and the fifth one back adds 0.02.
        for (int k = 5; k < wet.Count; k++)
        {
            for (int i = 0; i < 2048; i += 97)
            {
                float echo = Enumerable.Range(0, 5).Sum(j => wet[k - 1 - j][i] * 0.1f * (5 - j) / 5f);
                Assert.Equal(dry[k][i] + echo, wet[k][i], 4);
            }
        }
    }
}
