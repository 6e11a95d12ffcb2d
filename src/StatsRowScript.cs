/*
 * Component holding a rank renderer and three text labels for a row.
 */
using UnityEngine;

public class StatsRowScript : MonoBehaviour {
	
	public Renderer rankRenderer;
	public SpriteText lbName;
	public SpriteText lbKills;
	public SpriteText lbFallen;	
}
