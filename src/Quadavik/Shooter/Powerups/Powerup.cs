/*
 * Keeps a pickup hovering over the terrain and gives its power-up to the player on touch. Start
 * picks a random bob phase and the flash colour for the type. Each frame, Update re-anchors the
 * pickup on the ground below by raycast, then bobs and spins it. On collision with an object
 * carrying PlayerController, the player's AddPowerup decides whether the pickup is taken; only
 * then does it flash the HUD, spawn a sound, destroy itself and log an analytics event.
 */
using UnityEngine;
using Quadavik.Shooter.Player;

namespace Quadavik.Shooter.Powerups {
  public class Powerup : MonoBehaviour {
    public enum PowerupType {
      INVULNERABILITY,
      BERSERK,
      QUADDAMAGE
    }

    private float _phase;

    private Color _color;

    [SerializeField]
    private PowerupType _type;

    [SerializeField]
    private LayerMask _terrain;

    [SerializeField]
    private AudioClip _clip;

    private void Start() {
      // A random phase for each instance, so pickups spawned together do not bob in step.
      _phase = Random.Range(0, Mathf.PI*2);
      switch (_type) {
        case PowerupType.INVULNERABILITY:
          _color = new Color(1, 0.1f, 0);
          break;
        case PowerupType.BERSERK:
          _color = new Color(1, 1, 0.1f);
          break;
        case PowerupType.QUADDAMAGE:
          _color = new Color(0.75f, 0.1f, 0.75f);
          break;
      }
    }

    void Update() {
      RaycastHit hit;
      if(Physics.Raycast(new Ray(transform.position + Vector3.up*5, Vector3.down), out hit, 100, _terrain)) {
        // Sits 1 unit above the ground hit and bobs ±0.25 at 3 rad/s; if the ray misses the
        // terrain mask, the pickup stays where it is.
        transform.position = hit.point + Vector3.up + Vector3.up*Mathf.Sin(Time.time*3+_phase)*0.25f;
        transform.Rotate(Vector3.up*(Time.deltaTime*10 + _phase));
      }
    }

    public PowerupType GetType() {
      return _type;
    }

    private void OnCollisionEnter(Collision other) {
      PlayerController player = other.collider.GetComponent<PlayerController>();
      if(player != null) {
        if(player.AddPowerup(this)) {
          FindObjectOfType<HUDFlash>().SetColor(_color, 1);

          GameObject sound = Instantiate(Resources.Load<GameObject>("Prefabs/SoundPlayer"));
          sound.transform.position = transform.position;
          sound.GetComponent<RandomAudio>().SetClips(new AudioClip[]{_clip});

          Destroy(gameObject);

          string handlerName = "";
          if(GoogleAnalyticsV4.instance != null) {
            switch (_type) {
              case PowerupType.INVULNERABILITY:
                handlerName = "GodLike";
                break;
              case PowerupType.QUADDAMAGE:
                handlerName = "QuadDamage";
                break;
              case PowerupType.BERSERK:
                handlerName = "Addrenaline";
                break;
            }

            GoogleAnalyticsV4.instance.LogEvent("Main", "Powerup", handlerName, (int)_type);
          }
        }
      }
    }

    public Color GetColor() {
      return _color;
    }
  }
}
