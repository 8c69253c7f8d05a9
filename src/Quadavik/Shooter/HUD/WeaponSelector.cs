/*
 * A HUD widget that shows the icon, name and ammo of the player's current weapon; it refreshes
 * ammo whenever the player raises OnShot, and the player calls SetIconIndex after each switch.
 */
using Quadavik.Shooter.Player;
using UnityEngine;
using UnityEngine.UI;

namespace Quadavik.Shooter.HUD
{
	public class WeaponSelector : MonoBehaviour
	{
		[SerializeField]
		private Text _name;

		[SerializeField]
		private Text _ammo;

		[SerializeField]
		private Sprite[] _gunIcons;

		[SerializeField]
		private string[] _gunNames;

		[SerializeField]
		private PlayerController _player;
		private void Start()
		{
			_player.OnShot += delegate (bool fired)
			{
				int ammo = _player.GetCurrentWeapon().GetCurrentAmmo();
				_ammo.text = ammo.ToString("0");
			};
		}

		/// <summary>
		/// The index picks the icon and name and must be valid for both arrays, while ammo is read
		/// from the player's current weapon, so the player must switch weapons before calling this.
		/// </summary>
		public void SetIconIndex(int weaponIndex)
		{
			Common.Weapon weapon = _player.GetCurrentWeapon();
			// When no current weapon exists, the ammo text keeps its previous value.
			if (weapon != null)
			{
				int ammo = weapon.GetCurrentAmmo();
				_ammo.text = ammo.ToString("0");
			}

			GetComponent<Image>().sprite = _gunIcons[weaponIndex];
			_name.text = _gunNames[weaponIndex];
		}
	}
}
