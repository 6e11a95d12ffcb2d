/*
 * Hangar target that, when bombed, marks itself destroyed, starts its emitter, reports to the
 * network component and hides its parent 30 seconds later through Killed. Restart reverses this.
 * OnEnable hides the parent at once when the hangar is already destroyed or the session state says
 * it should be gone. Reports and room lookups use the parent object's name.
 */
using UnityEngine;

public class HangarCollider : MonoBehaviour,Colisionable {

	private NetworkAirplane network;

	private MovingAirplane airplane;
	public bool destroyed;
    public ParticleEmitter emitter;
	// Use this for initialization
	void Start () {
		GameObject airplaneObject = GameObject.Find("airplane");
		if (airplaneObject != null)
		{
			airplane = (MovingAirplane)airplaneObject.GetComponent(typeof(MovingAirplane));
			network = (NetworkAirplane)airplaneObject.GetComponent(typeof(NetworkAirplane));
		}
		destroyed=false;
		
	}

	
	public void gotHit(float power)
	{}

	public string getName()
	{
		return null;
	}

	public string getId()
	{
		return null;
	}
	/// <summary>
	/// Also reached through Invoke by name from gotBombed, so renaming it breaks the delayed call.
	/// </summary>
	public void Killed()
    {
		destroyed=true;
		if (airplane != null)
		{
			airplane.RemoveDistanceObject(gameObject);
		}
        if (emitter != null)
        {
            emitter.emit = false;
        }
		this.transform.parent.gameObject.SetActive(false);
}

    public void Restart()
    {
        if (destroyed == false)
        {
            return;
        }
        destroyed = false;
        CancelInvoke("Killed");
        if (emitter != null)
        {
            emitter.emit = false;
        }
        this.transform.parent.gameObject.SetActive(true);
    }
	public void gotBombed(string byWho,float damage)
	{ 
		SmartFoxManager.Log("hangar"+transform.parent.gameObject.name+" bombed:"+destroyed+" by:"+byWho);
		// The destroyed flag makes bombing one-shot; the parent stays visible with the emitter
		// running for 30 seconds, and Restart cancels the pending Killed.
		if (destroyed==true)
		{
			return;
		}
		destroyed=true;
        if (emitter != null)
        {
            emitter.emit = true;
        }

		if (network != null)
		{
			network.GotBombed(transform.parent.gameObject.name,byWho,damage);
		}
		Invoke("Killed",30);

    }

    public void OnEnable()
    {
        bool exists = GameObject.Find("BaseGame") != null;
        if (exists)
        {
            // Hides when destroyed, when hangars are off, or when connected and either zepBegins
            // is set and the parent name starts with hf, or flagBegins is set, or the room
            // variable named after the parent parses to 0. Because of short-circuiting, that
            // variable is read only when flagBegins is -1.
            if (destroyed == true || SmartFoxManager.hangarsEnabled == false || (SmartFoxManager.IsConnected() && ((SmartFoxManager.zepBegins != -1 && transform.parent.gameObject.name.StartsWith("hf")) || (SmartFoxManager.flagBegins != -1 || int.Parse(((Sfs2X.Entities.Variables.UserVariable)SmartFoxManager.room.GetVariable(transform.parent.gameObject.name)).GetStringValue())==0))))
            {
                destroyed = true;
                this.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    public void gotHit(float power, string where)
    {
        
    }
}
