using UnityEngine;

/// <summary>
/// CustomHudManager.
/// </summary>
public class CustomHudManager : MonoBehaviour
{

	public GameObject coins;

	public GameObject carriersHuds;

	public GameObject notForOuya;

	public PersonHudManager personHud;

	public HudManager airplaneHud;

	public TankHudManager tankHud;

	public enum HudTypeEnum {
		airplaneHud,
		parachuterHud,
		fpsHud,
		tankHud
	}

    /// <summary>
    /// Gets the map on the bottom left.
    /// </summary>
    /// <value>The map.</value>
    public PackedSprite map
    {
        // Parachuter and FPS share personHud; anything that is neither those nor airplaneHud falls
        // to tankHud.
        get
        {
            if (hudType == HudTypeEnum.parachuterHud || hudType == HudTypeEnum.fpsHud)
            {
                return personHud.map;
            }

            else if (hudType == HudTypeEnum.airplaneHud)
            {
                
                return airplaneHud.map;
            }

            else
            {
                return tankHud.map;
            }
        }
    }

	/// <summary>
	/// Starts as airplaneHud, the first enum value, so setting HudType to airplaneHud first returns
	/// early and does not run InitHud.
	/// </summary>
	private HudTypeEnum hudType;


	public void Start() {

		// notForOuya is hidden on Oculus or TV input.
		if (InputManager.isOculus || InputManager.isTV) {
            notForOuya.SetActiveRecursively (false);
        }

        // Coins show only in multiplayer.
        if (!SmartFoxManager.IsMultiplayer) {
            coins.SetActiveRecursively (false);
        } else {
            coins.SetActiveRecursively (true);
		}
	}

	// This getter and setter may be a bit hard to understand, so here is how it roughly works:
	// The setter for HudType is called when you use the following sentence: Hud.HudType = enumValue;
	// Where "enumValue" is any of the enums HudTypeEnum. Ex. Hud.HudType = CustomHudManager.HudTypeEnum.parachuterHud;
	// Then the setter is called with the enum value. Ex. HudType = parachuterHud;
	public HudTypeEnum HudType {
		// The getter is called when we get the value of HudType.
		get {
			// In this case only returns hudType variable.
			return hudType;
		}

		// The setter is called when we set the vlaue of HudType.
		set {
			// Setting the same type again does nothing, so the HUD init is not rerun.
			if(hudType == value){ return;}
			if(value == HudTypeEnum.parachuterHud){

				airplaneHud.gameObject.SetActive(false);
				tankHud.gameObject.SetActive(false);

				// On Oculus the person HUD stays hidden and initHud is skipped.
				if(InputManager.isOculus )
				{ 
					personHud.gameObject.SetActive(false);
				}
				else 
				{
					personHud.gameObject.SetActive(true);
					personHud.initHud();
				}
			}

			else if(value == HudTypeEnum.fpsHud){
				// Coming from parachuter, the person HUD is already the active one, so only
				// initHud runs again.
				if(hudType != HudTypeEnum.parachuterHud)
				{
					airplaneHud.gameObject.SetActive(false);
					tankHud.gameObject.SetActive(false);

					if(InputManager.isOculus )
					{
						
						personHud.gameObject.SetActive(false);
					}
					else 
					{
						personHud.gameObject.SetActive(true);
					}
				}
				
				if(!InputManager.isOculus )
				{
					personHud.initHud();
				}
			}

			else if(value == HudTypeEnum.airplaneHud){
				// Change the specific hud.
				personHud.gameObject.SetActive(false);
				tankHud.gameObject.SetActive(false);
				airplaneHud.gameObject.SetActive(true);
				airplaneHud.InitHud();

			}

			else if(value == HudTypeEnum.tankHud){
				personHud.gameObject.SetActive(false);
				airplaneHud.gameObject.SetActive(false);
				if(InputManager.isOculus )
				{
					tankHud.gameObject.SetActive(false);
				}
				else 
				{
					tankHud.gameObject.SetActive(true);
					tankHud.InitHud();
				}
			}

			// Updated last, so the branches above still compare against the previous type.
			hudType = value;
		}
	}



	/// <summary>
	/// Routes to whichever HUD matches the current type.
	/// </summary>
	public void setCloseUp(bool isCloseUp){
        if (hudType == HudTypeEnum.parachuterHud || hudType == HudTypeEnum.fpsHud) {
            personHud.setCloseUp(isCloseUp);
        } else if (hudType == HudTypeEnum.airplaneHud) {
            airplaneHud.setCloseUp(isCloseUp);
        } else if (hudType == HudTypeEnum.tankHud) {
            tankHud.setCloseUp(isCloseUp);
        }
	}


    public void setTransparent(bool transparent)
    {
        if (hudType == HudTypeEnum.parachuterHud || hudType == HudTypeEnum.fpsHud)
        {
            personHud.setTransparent(transparent);
        }
        else if (hudType == HudTypeEnum.airplaneHud)
        {
            airplaneHud.setTransparent(transparent);
        }
        else if (hudType == HudTypeEnum.tankHud)
        {
            tankHud.setTransparent(transparent);
        }
    }

	public bool isAirplaneCockpit(){ return hudType == HudTypeEnum.airplaneHud;}
	public bool isTankView(){return hudType == HudTypeEnum.tankHud; }
	/// <summary>
	/// True for both parachuter and FPS, which share personHud.
	/// </summary>
	public bool isPersonView(){ return hudType == HudTypeEnum.parachuterHud || hudType == HudTypeEnum.fpsHud; }
	public bool isFPSView(){ return hudType == HudTypeEnum.fpsHud; }
	public bool isParachuterView(){ return hudType == HudTypeEnum.parachuterHud; }

}
