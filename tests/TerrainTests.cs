/*
 * Exercises the terrain chunks built around the player in Main: ground appears and the player
 * settles on it, a grenade crater survives its chunk being dropped and rebuilt, neighbouring
 * chunks agree along shared edges, and toxic ground drains health. The Play helpers run frames and
 * find ground by casting rays down on the Terrain layer.
 */
using System.Linq;
using Quadavik.Shooter;
using Quadavik.Shooter.Player;
using UnityEngine;
using Xunit;

public class TerrainTests
{
    [Fact]
    public void GroundIsBuiltAroundThePlayerWhoIsThenActiveAndStandsOnIt()
    {
        Play.Load("Main");
        // Right after loading there is no player yet; two more frames create it.
        Assert.Null(Object.FindObjectOfType<PlayerController>());

        Play.Frames(2);

        PlayerController player = Object.FindObjectOfType<PlayerController>();
        Assert.NotNull(player);
        // Play.Ground asserts a hit, so ground must already exist 60 to 90 units from the origin
        // in several directions.
        foreach (Vector3 point in new[] { new Vector3(60f, 0f, 0f), new Vector3(-50f, 0f, 70f), new Vector3(0f, 0f, -90f) })
        {
            Play.Ground(point);
        }
        // After 120 frames to fall and settle, the height may not change at two decimals over 60
        // more frames and must sit about 1 unit above the ground.
        Play.Frames(120);
        float standing = player.transform.position.y;
        Play.Frames(60);
        Assert.Equal(standing, player.transform.position.y, 2);
        Assert.Equal(1f, standing - Play.Ground(player.transform.position), 1);
    }

    [Fact]
    public void AnExplosionsHoleLowersTheGroundAndOutlivesTheChunksRecycling()
    {
        PlayerController player = Play.Main();
        // Two Fire2 presses cycle to the grenade, which the weapon label confirms.
        Play.NextWeapon(2);
        Assert.Equal("Grenade", Play.Text("WeaponName"));

        // The returned point is the bullet's last position before it was destroyed, used as the
        // impact point.
        Vector3 impact = Play.FireAndFollow();
        // The chunk rebuilds in its next Update.
        float before = Play.Ground(impact);
        Play.Frames(1);
        float after = Play.Ground(impact);
        // The crater must lower the ground by more than one unit.
        Assert.True(after < before - 1f);

        // After 30 frames 300 units away, an unmasked ray finding nothing shows the impact chunk
        // is gone.
        player.transform.position = new Vector3(300f, 20f, 0f);
        Play.Frames(30);
        Assert.False(Physics.Raycast(new Ray(new Vector3(impact.x, 100f, impact.z), Vector3.down), out RaycastHit _, 200f));
        // Returning rebuilds the chunk; matching the cratered height to three decimals shows the
        // hole was kept.
        player.transform.position = impact + Vector3.up * 20f;
        Play.Frames(30);
        Assert.Equal(after, Play.Ground(impact), 3);
    }

    [Fact]
    public void NeighbouringChunksAtDifferentDistancesFromTheOriginHaveTheSameHeightsAlongTheirSharedEdge()
    {
        Play.Load("Main");
        Play.Frames(2);
        // Cells (-2, 0, 1) and (-3, 0, 1) are 2.2 and 3.2 cells out; they share the edge x = -25.
        Vector3[] near = WorldVertices("Chunk_-2_1").Where(v => Mathf.Abs(v.x + 25f) < 0.01f).ToArray();
        Vector3[] far = WorldVertices("Chunk_-3_1");

        // Eleven vertices of the nearer chunk lie on the shared edge; Single then requires exactly
        // one vertex of the farther chunk at each one horizontally.
        Assert.Equal(11, near.Length);
        foreach (Vector3 vertex in near)
        {
            Vector3 other = far.Single(v => new Vector3(v.x - vertex.x, 0f, v.z - vertex.z).magnitude < 0.01f);
            Assert.Equal(vertex.y, other.y, 3);
        }
    }

    [Fact]
    public void AMoverOnAToxicPatchLosesLifeAndOneOnPlainGroundDoesNot()
    {
        PlayerController player = Play.Main();
        Play.Frames(30);
        // Health starts full, so any drop below 95 comes from the patch.
        Assert.Equal(100f, Play.Health());

        player.transform.position = ToxicPatch() + Vector3.up * 1.5f;
        Play.Frames(60);

        Assert.True(Play.Health() < 95f);
        Assert.True(player.GetComponent<ParticleSystem>().isPlaying);
    }

    private static Vector3[] WorldVertices(string chunk)
    {
        // Single fails the test if no chunk, or more than one, has this name; TransformPoint puts
        // both chunks' vertices in world space.
        Transform transform = Object.FindObjectsOfType<TerrainChunk>().Single(c => c.name == chunk).transform;
        return transform.GetComponent<MeshFilter>().mesh.vertices.Select(v => transform.TransformPoint(v)).ToArray();
    }

    /// <summary>A vertex whose neighbours within 2.5 units are all toxic: green with no blue.</summary>
    private static Vector3 ToxicPatch()
    {
        foreach (TerrainChunk chunk in Object.FindObjectsOfType<TerrainChunk>())
        {
            Mesh mesh = chunk.GetComponent<MeshFilter>().mesh;
            Vector3[] vertices = mesh.vertices;
            for (int i = 0; i < vertices.Length; i++)
            {
                // A vertex qualifies when every vertex of the same chunk within 2.5 units
                // horizontally, itself included, has zero blue and green above 0.5.
                bool toxic = Enumerable.Range(0, vertices.Length)
                    .Where(j => new Vector3(vertices[j].x - vertices[i].x, 0f, vertices[j].z - vertices[i].z).magnitude < 2.5f)
                    .All(j => mesh.colors[j].b == 0f && mesh.colors[j].g > 0.5f);
                if (toxic)
                {
                    return chunk.transform.TransformPoint(vertices[i]);
                }
            }
        }
        // With no such vertex in any chunk, the test fails here.
        throw new Xunit.Sdk.XunitException("no toxic patch near the player");
    }
}
