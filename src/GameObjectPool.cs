/*
 * Pre-instantiates poolSize copies of poolGameObject far from the scene at Start and hands out
 * their transforms round robin. It does not track which copies are in use, so with 10 objects the
 * eleventh request returns the first one again.
 */
using UnityEngine;

public class GameObjectPool : MonoBehaviour {

    public GameObject poolGameObject;
    private Transform[] pool;
    private int poolIndex;
    public int poolSize = 10;
	void Start () {
        CreatePool();
	}

    public void  CreatePool()
    {
        Vector3 farAway = new Vector3(-9999, -9999, -9999);
        pool = new Transform[poolSize];
        poolIndex = 0;

        for (int i = 0; i < poolSize; i++)
        {
            GameObject pooled = ObjectInstantiator.Instantiate(poolGameObject, farAway, Quaternion.identity) as GameObject;
            pool[i] = pooled.transform;
        }
    }
    public Transform GetPoolObjectTransform()
    {
        // Wraps before reading, so the index stays within 0 to poolSize-1.
        if (poolIndex >= poolSize)
            poolIndex = 0;
        Transform pooled = pool[poolIndex];
        poolIndex++;
        return pooled;
    }
}
