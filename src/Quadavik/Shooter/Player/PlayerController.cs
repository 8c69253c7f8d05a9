/*
 * The player avatar. Each living frame it applies the scroll-wheel hue, places the gun and muzzle
 * flash, handles movement and jumping, aims and fires from the mouse or right analog stick, and
 * expires powerups. Four weapons are built in Start and cycled by Fire2 or when ammo runs out;
 * `_weaponIndex` and `_weapon` move together, and the HUD selector and camera are told of the new
 * index. Damage, death and respawn handle invulnerability, throwing the gun as a physics object,
 * and resetting score, ammo and health.
 */
using System.Linq;
using Quadavik.Shooter.Cam;
using Quadavik.Shooter.Common;
using Quadavik.Shooter.Enemy;
using Quadavik.Shooter.Event;
using Quadavik.Shooter.Game;
using Quadavik.Shooter.HUD;
using Quadavik.Shooter.Powerups;
using System;
using UnityEngine;

namespace Quadavik.Shooter.Player
{
	public class PlayerController : Common.Shooter
	{
		/// <summary>
		/// The last terrain point under the pointer, raised by 10 when a controller is in use.
		/// </summary>
		private Vector3 _mouse3dPos = Vector3.zero;

		private Vector3 _shootDirection;
		private Camera _camera;
		private bool _shooting;
		private int _weaponIndex = 0;

		[SerializeField]
		private ProceduralAnimator _animator;

		[SerializeField]
		private Transform _gunHolder;

		[SerializeField]
		private GameObject _muzzleFlash;
		private float _muzzleFlashScale;

		private GameObject _gun;

		[SerializeField]
		private AudioClip[] _gunClips;

		[SerializeField]
		private AudioClip _powerupOffClip;

		private AudioSource _audioSource;

		[SerializeField]
		private Material _material;

		[SerializeField]
		private AudioClip _jumpClip;

		/// <summary>
		/// Counts down every frame whether or not a powerup is active.
		/// </summary>
		private float _powerupTimer;
		private bool _invulnerability;
		private bool _berserk;
		private bool _quadDamage;
		private double _lastJumpTime;

		private float _hue;
		/// <summary>
		/// Never read or written here.
		/// </summary>
		private int[] _lastTypes;

		bool _usingController;

		protected override void Start()
		{
			base.Start();

			// Reuses the hue saved by the scroll wheel; an unset key gives 0.
			_hue = PlayerPrefs.GetFloat("_HUE");
			UpdateHUE();

			_audioSource = GetComponent<AudioSource>();
			_audioSource.loop = false;

			// The clip is picked by weapon index, so `_gunClips` needs one entry per weapon in the
			// same order.
			OnShot += delegate (bool fired)
			{
				if (fired)
				{
					_audioSource.clip = _gunClips[_weaponIndex];
					_audioSource.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
					_audioSource.Play();
				}
			};

			_camera = Camera.main;

			// The order of this array is the weapon index used by gun sounds, the selector's icons
			// and names, the camera and ammo boxes.
			_weapons = new Weapon[]
			{
				new Weapon(25, 0.04f, 1, false, false, 75f, 1f, 0.025f, false, "Particles/Bullet", 800, "Machinegun", false),
				new Weapon(20, 0.4f, 10, false, false, 75f, 1f, 0.05f, true, "Particles/Bullet", 100, "Shotgun", false),
				new Weapon(200, 0.3f, 1, true, true, 40f, 5, 0.02f, false, "Particles/Grenade", 80, "Grenade", false),
				new Weapon(200, 0.5f, 1, false, true, 40f, 7, 0.02f, false, "Particles/Rocket", 50, "Rocket", true),
			};
			// Starts on weapon 0, matching the SetIconIndex(0) call below.
			_weapon = _weapons[0];

			_gun = transform.Find("Gun").gameObject;

			OnKill += OnDeath;
			OnDamage += delegate ()
			{
				GameManager.GetInstance().UpdateHealth(_life);
			};
			FindObjectOfType<WeaponSelector>().SetIconIndex(0);

			// Black emission means no powerup glow.
			_material.SetColor("_EmissionColor", Color.black);
		}

		private void UpdateHUE()
		{
			_material.SetFloat("_HueShift", _hue);
			// Also published as a global shader value, so every shader reading `_HUE` shares the
			// player's hue.
			Shader.SetGlobalFloat("_HUE", _hue);
			_lifeBar.SetColor(Color.HSVToRGB(_hue, 1f, 1f));
		}

		protected override void Update()
		{
			if (_dead)
			{
				return;
			}

			base.Update();

			CheckCheats();
			CheckColor();
			UpdateGun();
			// Both movement and shooting set transform.forward; shooting runs later, so while
			// firing the aim direction wins over the velocity facing.
			CheckMove();
			CheckShooting();
			CheckPowerup();
		}

		private void CheckCheats()
		{

		}

		private void CheckColor()
		{
			float x = Input.GetAxis("Mouse ScrollWheel") * 0.25f;
			if (x != 0f)
			{
				// Adding 1 before the modulo keeps the result in [0, 1) when scrolling down; 0.01
				// with x = -0.025 wraps to 0.985.
				_hue = (_hue + x + 1) % 1f;
				PlayerPrefs.SetFloat("_HUE", _hue);
				UpdateHUE();
				PlayerPrefs.Save();
			}
		}

		private void CheckPowerup()
		{
			_powerupTimer -= Time.deltaTime;

			if (_invulnerability || _berserk || _quadDamage)
			{
				// When the timer runs out, all three flags clear together, with a sound and the
				// glow turned off.
				if (_powerupTimer < 0f)
				{
					GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/SoundPlayer"));
					go.transform.position = transform.position;
					go.GetComponent<RandomAudio>().SetClips(new AudioClip[] { _powerupOffClip });

					_invulnerability = false;
					_berserk = false;
					_quadDamage = false;
					_material.SetColor("_EmissionColor", Color.black);
				}
			}
		}

		private void CheckMove()
		{
			Vector3 wishDir = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
			wishDir = _camera.transform.rotation * wishDir;
			wishDir.y = 0f;
			// The camera-relative input is flattened and normalized, so camera pitch does not slow
			// movement and diagonals are not faster.
			wishDir = wishDir.normalized;

			bool grounded = IsGrounded();

			// A jump needs 0.5 seconds since the last one, ground contact and Fire3 held; berserk
			// makes it 1.5 times stronger.
			if (_lastJumpTime + 0.5 < Time.time && grounded && Input.GetButton("Fire3"))
			{
				_lastJumpTime = Time.time;
				float strength = _jumpStrength;
				if (_berserk)
				{
					strength *= 1.5f;
				}

				GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/SoundPlayer"));
				go.transform.position = transform.position;
				go.GetComponent<RandomAudio>().SetClips(new AudioClip[] { _jumpClip });

				// Horizontal speed is kept and vertical speed is replaced, so jumping while
				// falling is not weakened.
				Vector3 vel = _rb.velocity;
				vel.y = 0;
				_rb.velocity = vel + _jumpVector * strength;
			}
			_animator.SetJumping(!grounded);

			if (_berserk)
			{
				wishDir *= 1.5f;
			}

			Move(wishDir);

			Vector3 rbVelocityFlatten = _rb.velocity;
			rbVelocityFlatten.y = 0;
			// Below 0.25 units per second the facing is left alone and the run animation stops.
			if (rbVelocityFlatten.magnitude > 0.25f)
			{
				transform.forward = Vector3.Slerp(transform.forward, rbVelocityFlatten, Time.deltaTime * 20f);
				_animator.SetRunning(true);
			}
			else
			{
				_animator.SetRunning(false);
			}

			// Lean is twice the signed angle from the current flat velocity to the wanted
			// direction around the up axis.
			_animator.SetIncline(2f * Vector3.SignedAngle(rbVelocityFlatten, wishDir, Vector3.up));
		}

		private void CheckShooting()
		{
			Vector2 analogPad = new Vector2(Input.GetAxis("Right Analog X"), -Input.GetAxis("Right Analog Y"));
			bool usingAnalog = analogPad.magnitude > 0.1f;

			// An empty weapon forces a switch each frame, so the selection keeps advancing until
			// it reaches a weapon with enough ammo.
			if (Input.GetButtonDown("Fire2") || !_weapon.HasEnoughAmmo())
			{
				SwitchWeapon();
			}
			// Any stick movement latches controller mode, and holding the left mouse button clears
			// it.
			_usingController |= usingAnalog;

			if (Input.GetMouseButton(0))
			{
				_usingController = false;
			}

			Ray ray = _camera.ScreenPointToRay(Input.mousePosition);
			bool pointerHit = false;

			RaycastHit hit;

			if (Physics.Raycast(ray, out hit, 100f, LayerMask.GetMask("Terrain")))
			{
				pointerHit = true;
				_mouse3dPos = hit.point;
				if (_usingController)
				{
					_mouse3dPos += Vector3.up * 10;
				}
			}

			bool fired = false;

			if (usingAnalog)
			{
				// Stick input is rotated -135° about the up axis to get a world direction. Stick
				// firing comes before Fire1 and does not set `_shooting`.
				_shootDirection = Quaternion.AngleAxis(-135, Vector3.up) * new Vector3(analogPad.x, 0, analogPad.y);
				_shootDirection = _shootDirection.normalized;

				_shootDirection = VerticalAutoAim(_shootDirection);

				// A projectile is created and set up each frame the stick is held; Shoot decides
				// whether it counts as fired.
				GameObject obj = _weapon.InstantiateProjectile();
				obj.layer = LayerMask.NameToLayer("PlayerBullets");
				BulletBehaviour bullet = obj.AddComponent<BulletBehaviour>();
				bullet.SetWeapon(_weapon);

				fired = Shoot(_shootDirection.normalized, bullet);

				Vector3 shootDirectionFlatten = _shootDirection;
				shootDirectionFlatten.y = 0;
				transform.forward = shootDirectionFlatten.normalized;
			}
			else if (Input.GetButton("Fire1"))
			{
				_shooting = true;
				if (pointerHit)
				{
					// With the mouse, the aim is the terrain point raised by 1.5 minus the player
					// position; nothing fires when the ray misses the terrain.
					_shootDirection = hit.point + Vector3.up * 1.5f - transform.position;

					_shootDirection = VerticalAutoAim(_shootDirection);

					GameObject obj = _weapon.InstantiateProjectile();
					obj.layer = LayerMask.NameToLayer("PlayerBullets");
					BulletBehaviour bullet = obj.AddComponent<BulletBehaviour>();
					bullet.SetWeapon(_weapon);

					fired = Shoot(_shootDirection.normalized, bullet);

					Vector3 shootDirectionFlatten = _shootDirection;
					shootDirectionFlatten.y = 0;
					transform.forward = shootDirectionFlatten.normalized;
				}
			}
			else
			{
				_shooting = false;
			}

			if (fired)
			{
				_muzzleFlashScale = 1f;
			}
			else
			{
				// Without a shot the flash shrinks faster each frame: 1 becomes about 0.984, then
				// about 0.953 at 60 frames per second.
				_muzzleFlashScale *= _muzzleFlashScale - Time.deltaTime;
			}

			_animator.SetShooting(_shooting);
			// Animation speed is the forward part of velocity times 0.1.
			_animator.SetSpeed(Vector3.Dot(transform.forward, _rb.velocity) * 0.1f);
		}

		public Vector3 GetMouse3DPos()
		{
			return _mouse3dPos;
		}

		/// <summary>
		/// Among living enemies within 30° of the aim, measured on the ground plane, the one with
		/// the smallest angle wins. The flat aim direction then gets a y equal to that enemy's
		/// height difference over its horizontal distance, so an enemy 10 units away and 2 higher
		/// gives y = 0.2. With no match, the direction is returned unchanged.
		/// </summary>
		private Vector3 VerticalAutoAim(Vector3 shootDirection)
		{
			float angleThreshold = 30f;
			float verticalMultiplier = 0f;
			IEnemy shootTarget = null;

			foreach (IEnemy enemy in FindObjectsOfType<Mover>().OfType<IEnemy>().ToArray())
			{
				Mover en = enemy as Mover;
				if (!en.IsDead())
				{
					Vector3 dirEn = en.transform.position;
					dirEn.y = 0;
					Vector3 dirV = transform.position;
					dirV.y = 0;
					Vector3 dirGun = (dirEn - dirV);

					float angle = Vector3.Angle(shootDirection, dirGun);
					if (angle < angleThreshold)
					{
						angleThreshold = angle;
						shootTarget = enemy;
						float distance = Vector3.Distance(dirEn, dirV);
						verticalMultiplier = (en.transform.position.y - transform.position.y) / distance;
					}
				}
			}

			if (shootTarget == null)
			{
				return shootDirection;
			}

			shootDirection.y = 0;
			shootDirection = shootDirection.normalized;
			shootDirection.y = verticalMultiplier;

			return shootDirection;
		}

		private void SwitchWeapon()
		{
			// Advances by one and wraps: from 3 with four weapons, (3 + 4 + 1) % 4 = 0.
			_weaponIndex = (_weaponIndex + _weapons.Length + 1) % _weapons.Length;

			_weapon = _weapons[_weaponIndex];

			FindObjectOfType<WeaponSelector>().SetIconIndex(_weaponIndex);
			FindObjectOfType<CameraController>().SetWeaponIndex(_weaponIndex);
		}

		private void UpdateGun()
		{
			_gun.transform.position = _gunHolder.transform.position;
			// The gun looks along the player's down axis, with forward as its up hint, and is then
			// offset 0.5 forward and 0.35 left.
			_gun.transform.LookAt(_gun.transform.position - transform.up, transform.forward);
			_gun.transform.position += transform.forward * 0.5f + transform.right * -0.35f;

			_muzzleFlash.transform.LookAt(_muzzleFlash.transform.position + transform.forward, Camera.main.transform.position - _muzzleFlash.transform.position);

			Vector3 scale = _muzzleFlash.transform.localScale;
			// Range(0, 2) returns 0 or 1, giving a sign of -1 or 1, so the flash is randomly
			// mirrored and stretched by 0.5 to 1.5.
			scale.x = (UnityEngine.Random.Range(0, 2) - 0.5f) * 2f * UnityEngine.Random.Range(0.5f, 1.5f);
			scale.z = UnityEngine.Random.Range(0.5f, 1.5f);
			scale.y = 1;

			_muzzleFlash.transform.localScale = scale * _muzzleFlashScale;
		}

		/// <summary>
		/// Returns the velocity direction scaled to 1.5, or the aim direction while Fire1 is held,
		/// flattened; zero when no rigidbody exists.
		/// </summary>
		public Vector3 GetLookVector()
		{
			Vector3 lookVector = Vector3.zero;
			if (_rb != null)
			{
				lookVector = _rb.velocity.normalized * 1.5f;
			}
			if (_shooting)
			{
				lookVector = _shootDirection.normalized;
			}
			lookVector.y = 0;
			return lookVector;
		}

		private void OnDeath()
		{
			FindObjectOfType<GameManager>().OnPlayerDeath();

			// The gun is detached and given its own collider and rigidbody, thrown forward at 10
			// with random spin; Respawn reverses each of these steps.
			_gun.transform.parent = null;
			_gun.GetComponent<BoxCollider>().enabled = true;

			Rigidbody rb = _gun.AddComponent<Rigidbody>();
			rb.velocity = transform.forward * 10;
			rb.angularVelocity = UnityEngine.Random.rotation * Vector3.one * 10;

			_muzzleFlashScale = 0f;
			_muzzleFlash.transform.localScale = Vector3.zero;
			_animator.SetSpeed(0);
		}

		public void Respawn()
		{
			_dead = false;
			// A zero timer makes any active powerup expire on the next frame.
			_powerupTimer = 0f;
			_gun.transform.parent = transform;
			_gun.GetComponent<BoxCollider>().enabled = false;
			Destroy(_gun.GetComponent<Rigidbody>());

			FindObjectOfType<GameManager>().ResetScore();

			_lifeBar.gameObject.SetActive(true);

			ParticleSystem ps = GetComponent<ParticleSystem>();
			if (ps != null && ps.isPlaying)
			{
				ps.Stop();
			}

			// Each weapon's remaining ammo is logged before Refill restores it.
			foreach (Weapon weapon in _weapons)
			{
				if (GoogleAnalyticsV4.instance != null)
				{
					GoogleAnalyticsV4.instance.LogEvent("Respawn", "Ammo", weapon.GetName(), weapon.GetCurrentAmmo());
				}

				weapon.Refill();
			}

			if (OnShot != null)
			{
				// Raised with false so HUD ammo refreshes without playing a gun sound.
				OnShot(false);
			}

			_rb.freezeRotation = true;

			enabled = true;
			gameObject.SetActive(true);

			_life = 100f;
			_lifeBar.SetPercentage(1f);
			GameManager.GetInstance().UpdateHealth(_life);

			transform.up = Vector3.up;
			// Upright, lifted 3 units and at rest.
			transform.position += Vector3.up * 3;
			_rb.angularVelocity = Vector3.zero;
			_rb.velocity = Vector3.zero;
		}

		public override Vector3 GetProjectileOrigin()
		{
			return transform.position;
		}
		public override bool Damage(float damage, Vector3 direction, float kickback, DamageType type = DamageType.Bullet)
		{
			// Invulnerability passes zero damage to the base and makes the result false even if
			// the base reports a hit; the red flash scales with the unreduced damage.
			if (base.Damage(_invulnerability ? 0 : damage, direction, kickback, type) && !_invulnerability)
			{
				FindObjectOfType<HUDFlash>().SetColor(Color.red, damage / 5f);
				return true;
			}
			return false;
		}

		public bool AddAmmo(AmmoBox ammoBox)
		{
			// The box's weapon index addresses `_weapons`; on success the HUD ammo is refreshed.
			bool status = _weapons[ammoBox.GetWeaponIndex()].AddAmmo(ammoBox.GetAmount());

			if (status)
			{
				if (OnShot != null)
				{
					OnShot(false);
				}
			}

			return status;
		}

		public bool AddPowerup(Powerup powerup)
		{
			// Only one powerup effect applies at a time; a new one replaces the others and
			// restarts the 20-second timer. An unlisted type still sets the glow and timer but
			// enables no effect. The method always returns true.
			_material.SetColor("_EmissionColor", powerup.GetColor() * 100);
			_powerupTimer = 20f;
			switch (powerup.GetType())
			{
				case Powerup.PowerupType.INVULNERABILITY:
					_invulnerability = true;
					_berserk = false;
					_quadDamage = false;
					break;
				case Powerup.PowerupType.BERSERK:
					_invulnerability = false;
					_berserk = true;
					_quadDamage = false;
					break;
				case Powerup.PowerupType.QUADDAMAGE:
					_invulnerability = false;
					_berserk = false;
					_quadDamage = true;
					break;
				default:
					break;
			}

			return true;
		}

		public override float GetDamageMultiplier()
		{
			// Quad damage makes this 4.
			return _quadDamage ? 4f : base.GetDamageMultiplier();
		}
	}
}
