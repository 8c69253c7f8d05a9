/*
 * Streams a disc of terrain chunks around the player, reusing far chunks through a pool and
 * scattering pickups on newly reached cells. Start builds the first disc. Each Update pools chunks
 * that drift out of range, and when the player's grid cell changes, InstantiateChunks fills the
 * disc again from the pool or from new prefabs. Every placed chunk is counted and reports its
 * build through OnBuild; once the count is met, the inactive player, the music, the HUD and any
 * held-back items are switched on. Holes are recorded per cell so that rebuilt or reused chunks
 * get them back.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Quadavik.Shooter.Player;
using Quadavik.Shooter.Game;

namespace Quadavik.Shooter {
  public class TerrainGenerator : MonoBehaviour {
    private int _size = 10;

    /// <summary>
    /// GetNormalizedPosition divides z by 10*_zConst to map a world position back to a grid row.
    /// </summary>
    private float _zConst = Mathf.Sin(Mathf.PI/3);

    private float _holesMaxDistance = 20;

    private Dictionary<Vector3, TerrainChunk> _chunks;

    private Dictionary<Vector3, bool> _visited;

    private List<TerrainChunk> _pool;

    private Vector3 _lastPos;

    private Vector3 _playerPos;

    private Vector3 _playerPosDamp;

    private int _totalBuilds = 0;

    private int _buildsDone = 0;

    [SerializeField]
    private PlayerController _player;

    [SerializeField]
    private AudioSource _track;

    private GameObject _holder;

    private List<GameObject> _delayedItems;

    private GameManager _gameManager;

    private Dictionary<Vector3, List<Vector3>> _holes;

    void Start() {
      _holes = new Dictionary<Vector3, List<Vector3>>();
      _gameManager = FindObjectOfType<GameManager>();
      _holder = new GameObject("Terrain Holder");

      _chunks = new Dictionary<Vector3, TerrainChunk>();

      _visited = new Dictionary<Vector3, bool>();

      _pool = new List<TerrainChunk>();

      _totalBuilds = 0;

      InstantiateChunks(true);
    }

    void InstantiateChunks(bool first) {

      Vector3 normalizedPlayerPosition = GetNormalizedPlayerPosition();

      // Scans a square of side 2*_size+1 cells around the player's cell, then keeps only the cells
      // within _size by straight-line distance.
      int xi = (int)(-_size + normalizedPlayerPosition.x);
      int xf = (int)(_size + normalizedPlayerPosition.x);

      int zi = (int)(-_size + normalizedPlayerPosition.z);
      int zf = (int)(_size + normalizedPlayerPosition.z);

      for (int x = xi; x <= xf; x++) {
        for (int z = zi; z <= zf; z++) {
          Vector3 index = new Vector3(x, 0, z);
          float distance = Vector3.Distance(index, normalizedPlayerPosition);
          if(distance > _size)
            continue;

          TerrainChunk terrain_chunk;
          GameObject obj;
          if(!_chunks.ContainsKey(index)) {
            if(_pool.Count > 0) {
              terrain_chunk = _pool[0];
              _pool.RemoveAt(0);
              obj = terrain_chunk.gameObject;
            } else {
              obj = Instantiate(Resources.Load<GameObject>("Prefabs/Terrain"));
              obj.name = string.Format("Chunk_{0}_{1}", x, z);
              obj.transform.parent = _holder.transform;
              terrain_chunk = obj.GetComponent<TerrainChunk>();
            }
            _chunks.Add(index, terrain_chunk);
          } else {
            terrain_chunk = _chunks[index];
            obj = terrain_chunk.gameObject;
          }
          
          Vector3 pos = index.Multiply(new Vector3(10, 10, 10 * _zConst));
          // Skips chunks already standing at their cell, so only the first pass and chunks moved
          // to a new cell, typically those taken from the pool, are rebuilt.
          if(first || Vector3.Distance(obj.transform.position, pos) > 0.1f) {
            obj.transform.position = pos;
            obj.name = string.Format("Chunk_{0}_{1}", x, z);
            SearchHoles(terrain_chunk, index);
            _totalBuilds++;
            // Removing the handler first stops a reused chunk from holding it twice, which would
            // count one build as two.
            terrain_chunk.OnBuild -= OnChunkBuild;
            terrain_chunk.OnBuild += OnChunkBuild;

            GenerateItem(obj, index);

            terrain_chunk.SetIterations(Vector3.Distance(Vector3.zero, index));
            terrain_chunk.UpdateMesh(first);
          }
        }
      }
    }

    private void GenerateItem(GameObject chunk, Vector3 pos) {
      if(!_visited.ContainsKey(pos)) {
        // Each cell gets one roll ever, through _visited. A roll spawns an item 1 time in 20; of
        // those items, 4 in 5 are ammo and 1 in 5 is one of the three power-ups, so about 1 cell
        // in 100 holds a power-up.
        int i = Random.Range(0, 20);
        if(i == 0) {
          string[] items = {
            "Prefabs/ammo_box",
            "Prefabs/Invulnerability",
            "Prefabs/Berserk",
            "Prefabs/QuadDamage"
          };
          string itemName = items[0];
          if(Random.Range(0, 5) == 0) {
            itemName = items[Random.Range(1, items.Length)];
          }
          GameObject item = Instantiate(Resources.Load<GameObject>(itemName));
          item.transform.parent = _holder.transform;
          item.transform.position = chunk.transform.position + Vector3.up*10;

          // While the player is still inactive during the opening build, items are hidden and
          // later released by OnChunkBuild.
          if(_player != null && !_player.gameObject.activeSelf) {
            item.SetActive(false);
            if(_delayedItems == null) {
              _delayedItems = new List<GameObject>();
            }
            _delayedItems.Add(item);
          }
        }
        _visited.Add(pos, true);
      }
    }

    private void SearchHoles(TerrainChunk tchunk, Vector3 pos) {
      tchunk.ClearHoles();
      if(_holes.ContainsKey(pos)) {
        // Distinct drops the duplicates that AddHole records when the same point is added again.
        foreach (Vector3 position in _holes[pos].Distinct().ToList()) {
          if(Vector3.Distance(tchunk.transform.position, position) < _holesMaxDistance) {
            tchunk.AddHole(position);
          }
        }
      }
    }

    private void OnChunkBuild() {
      _buildsDone++;
      // _totalBuilds keeps growing with later rebuilds, so this equality can hold again; the
      // inactive-player and not-playing checks confine the start-up work to while the player is
      // still inactive.
      if(_buildsDone == _totalBuilds) {
        if(_player != null && !_player.gameObject.activeSelf && !_track.isPlaying) {
          _track.Play();
          _player.gameObject.SetActive(true);
          _gameManager.ShowHud();

          if(_delayedItems != null) {
            foreach (GameObject delayedItem in _delayedItems) {
              delayedItem.SetActive(true);
            }
          }
        }
      }
    }

    private Vector3 GetNormalizedPlayerPosition() {
      PlayerController player = FindObjectOfType<PlayerController>();
      Vector3 pos = Vector3.zero;
      if(player != null) {
        // Also moves this object onto the player, so when no player is found the fallback is the
        // last position seen.
        transform.position = pos = player.transform.position;
      } else {
        pos = transform.position;
      }

      pos.y = 0;

      _playerPos = pos;

      return GetNormalizedPosition(_playerPos);
    }

    private Vector3 GetNormalizedPosition(Vector3 position) {
      // Example: world x 23, z 17.32 becomes cell (round(2.3), 0, round(17.32*0.1/0.866)) = (2, 0,
      // 2).
      return new Vector3(
        Mathf.Round(position.x*0.1f), 
        0,
        Mathf.Round(position.z*0.1f/_zConst)
      );
    }

    public void AddHole(Vector3 pos) {
      List<Vector3> updatedChunks = new List<Vector3>();

      foreach (KeyValuePair<Vector3, TerrainChunk> keyvalue in _chunks) {
        if(Vector3.Distance(keyvalue.Value.transform.position, pos) < _holesMaxDistance) {
          keyvalue.Value.AddHole(pos);
          keyvalue.Value.UpdateMesh();
          // Stores the hole under each touched chunk's cell so that SearchHoles reapplies it when
          // that cell is rebuilt.
          updatedChunks.Add(GetNormalizedPosition(keyvalue.Value.transform.position));
        }
      }

      foreach (Vector3 newPos in updatedChunks) {
        if(!_holes.ContainsKey(newPos)) {
          _holes.Add(newPos, new List<Vector3>());
        }
        _holes[newPos].Add(pos);
      }
    }

    /// <summary>
    /// Pools chunks more than _size cells from the player and takes back any that come within range
    /// again, then refills the grid once the player's cell changes.
    /// </summary>
    void Update() {
      Vector3 normalizedPlayerPosition = GetNormalizedPlayerPosition();

      List<TerrainChunk> unpooledTerrainChunks = new List<TerrainChunk>();
      List<TerrainChunk> pooledTerrainChunks = new List<TerrainChunk>();
      foreach (KeyValuePair<Vector3, TerrainChunk> item in _chunks) {
        TerrainChunk terrainChunk = item.Value;
        float distance = Vector3.Distance(GetNormalizedPosition(terrainChunk.transform.position), normalizedPlayerPosition);
        bool inPool = _pool.Contains(terrainChunk);
        if(!inPool && distance > _size) {
          _pool.Add(terrainChunk);
          pooledTerrainChunks.Add(terrainChunk);
        } else if(inPool && distance < _size) {
          _pool.Remove(terrainChunk);
          unpooledTerrainChunks.Add(terrainChunk);
        }
      }

      // Removal and re-adding wait until after the loop, because changing a Dictionary during
      // foreach throws.
      foreach (TerrainChunk tc in pooledTerrainChunks) {
        Vector3 pos = GetNormalizedPosition(tc.transform.position);
        _chunks.Remove(pos);
      }

      foreach (TerrainChunk tc in unpooledTerrainChunks) {
        Vector3 pos = GetNormalizedPosition(tc.transform.position);
        _chunks.Add(pos, tc);
      }

      // Only a change of grid cell triggers the refill; movement within a cell does not.
      if(Vector3.Distance(_lastPos, normalizedPlayerPosition) > 0.1f) {
        _lastPos = normalizedPlayerPosition;
        InstantiateChunks(false);
      }
    }
  }
}
