// Object pool stand-in: our own pool behind the extension methods the game calls (CreatePool, Spawn, Recycle, RecycleAll, GetPooled).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PathologicalGames
{
    /// <summary>The pools, one per prefab: inactive clones waiting to be spawned, and the clones now out.</summary>
    public static class PoolManager
    {
        public class Pool
        {
            public GameObject prefab;
            public readonly List<GameObject> pooled = new List<GameObject>();
            public readonly HashSet<GameObject> spawned = new HashSet<GameObject>();
        }

        static readonly Dictionary<GameObject, Pool> byPrefab = new Dictionary<GameObject, Pool>();
        static readonly Dictionary<GameObject, Pool> owner = new Dictionary<GameObject, Pool>();

        static PoolManager() => EngineLoop.OnReset += () => { byPrefab.Clear(); owner.Clear(); };

        public static Pool Get(GameObject prefab, int initialSize = 0)
        {
            if (!byPrefab.TryGetValue(prefab, out var pool)) byPrefab[prefab] = pool = new Pool { prefab = prefab };
            while (pool.pooled.Count < initialSize) pool.pooled.Add(NewClone(pool));
            return pool;
        }

        static GameObject NewClone(Pool pool)
        {
            var clone = Object.Instantiate(pool.prefab);
            clone.SetActive(false);
            owner[clone] = pool;
            return clone;
        }

        /// <summary>Takes a pooled clone (or a new one), places it under parent like the prefab, and activates it.</summary>
        public static GameObject Spawn(GameObject prefab, Transform parent)
        {
            var pool = Get(prefab);
            pool.pooled.RemoveAll(g => g == null);   // the game may destroy pooled clones itself
            GameObject go;
            if (pool.pooled.Count > 0) { go = pool.pooled[pool.pooled.Count - 1]; pool.pooled.RemoveAt(pool.pooled.Count - 1); }
            else go = NewClone(pool);
            pool.spawned.Add(go);
            var t = go.transform;
            t.SetParent(parent, false);
            t.localPosition = prefab.transform.localPosition;
            t.localRotation = prefab.transform.localRotation;
            go.SetActive(true);
            return go;
        }

        /// <summary>Returns a spawned clone to its pool (deactivated, unparented); an object from no pool is destroyed.</summary>
        public static void Recycle(GameObject go)
        {
            if (go == null) return;
            if (!owner.TryGetValue(go, out var pool)) { Object.Destroy(go); return; }
            if (!pool.spawned.Remove(go)) return;   // already in the pool
            go.SetActive(false);
            go.transform.SetParent(null, false);
            pool.pooled.Add(go);
        }

        public static void RecycleAll(GameObject prefab)
        {
            if (byPrefab.TryGetValue(prefab, out var pool))
                foreach (var go in pool.spawned.ToList())
                    if (go == null) pool.spawned.Remove(go); else Recycle(go);
        }
    }
}

public static class ObjectPoolExtensions
{
    public static void CreatePool(this GameObject prefab, int initialSize) => PathologicalGames.PoolManager.Get(prefab, initialSize);
    public static void CreatePool<T>(this T prefab, int initialSize) where T : Component => PathologicalGames.PoolManager.Get(prefab.gameObject, initialSize);

    public static GameObject Spawn(this GameObject prefab, Transform parent = null) => PathologicalGames.PoolManager.Spawn(prefab, parent);
    public static T Spawn<T>(this T prefab, Transform parent = null) where T : Component
        => PathologicalGames.PoolManager.Spawn(prefab.gameObject, parent).GetComponent<T>();

    public static void Recycle(this GameObject obj) => PathologicalGames.PoolManager.Recycle(obj);
    public static void Recycle<T>(this T obj) where T : Component => PathologicalGames.PoolManager.Recycle(obj.gameObject);

    public static void RecycleAll<T>(this T prefab) where T : Component => PathologicalGames.PoolManager.RecycleAll(prefab.gameObject);

    /// <summary>The clones of this prefab now waiting in its pool.</summary>
    public static List<T> GetPooled<T>(this T prefab) where T : Component
        => PathologicalGames.PoolManager.Get(prefab.gameObject).pooled.Where(g => g != null).Select(g => g.GetComponent<T>()).ToList();
}
