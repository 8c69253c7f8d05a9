using System.Linq;
using Quadavik.Shooter.Common;
using Quadavik.Shooter.Enemy;
using Quadavik.Shooter.Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The stand-in's state (scene, time, input) is static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the example's scenes through the stand-in's frame loop.</summary>
public static class Play
{
    public static readonly Vector3 ScreenCentre = new Vector3(640f, 360f, 0f);

    public static void Load(string scene)
    {
        Host.Reset();
        Random.InitState(7);
        Scenes.Setup();
        SceneManager.LoadScene(scene);
        Host.Frame();
    }

    /// <summary>Main with its ground built and the player standing on it, the mouse at the screen centre.</summary>
    public static PlayerController Main()
    {
        Load("Main");
        Host.mousePosition = ScreenCentre;
        Frames(60);
        return Object.FindObjectOfType<PlayerController>();
    }

    public static void Frames(int count, params string[] held)
    {
        Host.held.Clear();
        Host.held.UnionWith(held);
        for (int i = 0; i < count; i++)
        {
            Host.Frame();
        }
        Host.held.Clear();
    }

    /// <summary>Presses Fire2 that many times.</summary>
    public static void NextWeapon(int times)
    {
        for (int i = 0; i < times; i++)
        {
            Frames(1, "Fire2");
            Frames(1);
        }
    }

    public static string Text(string name) => Program.Label(name);

    public static Image Image(string name) => Object.FindObjectsOfType<Image>().First(i => i.name == name);

    public static float Health() => float.Parse(Text("Health"));

    public static void Click(string button) => Program.Click(button);

    public static float Life(Mover mover) => (float)Scenes.FieldOf(mover, "_life").GetValue(mover);

    public static Mover[] Enemies() => Object.FindObjectsOfType<Mover>().Where(m => m is IEnemy).ToArray();

    /// <summary>Runs frames until the enemy generator's first wave is there.</summary>
    public static Mover FirstEnemy()
    {
        for (int i = 0; i < 600 && Enemies().Length == 0; i++)
        {
            Host.Frame();
        }
        return Enemies().First();
    }

    /// <summary>Ground height under a point, by a ray down on the Terrain layer.</summary>
    public static float Ground(Vector3 point)
    {
        Assert.True(Physics.Raycast(new Ray(new Vector3(point.x, 100f, point.z), Vector3.down), out RaycastHit hit, 200f, LayerMask.GetMask("Terrain")));
        return hit.point.y;
    }

    /// <summary>Holds the right stick toward a world direction, through the fixed camera view.</summary>
    public static void Stick(Vector3 direction)
    {
        direction.y = 0f;
        Vector3 pad = Quaternion.AngleAxis(135f, Vector3.up) * direction.normalized;
        Host.axes["Right Analog X"] = pad.x;
        Host.axes["Right Analog Y"] = -pad.z;
    }

    /// <summary>Fires one shot of the current weapon and follows it until it is gone.</summary>
    public static Vector3 FireAndFollow()
    {
        Frames(1, "Fire1");
        BulletBehaviour bullet = Object.FindObjectOfType<BulletBehaviour>();
        Vector3 last = bullet.transform.position;
        for (int i = 0; i < 600 && bullet != null; i++)
        {
            last = bullet.transform.position;
            Host.Frame();
        }
        return last;
    }
}
