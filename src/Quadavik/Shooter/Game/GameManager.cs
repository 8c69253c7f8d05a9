/*
 * A scene-wide HUD and score keeper, reachable through a static instance set in Start. Start picks
 * bloom by quality level, zeroes the HUD glow materials, finds the enemy generator and hides the
 * cursor. Each frame it mirrors the generator's wave and countdown into the HUD, and Escape loads
 * the credits scene. Other objects push score, health and death events in through its public
 * methods.
 */
using Quadavik.Shooter.Enemy;
using Quadavik.Shooter.Player;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

namespace Quadavik.Shooter.Game
{
	public class GameManager : MonoBehaviour
	{
		/// <summary>
		/// Set in Start, so GetInstance returns null before this object has started.
		/// </summary>
		private static GameManager _instance;

		[SerializeField]
		private PostProcessProfile _postProcessProfile;

		private int _score;

		[SerializeField]
		private Text _scoreText;

		[SerializeField]
		private Text _health;

		[SerializeField]
		private Image _healthBar;

		[SerializeField]
		private Material[] _hudMaterial;

		[SerializeField]
		private Text _timeText;

		[SerializeField]
		private Image _timeFill;

		[SerializeField]
		private Text _waveText;

		bool _started;

		EnemyGenerator _enemyGenerator;
		private void Start()
		{
			_instance = this;
			if (GoogleAnalyticsV4.instance != null)
			{
				GoogleAnalyticsV4.instance.LogScreen("Main");
				GoogleAnalyticsV4.instance.LogEvent("Main", "Quality", "Level", QualitySettings.GetQualityLevel());
			}

			// Bloom is on for any quality level above the lowest (index 0).
			_postProcessProfile.GetSetting<Bloom>().active = QualitySettings.GetQualityLevel() > 0;

			foreach (Material mat in _hudMaterial)
			{
				mat.SetFloat("_AddPower", 0f);
			}

			_enemyGenerator = FindObjectOfType<EnemyGenerator>();

			Cursor.visible = false;
		}

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				Cursor.visible = true;
				UnityEngine.SceneManagement.SceneManager.LoadScene("Credits");
			}

			if (_enemyGenerator.HasStarted())
			{
				float left = _enemyGenerator.GetTimeLeft();
				float total = _enemyGenerator.GetTotalTime();
				// Assumes a nonzero total time.
				_timeFill.fillAmount = left / total;
				_waveText.text = _enemyGenerator.GetWave().ToString();

				// The fields are whole seconds and hundredths; 12.345 seconds left shows as
				// "12:34" (1234.5 % 100 = 34.5, floored to 34).
				_timeText.text = string.Format("{0}:{1}", Mathf.Floor(left).ToString("00"), Mathf.Floor((left * 100) % 100).ToString("00"));
			}
		}

		public void ShowHud()
		{
			// Stopping by name first means a repeated call restarts the animation from zero
			// instead of running two copies.
			StopCoroutine("ShowHudRoutine");
			StartCoroutine("ShowHudRoutine");
		}

		private IEnumerator ShowHudRoutine()
		{
			float t = 0f;
			while (t <= 1f)
			{
				// Time advances at 0.75 per second, so the animation lasts about 1.33 seconds; the
				// last step may use t slightly above 1.
				t += Time.deltaTime * 0.75f;
				foreach (Material mat in _hudMaterial)
				{
					// The power goes from 0 to 2 with overshoot; at t = 0.5 the eased value is
					// about 1.52, giving 3.04.
					mat.SetFloat("_AddPower", EaseOutBack(t, 0, 1, 1) * 2f);
				}

				yield return new WaitForEndOfFrame();
			}
		}

		private float EaseOutBack(float t, float b, float c, float d)
		{
			float s = 1.70158f;
			t = (t / d) - 1;
			// With d = 1, t = 0 gives (0 + b)^5 and t = 1 gives (c + b)^5; with b = 0 and c = 1
			// the range is 0 to 1.
			return Mathf.Pow((c * ((t * t * ((s + 1) * t + s)) + 1)) + b, 5);
		}

		public static GameManager GetInstance()
		{
			return _instance;
		}

		public void AddScore(int score)
		{
			_score += score;
			UpdateScore();
		}

		public void ResetScore()
		{
			// Logs the outgoing score to analytics before clearing it.
			if (GoogleAnalyticsV4.instance != null)
			{
				GoogleAnalyticsV4.instance.LogEvent("Respawn", "Score", "Kills", _score);
			}
			_score = 0;
			UpdateScore();
		}

		private void UpdateScore()
		{
			_scoreText.text = _score.ToString();
		}

		public void UpdateHealth(float h)
		{
			float hr = Mathf.Clamp(h, 0, 100);
			// The bar moves in 5% steps: 63 gives 12.6, which rounds to 13, so the bar is 0.65
			// while the text shows "63".
			float hf = Mathf.Round(hr / 5f) * 0.05f;
			_healthBar.fillAmount = hf;
			_health.text = hr.ToString("0");
		}

		public void OnPlayerDeath()
		{
			if (GoogleAnalyticsV4.instance != null)
			{
				GoogleAnalyticsV4.instance.LogEvent("Death", "Time", _timeText.text, 0);
			}
		}
	}
}
