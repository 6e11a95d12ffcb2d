/*
 * Adds a trees prefab as a child of this object shortly after Awake, but only when trees are
 * enabled and terrain quality is not Super. It then unloads unused assets and forces a garbage
 * collection.
 */
using UnityEngine;
using System;

public class TreesLoader : MonoBehaviour
{
    public GameObject treesPrefab;
    /// <summary>
    /// The delay is static, so every instance waits the same one second.
    /// </summary>
    static float load = 1;
    void Awake()
    {
        SmartFoxManager.DisplayMemoryUsage("SystemMemory:");
		if(QualityManager.Instance.qualityLevel.trees && QualityManager.Instance.qualityLevel.terrain!=QualityManager.TerrainType.Super)
		{
        	Invoke("LoadTree", load);
		}
    }
    public void LoadTree()
    {
		SmartFoxManager.Log("i'm going to try to load" + gameObject.name);
		GameObject trees=(GameObject)ObjectInstantiator.Instantiate(treesPrefab, transform.position, transform.rotation);
		trees.transform.parent=this.transform;
		SmartFoxManager.DisplayMemoryUsage("Loading gameobject:"+trees.name);

        trees.SetActive(true);
        
        // Frees assets and memory right after each tree load.
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }
    
}
