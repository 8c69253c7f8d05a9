/*
 * Plays the Main scene and checks weapons through the player, the HUD texts and the objects left
 * in the scene. The areas covered are the machine gun's fire rate and ammo, the shotgun's pellets,
 * switching off an empty weapon, ammo boxes with their HUD flash, and enemy damage, life bars and
 * score.
 */
using Quadavik.Shooter.Common;
using Quadavik.Shooter.Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CombatTests
{
    [Fact]
    public void HeldTriggerFiresAtTheWeaponRateUsingOneAmmoAShot()
    {
        PlayerController player = Play.Main();

        // The machine gun starts at 800 rounds, the count a respawn restores, so twenty shots in
        // 60 frames leave 780.
        Play.Frames(60, "Fire1");

        // 0.04 s between shots is every third frame at 60 frames a second.
        Assert.Equal(780, player.GetCurrentWeapon().GetCurrentAmmo());
        Assert.Equal("780", Play.Text("Ammo"));
    }

    [Fact]
    public void OneShotgunShotSendsTenPelletsThatKillABeholderAFewUnitsAway()
    {
        PlayerController player = Play.Main();
        Play.NextWeapon(1);
        Assert.Equal("Shotgun", Play.Text("WeaponName"));
        Mover beholder = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Beholder")).GetComponent<Mover>();
        beholder.transform.position = player.transform.position + new Vector3(5f, 1f, 0f);
        Play.Stick(beholder.transform.position - player.transform.position);

        Play.Frames(1, "Fire1");
        Play.Frames(1);
        // One frame fires and one more follows; by then ten BulletBehaviour objects are in the
        // scene, one per pellet.
        Assert.Equal(10, Object.FindObjectsOfType<BulletBehaviour>().Length);
        Play.Frames(10);

        Assert.True(beholder.IsDead());
        // One trigger pull costs one round for all ten pellets, leaving 99 of 100.
        Assert.Equal("99", Play.Text("Ammo"));
    }

    [Fact]
    public void EmptyWeaponIsSwitchedAwayFrom()
    {
        PlayerController player = Play.Main();
        Weapon machinegun = player.GetCurrentWeapon();
        Scenes.Set(machinegun, "_ammo", 1);

        Play.Frames(3, "Fire1");

        Assert.Equal(0, machinegun.GetCurrentAmmo());
        Assert.Equal("Shotgun", Play.Text("WeaponName"));
    }

    [Fact]
    public void AmmoBoxIsRefusedByAFullWeaponAndTakenByAUsedOneWithAFlash()
    {
        PlayerController player = Play.Main();
        GameObject box = Object.Instantiate(Resources.Load<GameObject>("Prefabs/ammo_box"));
        Vector3 aside = player.transform.position + Vector3.right * 10f;
        box.transform.position = aside;
        Play.Frames(1);
        // The box spends a frame ten units from the player before its weapon index is read, and
        // the player then switches to that weapon while it is still full.
        int index = box.GetComponent<AmmoBox>().GetWeaponIndex();
        Play.NextWeapon(index);
        Weapon weapon = player.GetCurrentWeapon();
        int full = weapon.GetCurrentAmmo();

        box.transform.position = player.transform.position;
        Play.Frames(10);
        Assert.True(box != null);
        Assert.Equal(full, weapon.GetCurrentAmmo());

        // One shot leaves the weapon one round short; moved back onto the player, the box is then
        // taken and destroyed, and the weapon is full again.
        box.transform.position = aside;
        Play.Frames(1, "Fire1");
        Assert.Equal(full - 1, weapon.GetCurrentAmmo());
        box.transform.position = player.transform.position;
        Play.Frames(2);
        Assert.True(box == null);
        Assert.Equal(full, weapon.GetCurrentAmmo());

        Image flash = Object.FindObjectOfType<HUDFlash>().GetComponent<Image>();
        Assert.True(flash.color.a > 0.9f);
        Play.Frames(65);
        Assert.Equal(0f, flash.color.a);
    }

    [Fact]
    public void BulletsLowerAnEnemysLifeAndItsBarAndAKillScores()
    {
        PlayerController player = Play.Main();
        Mover enemy = Play.FirstEnemy();
        enemy.transform.position = player.transform.position + new Vector3(6f, 1f, 0f);
        Transform fill = null;

        for (int i = 0; i < 120 && !enemy.IsDead(); i++)
        {
            Play.Stick(enemy.transform.position - player.transform.position);
            Host.Frame();
            // The life bar is looked up each frame until it is found, and is then kept.
            fill ??= enemy.transform.Find("Lifebar")?.Find("Fill");
            // This is checked only while life is strictly between 0 and 100; at 64 life the fill
            // must be 0.64 wide, to three decimals.
            if (fill != null && Play.Life(enemy) < 100f && Play.Life(enemy) > 0f)
            {
                Assert.Equal(Play.Life(enemy) / 100f, fill.localScale.x, 3);
            }
        }

        Assert.True(enemy.IsDead());
        Assert.Equal("1", Play.Text("Score"));
    }
}
