/*
 * Loads a heavy child object some seconds after this object is enabled, and lets it go when the
 * object is disabled. The child comes from treesPrefab when that is set, and otherwise from the
 * game manager's cache under treesPath. It is parented here at unit local scale.
 */
using UnityEngine;

public class MemoryLoader : MonoBehaviour {
	public GameObject treesPrefab;
	public string treesPath;
	GameObject loadedObject;
	public float load=5;
	public bool ignoreMemoryRequirement;
	public bool destroyOnHide = true;
	void OnEnable(){
		Debug.Log("enabling gameobject:"+gameObject.name);
		// While a loaded child is still held, enabling again does not load a second copy.
		if(loadedObject!=null)return;
		SmartFoxManager.DisplayMemoryUsage("SystemMemory:");
		Invoke("LoadTree",load);
		
	}
	public void LoadTree(){
		SmartFoxManager.Log("i'm going to try to load"+gameObject.name);
		GameObject obj=null;
		if(treesPrefab!=null){
			obj=(GameObject)ObjectInstantiator.Instantiate(treesPrefab, transform.position, transform.rotation);
		}else{
			obj=(GameObject)ObjectInstantiator.Instantiate(GameManager.Instance().LoadFromCache(treesPath), transform.position, transform.rotation);
		}
		obj.transform.parent=transform;
		obj.transform.localScale=Vector3.one;
		SmartFoxManager.DisplayMemoryUsage("Loading gameobject:"+obj.name);
		obj.SetActive(true);
		loadedObject=obj;
	}
	public void OnDisable(){
		if(destroyOnHide){
			Debug.Log("destroying:"+gameObject.name);
			// Destroyed half a second later. The reference goes at once, so a later enable loads it
			// again.
			Destroy(loadedObject,0.5f);
			loadedObject=null;
		}
	}
}
