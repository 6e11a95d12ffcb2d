/*
 * Holds one airplane's stats, paints, price and ownership for an airplane selection menu. In
 * multiplayer (a menu is given and it is not single-player), the constructor reads paints and
 * characteristics from SmartFoxManager's shared server lists, so those lists must be filled before
 * construction. In that case the stat arguments are ignored. In single-player, or with a null
 * menu, the given stats become both current and max values and the plane counts as bought.
 * UpdateCharacteristics can be called again later to refresh the stats and the savings label from
 * the same lists.
 */
using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

public class AirplaneInfo
{
	
	private IAirplaneSelection menu;
	
	public AirplaneInfo(IAirplaneSelection menu, int indexArray, int idaviones, string name, string type, int speed, int agilidad, int armament, int bomb, int fuel)
	{
		this.menu = menu;
		this.indexArray = indexArray;
		this.idaviones = idaviones;
		
		paints = new List<PaintInfo>();
		if(menu != null && !menu.IsSinglePlayer) {
			// Keeps only the paint entries whose idavion matches this plane's id; with no match,
			// paints stays empty.
			for (int i=0; i< SmartFoxManager.airplanePaints.Count; i++) {
				ISFSObject sfsObject = SmartFoxManager.airplanePaints.GetSFSObject(i);
				if(sfsObject.GetInt("idavion") == this.idaviones) {
					paints.Add(new PaintInfo(sfsObject));	
				}
			}			
			
			// index must be set before UpdateCharacteristics, which reads the characteristics
			// entry at that position; idaviones is then re-read from that entry.
			this.index = SmartFoxManager.findAirplaneIndex(idaviones);
			UpdateCharacteristics();
			this.idaviones = characteristics.GetInt("idaviones");
			minRank = characteristics.GetInt("minRankId");
			price = characteristics.GetInt("price");
			this.name = name;
			this.type = type;
		} else {
			bought = true;
			this.name = name;
			this.speed = maxSpeed = speed;
			this.agilidad = maxAgilidad = agilidad;
			this.armament = maxArmament = armament;
			this.bomb = maxBomb = bomb;
			this.fuel = maxFuel = fuel;
			this.type = type;
		}
	}

	/// <summary>
	/// Linear search that returns null when no paint has that id, so callers must check the result.
	/// </summary>
	public PaintInfo getFromPaintId(int paintid)
	{
		foreach (var p in paints) {
			if(p.idPaint == paintid) {
				return p;
			}
		}
		return null;
	}
	
	public void UpdateCharacteristics()
	{
		// Does nothing in single-player or without a menu, which keeps the values set by the
		// constructor.
		if(menu != null && !menu.IsSinglePlayer) {
			pendingUpgrade = false;
			characteristics = SmartFoxManager.airplaneCharacteristics.GetSFSObject(index);
			speed = characteristics.GetInt("speed");
			maxSpeed = characteristics.GetInt("maxspeed");
			agilidad = characteristics.GetInt("man");
			maxAgilidad = characteristics.GetInt("maxman");
			armament = characteristics.GetInt("arm");
			maxArmament = characteristics.GetInt("maxarm");
			bomb = characteristics.GetInt("bomb");
			maxBomb = characteristics.GetInt("maxbomb");
			fuel = characteristics.GetInt("fuel");
			maxFuel = characteristics.GetInt("maxfuel");
			// An airplaneBought entry of -1 marks the plane at this index as not bought.
			bought = SmartFoxManager.airplaneBought[index] != -1;
			// "#,0" adds thousand separators, e.g. 12345 becomes "12,345"; zero gives "0".
			menu.YouHaveLb.Text = SmartFoxManager.Instance.savings.ToString("#,0");
		}
	}
	
	public int indexArray;
	//
	// Articulos
	//
	
	public ISFSObject characteristics;
	public List<PaintInfo> paints;
	
	//
	// Datos del avion
	//
	public int minRank;
	public string name;
	
	
	public int speed;
	public int maxSpeed;
	public int agilidad;
	public int maxAgilidad;
	public int armament;
	public int maxArmament;
	public int bomb;
	public int maxBomb;
	public int fuel;
	public int maxFuel;
	
	
	public string type;
	public int price;
	public int index;
	public bool bought;
	public bool pendingPurchase;
	public bool pendingUpgrade;
	public int idaviones;
}
