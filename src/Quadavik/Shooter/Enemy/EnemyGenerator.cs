/*
 * Spawns waves of enemies around the player and adapts the wave size to how fast waves are
 * cleared. A timer runs while a PlayerController exists. When it reaches _rate × _spawnCount and
 * no enemies remain, the fractional _spawnCount grows if the last wave was cleared early or
 * shrinks otherwise, and that many enemies are created. Killing the last enemy jumps the timer to
 * its end, so the next wave follows on a later Update. Reset lowers the count by two and leaves
 * two seconds on the timer.
 */
using UnityEngine;
using Quadavik.Shooter.Common;
using Quadavik.Shooter.Player;
using System;

namespace Quadavik.Shooter.Enemy
{
    public class EnemyGenerator : MonoBehaviour
    {
        [SerializeField]
        private float _rate = 3f;
        [SerializeField]
        private GameObject[] _enemy;
        [SerializeField]
        private GameObject _spawnBlast;

        private float _elapsed;
        private int _enemyIndex;
        private Weapon[] _weapons;

        private int _liveEnemies = 0;
        /// <summary>
        /// Set by each spawn and cleared if the timer expires with enemies still alive, so it is
        /// true only when the last wave was cleared early.
        /// </summary>
        private bool _fastKill;

        private float _spawnCount;

        /// <summary>
        /// Rows are chosen with the same random index as _enemy, so each prefab that implements
        /// IEnemy needs a matching row.
        /// </summary>
        private Color[][] _colors;

        private bool _started;

        private void Start()
        {
            _spawnCount = 1;
            _weapons = new Weapon[]
            {
            new Weapon(5, 0.5f, 1, false,false, 20f, 2f, 0.025f, false, "Particles/Bullet", int.MaxValue),
            new Weapon(15, 1.5f, 1, true, true, 30f, 10f, 0.02f, false, "Particles/Bullet", int.MaxValue),
            new Weapon(15,1.5f, 1, false, true, 25f , 20f , 0.02f , false ,"Particles/Bullet" , int.MaxValue)
            };

            _colors = new Color[][]
            {
                new Color[]{new Color(0.2f,0.08f,0),new Color(0.05f,0.2f,0.06f),new Color(0.18f,0.05f,0.3f)},
                new Color[]{new Color(1,0.8f,1),new Color(1,0.3f,0),new Color(0,1,1)},
            };
        }

        private void Update()
        {
            // The timer advances only while a player exists.
            if (FindObjectOfType<PlayerController>() != null)
            {
                _elapsed += Time.deltaTime;
            }
            if (_elapsed >= _rate * _spawnCount)
            {
                // A new wave is spawned only once every enemy is dead, so the timer can run past
                // its total while enemies are still alive. Reset zeroes the count while enemies
                // live, so their deaths can take it below zero; the new wave is counted from zero.
                if (_liveEnemies <= 0)
                {
                    _liveEnemies = 0;
                    // The change is 1/√count. Starting from 1, an early clear gives 2, then 2.707,
                    // then 3.315; a slow clear from 2.707 gives 2.1.
                    float sqrInv = Mathf.Pow(1 / _spawnCount, 0.5f);
                    if (_fastKill)
                    {
                        _spawnCount += sqrInv;
                    }
                    else
                    {
                        if (_spawnCount > 1)
                        {
                            _spawnCount -= sqrInv;
                        }
                    }

                    _spawnCount = Mathf.Clamp(_spawnCount, 1, 100);

                    if (GoogleAnalyticsV4.instance != null)
                    {
                        GoogleAnalyticsV4.instance.LogEvent("Main", "Spawn", "Count", (long)_spawnCount);
                    }

                    // The loop runs floor(count) times, so 2.707 spawns 2 enemies.
                    for (int i = 1; i <= _spawnCount; i++)
                    {
                        CreateEnemy();
                    }

                    _elapsed = 0;
                }
                else
                {
                    // The timer ran out with enemies alive, so the next wave will shrink.
                    _fastKill = false;
                }
            }
        }

        public float GetTimeLeft()
        {
            return Mathf.Max(0,_rate * _spawnCount - _elapsed);
        }

        public float GetTotalTime()
        {
            return _rate * _spawnCount;
        }

        public int GetWave()
        {
            // Truncated; a count of 2.707 reports wave 2.
            return (int)_spawnCount;
        }

        private void CreateEnemy()
        {
            // Marked as started even when no player is found and nothing spawns.
            _started = true;

            PlayerController player = FindObjectOfType<PlayerController>();

            if (player == null)
            {
                return;
            }

            GameObject particleObject = Instantiate(_spawnBlast);
            int randomIndex = UnityEngine.Random.Range(0, _enemy.Length);
            Mover enemy = Instantiate(_enemy[randomIndex]).GetComponent<Mover>();
            _liveEnemies++;

            _fastKill = true;

            if (enemy is Common.Shooter shooter)
            {
                // Weapons rotate by spawn order, independent of the prefab chosen.
                shooter.SetWeapon(_weapons[_enemyIndex % _weapons.Length]);
            }

            enemy.OnKill += OnEnemyKilled;

            if(enemy is IEnemy ienemy)
            {
                ienemy.SetColor(_colors[randomIndex][_enemyIndex % _colors[randomIndex].Length]);
            }

            _enemyIndex++;
            enemy.gameObject.layer = LayerMask.NameToLayer("Enemy");

            //Generate a random point on a circle

            Vector2 random = UnityEngine.Random.insideUnitCircle;
            // After normalization the point is 25 units from the player. The 0.1 height keeps the
            // vector non-zero and lifts the point, more when the random sample lies near the
            // centre.
            Vector3 originPosition = new Vector3(random.x, 0.1f, random.y);

            //Add that point to player's position to guarantee it will ne inside the circle

            originPosition = player.transform.position + originPosition.normalized * 25;

            //Raycast from that point to the ground to guarantee it will be on the ground
            // instead of being under the world


            RaycastHit hit;
            // The enemy is placed one unit above the ground found within 100 units below the
            // point; otherwise it stays at the point itself.
            if (Physics.Raycast(new Ray(originPosition, Vector3.down), out hit, 100f) == true)
            {
                enemy.transform.position = hit.point + Vector3.up;
            }
            else
            {
                enemy.transform.position = originPosition;
            }

            particleObject.transform.position = enemy.transform.position;
        }

        private void OnEnemyKilled()
        {
            _liveEnemies--;
            // Only the death that brings the count exactly to zero ends the timer early. After
            // Reset, deaths of older enemies drive the count negative and leave the timer alone.
            if (_liveEnemies == 0)
            {
                _elapsed = _rate * _spawnCount;
            }
        }

        public void Reset()
        {
            _fastKill = false;
            // For example, with rate 3 and a count of 5, the count drops to 3 and the timer is set
            // to 7 of 9 seconds.
            _spawnCount = Mathf.Clamp(_spawnCount - 2, 1, 100);
            _elapsed = _rate * _spawnCount - 2;
            _liveEnemies = 0;
        }

        public bool HasStarted()
        {
            return _started;
        }
    }

}
