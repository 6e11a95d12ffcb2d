/*
 * Attaches the player's airplane to a carrier while it rests on deck, so it rides along with the
 * carrier's movement. A landing is detected in two ways: by a collision with the airplane, or in
 * FixedUpdate when the grounded airplane's ground hit is this object. LockPosition then reparents
 * the airplane under the carrier's parent and the camera under the airplane, and UnlockPosition
 * moves both back under BaseGame. While landed in team mode, it sends a land request at most once
 * per movementRate seconds. Bomb and hit calls from Colisionable are forwarded to
 * CarrierMultiplayerMove.
 */
using UnityEngine;

public class CarrierMultiplayerParenting : MonoBehaviour, Colisionable {

    public bool speedTesting;
    public CarrierMultiplayerMove carrierMove;
    /// <summary>
    /// Seconds between land requests.
    /// </summary>
    private float movementRate = 1f; // the greater the slower
    
    private Transform airplane;
    private Transform baseGame;
    private Transform screen;
    
    /// <summary>
    /// Set by both collision and wheel landings, and cleared only by UnlockPosition.
    /// </summary>
    private bool landedInCarrier = false;
    /// <summary>
    /// Marks only the wheel landing, which FixedUpdate watches for takeoff.
    /// </summary>
    private bool landedOnWheels = false;
    
    private float nextMovement = 0.0f;

    public NetworkAirplane network;
    public MovingAirplane movingairplane;
    public SetScreen mycamera;

    /// <summary>
    /// Registers with the airplane for distance tracking and subscribes to non-carrier spawns,
    /// which unlock the airplane. OnDestroy removes the subscription.
    /// </summary>
    protected void Start()
    {
        if (!speedTesting)
        {
            GameObject go = GameObject.Find("airplane");
            mycamera = GameObject.Find("cameraHolder").GetComponent<SetScreen>();
            network = (NetworkAirplane)go.GetComponent(typeof(NetworkAirplane));
            movingairplane = (MovingAirplane)go.GetComponent(typeof(MovingAirplane));
            airplane = go.transform;
            baseGame = GameObject.Find("BaseGame").transform;
            screen = mycamera.transform;
            movingairplane.AddDistanceObject(this.gameObject);
            movingairplane.screenManager.airplayer.OnNonCarrierSpawn += OnNonCarrierSpawn;
            
            
            
        }
    }

    public void OnNonCarrierSpawn() {
        UnlockPosition();
    }

    void OnDestroy() {
        if (movingairplane != null) movingairplane.screenManager.airplayer.OnNonCarrierSpawn -= OnNonCarrierSpawn;
    }
    
    public void FixedUpdate() {
        if (!speedTesting) {
            if (landedInCarrier) {
                // A dead airplane only hides the countdown and sends no land request.
                if (movingairplane.isDead()) {
                    movingairplane.countDown.gameObject.SetActive(false);
                } else if (!SmartFoxManager.allVsAll && !SmartFoxManager.bombCarriers && Time.time > nextMovement && SmartFoxManager.IsConnected() && movingairplane.movingCharacter as MovingCharacterAirplane != null)
                {
                    
                    // Example: with movementRate 1, a landing at time 10.2 sends at once, and the
                    // next request goes no earlier than 11.2.
                    nextMovement = Time.time + movementRate;
                    Sfs2X.Entities.Data.ISFSObject dataObj = 
                        new Sfs2X.Entities.Data.SFSObject();
                    dataObj.PutInt("p", carrierMove.carrierId);
                    SmartFoxManager.Connection.Send(
                        new Sfs2X.Requests.ExtensionRequest("land", dataObj,
                                                            SmartFoxManager.room, true));
                }
                if (landedOnWheels && movingairplane.movingCharacter as MovingCharacterAirplane != null) {
                    MovingCharacterAirplane mca =
                        (MovingCharacterAirplane)movingairplane.movingCharacter;
                    // Leaving the ground after a wheel landing releases the airplane.
                    if (!mca.isAirplaneGrounded()) {
                        landedOnWheels = false;
                        UnlockPosition();
                    }
                }
            } else {
                if (movingairplane.movingCharacter as MovingCharacterAirplane != null) {
                    MovingCharacterAirplane mca =
                        (MovingCharacterAirplane)movingairplane.movingCharacter;
                    if (mca.isAirplaneGrounded() && mca.groundHit() == this.gameObject)
                    {
                        landedOnWheels = true;
                        LockPosition();
                    }
                }
            }

        }
    }
    /// <summary>
    /// Starts a 90 countdown only in team mode and only for a live airplane.
    /// network.carrierParented records which carrier is holding the airplane.
    /// </summary>
    public void LockPosition() {
        if (!movingairplane.isDead() && !SmartFoxManager.allVsAll && !SmartFoxManager.bombCarriers)
        {
            movingairplane.countDown.BeginCountDown(90);
        }
        landedInCarrier = true;
        airplane.transform.parent = transform.parent;
        screen.transform.parent = airplane;
        network.carrierParented = carrierMove.carrierId;
    }

    /// <summary>
    /// A carrierParented value of -1 means no carrier.
    /// </summary>
    public void UnlockPosition() {
        landedInCarrier = false;
        landedOnWheels = false;
        movingairplane.countDown.gameObject.SetActive(false);

        airplane.transform.parent = baseGame;
        screen.transform.parent = baseGame;
        network.carrierParented = -1;
    }
    
    public void OnCollisionEnter(Collision c) {
        if (movingairplane != null && c.gameObject.transform == airplane) {
            LockPosition();
        }
    }

    public void OnCollisionExit(Collision c) {
        Debug.LogError("collision exit:" + c.gameObject.name + " movingairplane:" + movingairplane);
        if (c.gameObject.transform == airplane) {
            UnlockPosition();
        }
    }

    public void gotHit(float power) {
        gotHit(power, null);
    }
    
    public void gotHit(float power, string where) {
        carrierMove.gotHit(power, where);
    }
        
    /// <summary>
    /// Passes this object's name instead of byWho, so the name reaching CarrierMultiplayerMove is
    /// never null.
    /// </summary>
    public void gotBombed(string byWho, float damage) {
        if (SmartFoxManager.bombCarriers) {
            carrierMove.gotBombed(gameObject.name, damage);
        }
    }
    
    public string getName() {
        return null;
    }

    public string getId() {
        return null;
    }

}
