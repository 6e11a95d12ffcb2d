/*
 * Instantiates treesPrefab as a child load seconds after enable and keeps a per-name record of
 * destroyed hangars that outlives the loaded object. Each load reconciles the record with the
 * fresh colliders. On disable, the record is refreshed from the colliders before the object is
 * destroyed, so destruction survives hiding and reloading.
 */
using UnityEngine;
using System.Collections.Generic;

public class HangarStatus : MonoBehaviour {

	public bool ignoreMemoryRequirement;
	/// <summary>
	/// Keyed by the collider's parent name; once an entry is true it stays true.
	/// </summary>
	private Dictionary<string, bool> hangars=new Dictionary<string, bool> ();
	private Dictionary<string, HangarCollider> hangarColliders=new Dictionary<string, HangarCollider> ();
	
	public GameObject treesPrefab;
	private GameObject loadedObject;
	public bool destroyOnHide=true;
	public float load=5;
	void OnEnable()
	{
        Debug.Log("enabling gameobject:" + gameObject.name);
        // With destroyOnHide false the loaded object survives disable, so re-enabling skips the
        // reload.
        if (loadedObject != null)
        {
            return;
        }
		SmartFoxManager.DisplayMemoryUsage("SystemMemory:");
		Invoke("LoadTree",load);
	}

	public void LoadTree()
	{
		SmartFoxManager.Log("i'm going to try to load"+gameObject.name);
		GameObject top = (GameObject)ObjectInstantiator.Instantiate(treesPrefab,transform.position,transform.rotation);
		top.transform.parent=transform;
		top.transform.localScale=Vector3.one;
		SmartFoxManager.DisplayMemoryUsage("Loading gameobject:"+top.name);
		top.SetActive (true);
		loadedObject = top;
		HangarCollider[] hfs=top.GetComponentsInChildren<HangarCollider>(true);
		foreach(HangarCollider hf in hfs)
		{
			hangarColliders[hf.transform.parent.name]=hf;
			// For a name seen before, a collider already destroyed records true, and a fresh one
			// whose name was recorded as destroyed is killed, which hides its parent. New names
			// take the collider's own state.
			if (hangars.ContainsKey(hf.transform.parent.name))
			{
				if(hf.destroyed)
				{
					hangars[hf.transform.parent.name]=hf.destroyed;
				}
				else if (hangars[hf.transform.parent.name]== true)
				{
					hf.Killed();
				}
			}
			else{
				hangars[hf.transform.parent.name]=hf.destroyed;
			}
		}
		
	}
    public bool IsAirportDestroyed()
    {
        // True only for exactly eight destroyed colliders.
        return CountUnderAttack() == 8;
    }
    /// <summary>
    /// Counts destroyed colliders that still exist and writes true into the record for each one.
    /// </summary>
    public int CountUnderAttack()
    {
		int a=0;
		foreach(HangarCollider hf in hangarColliders.Values)
		{
            if (hf != null)
            {

                if (hf.destroyed == true)
                {
                    hangars[hf.transform.parent.name] = true;
                    a++;
                }
            }
		}
		return a;
		
	}

	/// <summary>
	/// The dictionary of destroyed states is kept, with the states stored first, so a reload
	/// restores them; only the collider references and the loaded object go.
	/// </summary>
	public void OnDisable()
	{
		if (destroyOnHide)
		{
			CountUnderAttack();
			hangarColliders.Clear();
            Debug.Log("destroying:" + gameObject.name);
			// Destruction waits 0.5 s; loadedObject is cleared now so the next enable loads again.
			GameObject.Destroy(loadedObject,0.5f);
			loadedObject = null;
		}
	}

	
}
