/*
 * Runs the Main scene and checks the follow camera: after a walk forward it looks at the player,
 * after switching to the rocket it sits farther back, and a beholder's blast shakes it before it
 * settles.
 */
using Quadavik.Shooter.Player;
using UnityEngine;
using Xunit;

public class CameraTests
{
    [Fact]
    public void CameraFollowsThePlayerFramesPerWeaponAndShakesOnAnExplosion()
    {
        PlayerController player = Play.Main();
        Transform camera = Camera.main.transform;

        Host.axes["Vertical"] = 1f;
        Play.Frames(90);
        Host.axes.Clear();
        Assert.True(Vector3.Angle(camera.forward, player.transform.position - camera.position) < 5f);

        float machinegunDistance = Vector3.Distance(camera.position, player.transform.position);
        Play.NextWeapon(3);
        Play.Frames(120);
        Assert.True(Vector3.Distance(camera.position, player.transform.position) > machinegunDistance + 3f);

        GameObject beholder = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Beholder"));
        beholder.transform.position = player.transform.position + new Vector3(3f, 1f, 0f);
        // Runs at most 120 frames and stops early once the destroyed beholder compares equal to
        // null.
        for (int i = 0; i < 120 && beholder != null; i++)
        {
            Host.Frame();
        }
        Assert.True(Step(camera, player) > 0.2f);
        Play.Frames(120);
        Assert.True(Step(camera, player) < 0.05f);
    }

    /// <summary>How far the camera moves relative to the player in one frame.</summary>
    private static float Step(Transform camera, PlayerController player)
    {
        // Measuring the camera's offset from the player leaves out the player's own movement, so
        // only shake and follow lag count.
        Vector3 before = camera.position - player.transform.position;
        Play.Frames(1);
        return (camera.position - player.transform.position - before).magnitude;
    }
}
