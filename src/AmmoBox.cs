/*
 * Ammo pickup: at Start it picks one of four ammo types and shows it through its emission map and
 * color, and each frame it keeps itself resting on the Terrain layer. On touching a player it
 * calls PlayerController.AddAmmo. Only an accepted pickup spawns a sound, logs an analytics event,
 * flashes the HUD and destroys itself.
 */
using Quadavik.Shooter.Player;
using UnityEngine;

public class AmmoBox : MonoBehaviour
{
    [SerializeField]
    private Texture[] _emissiveTextures = new Texture[0];

    private Color[] _colors = null;
    private int[] _amounts = null;
    private Material _material;
    private int _weaponIndex;

    [SerializeField]
    private AudioClip[] _clips = null;

    private void Start()
    {
        _colors = new Color[] { Color.yellow, new Color(1, 0.5f, 0, 1), Color.green, Color.red };
        _amounts = new int[] { 200, 25, 20, 12 };
        _material = GetComponent<Renderer>().material;
        // Random.Range with ints excludes the upper bound, so the index covers the textures; the
        // same index then reads the four-entry color, amount and name arrays, so texture order
        // must follow theirs.
        _weaponIndex = Random.Range(0, _emissiveTextures.Length);
        _material.SetTexture("_EmissionMap", _emissiveTextures[_weaponIndex]);
        _material.SetColor("_EmissionColor", _colors[_weaponIndex] * 2.2f);
    }

    private void Update()
    {
        RaycastHit hit;
        Ray ray = new Ray(transform.position + Vector3.up * 5f, Vector3.down);
        float y = 0.4f;
        // The ray starts 5 units above the box so terrain slightly above it is still found; with
        // no hit the floor is 0.4, otherwise terrain height plus 0.5, e.g. ground at 3 gives a
        // floor of 3.5.
        if (Physics.Raycast(ray, out hit, 100f, LayerMask.GetMask("Terrain")))
        {
            y = hit.point.y + 0.5f;
        }

        if (transform.position.y < y)
        {
            Vector3 position = transform.position;
            position.y = y;
            transform.position = position;
            Rigidbody body = GetComponent<Rigidbody>();
            Vector3 velocity = body.velocity;
            velocity.y = 0f;
            body.velocity = velocity;
        }
    }

    private void OnCollisionEnter(Collision other)
    {
        PlayerController player = other.collider.GetComponent<PlayerController>();
        if (player != null)
        {
            if (player.AddAmmo(this))
            {
                var sound = Instantiate(Resources.Load<GameObject>("Prefabs/SoundPlayer"));
                sound.transform.position = transform.position;
                // Clips set right after Instantiate reach RandomAudio before its Start runs and
                // picks one.
                sound.GetComponent<RandomAudio>().SetClips(_clips);
                if (GoogleAnalyticsV4.instance != null)
                {
                    string[] names = new string[]
                    {
                    "Machinegun",
                    "Shotgun",
                    "Grenade",
                    "Rocket"
                    };
                    GoogleAnalyticsV4.instance.LogEvent("Main", "AmmoBox", names[_weaponIndex], _weaponIndex);
                }
                FindObjectOfType<HUDFlash>().SetColor(new Color(0.1f, 0.75f, 0.75f), 1f);
                Destroy(gameObject);
            }
        }
    }

    public int GetWeaponIndex()
    {
        return _weaponIndex;
    }

    public int GetAmount()
    {
        return _amounts[_weaponIndex];
    }
}
