/*
 * Shows one of four GameObjects to match a capacity level. Setting Capacity hides the other three
 * and shows the chosen one; Empty and any value outside the enum fall into the default case.
 */
using UnityEngine;

public class CapacityScript : MonoBehaviour {
	public enum CapacityEnum {Empty,Little,Half,Full}
	
	public GameObject empty,little,half,full;
	private CapacityEnum cap;
	
	public CapacityEnum Capacity{
		set{
			cap=value;
			switch(cap){
				case CapacityEnum.Little:{
					empty.SetActive(false);
					half.SetActive(false);
					full.SetActive(false);
					little.SetActive(true);
					break;
				}
				case CapacityEnum.Half:{
					empty.SetActive(false);
					little.SetActive(false);
					full.SetActive(false);
					half.SetActive(true);
					break;
				}
				case CapacityEnum.Full:{
					empty.SetActive(false);
					little.SetActive(false);
					half.SetActive(false);
					full.SetActive(true);
					break;
				}
				default:{
					little.SetActive(false);
					half.SetActive(false);
					full.SetActive(false);
					empty.SetActive(true);
					break;
				}
			}
		}
		get{return cap;}
	}
	/// <summary>
	/// Reapplies the stored value, Empty at first, so the objects match it each time this component
	/// is enabled.
	/// </summary>
	void OnEnable () {Capacity=Capacity;}
	
}
