/*
 * An enemy that floats toward the player and explodes when close. Each living frame it steers by
 * the vector to the player, minus inverse-square push-away terms from other enemies, the player
 * and player bullets. If it drifts beyond 50 units it is moved to about 25 units from the player.
 * Once within 5 units it latches into an exploding state that swells a blend shape over about a
 * second, then damages the player by distance and carves a terrain hole. After `_dead` is set it
 * dissolves and is destroyed.
 */
using Quadavik.Shooter.Common;
using Quadavik.Shooter.Game;
using System;
using System.Linq;
using UnityEngine;

namespace Quadavik.Shooter.Enemy
{
	public class BeholderController : Floater, IEnemy
	{
		/// <summary>
		/// Scales the push away from other enemies in the steering sum; 0 disables it.
		/// </summary>
		[SerializeField]
		private float _friendAvoidance = 1f;

		[SerializeField]
		private float _bulletAvoidance = 1f;

		[SerializeField]
		private float _playerAvoidance = 1f;

		[SerializeField]
		private Renderer _renderer;

		private Player.PlayerController _player;

		private AudioSource _audioSource;

		/// <summary>
		/// Seconds since death, driving the dissolve.
		/// </summary>
		private float _deadTime;
		/// <summary>
		/// Set once the player comes within 5 units and never cleared, so the swelling continues
		/// even if the player moves away.
		/// </summary>
		private bool _explode;

		/// <summary>
		/// Base tint, kept so the swelling can brighten it relative to the chosen color.
		/// </summary>
		private Color _color;

		protected override void Start()
		{
			base.Start();

			_player = FindObjectOfType<Player.PlayerController>();

			_audioSource = GetComponent<AudioSource>();
			_audioSource.loop = false;

			// Each kill, whether by explosion or by the base class, adds one point.
			OnKill += delegate ()
			{
				FindObjectOfType<GameManager>().AddScore(1);
			};
		}

		public void SetColor(Color color)
		{
			_color = color;
			_renderer.material.SetColor("_Color", color);
		}

		protected override void Update()
		{
			if (_dead)
			{
				_deadTime += Time.deltaTime;
				// The threshold stays at 1 for the first 6 seconds, then falls to 0 at 8 seconds
				// (4 - 8 * 0.5 = 0), when the object is destroyed.
				float dissolve = Mathf.Clamp01(4f - _deadTime * 0.5f);
				_renderer.material.SetFloat("_DissolveThreshold", dissolve);
				if (dissolve <= 0)
				{
					Destroy(gameObject);
				}
				return;
			}

			base.Update();

			if (_player != null)
			{
				float distanceToPlayer = Vector3.Distance(_player.transform.position, transform.position);
				// Teleport: a random horizontal direction with a small 0.1 lift, normalized and
				// scaled to 25, puts the new spot about 25 units from the player.
				if (distanceToPlayer > 50f)
				{
					Vector2 random = UnityEngine.Random.insideUnitCircle;
					Vector3 originPosition = new Vector3(random.x, 0.1f, random.y);
					originPosition = _player.transform.position + originPosition.normalized * 25f;
					RaycastHit hit;
					// A downward ray snaps the enemy 1 unit above any ground within 100 units;
					// with no hit it stays at the unsnapped point.
					if (Physics.Raycast(new Ray(originPosition, Vector3.down), out hit, 100f))
					{
						transform.position = hit.point + Vector3.up;
					}
					else
					{
						transform.position = originPosition;
					}


					Instantiate(Resources.Load<GameObject>("Particles/EnemySpawn")).transform.position = transform.position;
					// Recomputed because the player-avoidance term below divides by this distance.
					distanceToPlayer = Vector3.Distance(_player.transform.position, transform.position);
				}
				else if (distanceToPlayer < 5f)
				{
					_explode = true;
				}


				if (_explode)
				{
					SkinnedMeshRenderer smr = _renderer as SkinnedMeshRenderer;
					// Swelling and detonation need a SkinnedMeshRenderer; with any other renderer
					// the flag has no visible effect.
					if (smr)
					{
						// The weight rises 100 per second up to 100, so detonation comes about one
						// second after the flag is set; the tint brightens up to 6 times (1 + 100
						// * 0.05).
						float blendShape = Mathf.Min(100f, smr.GetBlendShapeWeight(0) + Time.deltaTime * 100f);
						smr.SetBlendShapeWeight(0, blendShape);

						_renderer.material.SetColor("_Color", _color * (1 + blendShape * 0.05f));

						if (blendShape >= 100)
						{
							Explode();
							return;
						}
					}
				}

				Vector3 direction = _player.transform.position - transform.position;

				// The count includes this enemy, and every term is divided by it, so total push
				// stays similar as the crowd grows.
				IEnemy[] enemies = FindObjectsOfType<Mover>().OfType<IEnemy>().ToArray();
				foreach (IEnemy enemy in enemies)
				{
					Mover en = enemy as Mover;
					if (en != this)
					{
						float distanceBetweenEnemies = Vector3.Distance(en.transform.position, transform.position);
						// The factor 150k/(N d²) times a vector of length d gives a push of
						// 150k/(N d); with N = 3, d = 5 and k = 1 that is 10 units away from the
						// neighbour.
						direction -= (en.transform.position - transform.position) * (150f * _friendAvoidance / (enemies.Length * Mathf.Pow(distanceBetweenEnemies, 2)));
					}
				}

				// With N = 1 at 10 units this subtracts half of the player-ward vector.
				direction -= (_player.transform.position - transform.position) * (50f * _playerAvoidance / (enemies.Length * Mathf.Pow(distanceToPlayer, 2)));


				BulletBehaviour[] bullets = FindObjectsOfType<BulletBehaviour>().Where(x => x.IsPlayerBullet()).ToArray();
				foreach (BulletBehaviour bullet in bullets)
				{
					float distanceBetweenBullet = Vector3.Distance(bullet.transform.position, transform.position);
					// Only bullets whose IsPlayerBullet returns true are avoided, each weighted by
					// 1/(count * distance²).
					direction -= (bullet.transform.position - transform.position) * (50f * _bulletAvoidance / (bullets.Length * Mathf.Pow(distanceBetweenBullet, 2)));
				}


				Vector3 targetForwardLerp = _player.transform.position - transform.position;
				// Facing turns toward the player at its own rate, independent of the steering
				// direction.
				transform.forward = Vector3.Slerp(transform.forward, targetForwardLerp, Time.deltaTime * 5f);

				// The summed vector is scaled by 0.1 and capped at length 1.5 before moving.
				direction = Vector3.ClampMagnitude(direction * 0.1f, 1.5f);
				Move(direction);
			}
			else
			{
				// Keeps searching each frame until a player exists.
				_player = FindObjectOfType<Player.PlayerController>();
			}
		}

		private void Explode()
		{
			GameObject explosion = Instantiate(Resources.Load("Particles/Explosion")) as GameObject;

			explosion.transform.forward = Vector3.up;
			explosion.transform.position = transform.position;

			Vector3 direction = _player.transform.position - transform.position;
			float distance = Vector3.Distance(transform.position, _player.transform.position) / 5f;
			// Distance is measured in 5-unit steps. At 5 units: (1 + 0.5)² = 2.25, so 1/2.25 - 0.1
			// ≈ 0.34. Within 2.5 units the inner max caps this at 0.9. Beyond about 13.3 units the
			// result falls to 0.
			float multiplier = Mathf.Max(0, 1f / (Math.Max(1, Mathf.Pow(Mathf.Abs(distance) + 0.5f, 2))) - 0.1f);
			float maxDamage = 100 * GetDamageMultiplier();
			float playerDamage = multiplier * maxDamage;

			// Kickback scales with the same falloff, up to 0.9 * 150.
			_player.Damage(playerDamage, direction, multiplier * 150f, DamageType.Explosion);

			FindObjectOfType<Cam.CameraController>().AddJitter(0.1f, transform.position);

			// Raises the kill event directly, so the score handler from Start runs.
			OnKill();

			TerrainGenerator tg = FindObjectOfType<TerrainGenerator>();
			if (tg != null)
			{
				tg.AddHole(transform.position);
			}

			// Destroyed at once, skipping the dissolve used after a normal death.
			Destroy(gameObject);
		}
	}
}
