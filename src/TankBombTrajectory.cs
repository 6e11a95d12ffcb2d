/*
 * Drives a fired shell or bomb. Each frame it casts a ray up to 30 units along the rigidbody's
 * velocity, and a ray hit or a trigger contact starts a blast at that point. The blast gathers
 * every collider within 7 times damage units. Hits on the local player go to the camera holder's
 * SetScreen, and hits on Colisionable objects go through gotBombed; while a SmartFox connection is
 * up, ids that NetworkAirplane reports as immune are skipped. Once anything counts as hit, the
 * bomb disarms, tells its BombCamera, spawns the explosion and destroys itself. TankGun sets
 * playerId, damage and ignoreCollision before launch.
 */
using UnityEngine;
using System.Collections.Generic;

public class TankBombTrajectory : MonoBehaviour
{
    /// <summary>
    /// Found on the object named airplane in Awake and used only for the immunity checks made while
    /// connected.
    /// </summary>
    private NetworkAirplane network;
    public GameObject explosion;
    public SetScreen mycamara;
    /// <summary>
    /// Scales the blast radius as well as the damage passed to each gotBombed: damage 1 gives a
    /// 7-unit sphere, and damage 2 gives 14 units.
    /// </summary>
    public float damage=1f;
    /// <summary>
    /// Tag to leave alone: ray hits on it are skipped, and in the blast both that tag and carrier
    /// tags are skipped whenever this is set.
    /// </summary>
    public string ignoreCollision;
    public string playerId;
    public BombCamera bombCamera;
    /// <summary>
    /// Gate for Update and OnTriggerEnter, cleared on explosion so the blast cannot run again
    /// before Destroy takes effect at the end of the frame.
    /// </summary>
    public bool bombEnabled = true;

    void Awake()
    {
        mycamara = GameObject.Find("cameraHolder").GetComponent<SetScreen>();
        network = (NetworkAirplane)GameObject.Find("airplane").GetComponent(typeof(NetworkAirplane));
        // Fills playerId from the connected SmartFox user only when the spawner left it blank or
        // whitespace.
        if ((playerId == null || playerId.Trim() == string.Empty) &&
            SmartFoxManager.IsInitialized() && SmartFoxManager.Connection.IsConnected)
        {
            playerId = "" + SmartFoxManager.Connection.MySelf.Id;
        }
    }

    /// <summary>
    /// Reparents the bomb under BaseGame and hands it to a camera that follows it; the same camera
    /// is told when it explodes or is destroyed.
    /// </summary>
    public void ResetBomb(BombCamera bombCamera)
    {
        if (string.IsNullOrEmpty(playerId) && SmartFoxManager.IsInitialized() && SmartFoxManager.Connection.IsConnected)
        {
            playerId = "" + SmartFoxManager.Connection.MySelf.Id;
        }
        this.bombCamera = bombCamera;
        transform.parent = GameObject.Find("BaseGame").transform;
        bombCamera.FollowBomb(this);
    }

    void OnDestroy()
    {
        // Also runs when the bomb is removed without exploding, such as by TankGun's timed
        // Destroy; after an explosion the camera gets Exploded here a second time, because
        // bombCamera is kept.
        if (bombCamera != null)
        {
            bombCamera.Exploded(this);
        }
    }
    private void reactCollision(Vector3 pos)
    {
        // Set on terrain, on a non-bridge building, on the local player or on any Colisionable
        // reached; without it the bomb keeps flying.
        bool explode = false;

        Collider[] c = Physics.OverlapSphere(pos, 7f * damage);
        // While connected, only the first carrier-tagged Colisionable in this blast takes damage,
        // even when several distinct carriers are in range.
        bool carrierHit = false;
        // A body whose parts overlap the blast is bombed once.
        List<Colisionable> bombed = new List<Colisionable>();
        for (int i=0;i<c.Length;i++)
        {
            Collider cc=c[i];
            if (cc == null || cc.gameObject == gameObject) continue;
            Rigidbody body = cc.attachedRigidbody;
            GameObject go = cc.gameObject;
            string tag = go.tag;
            if (tag == "terrain" || tag == "building")
            {
                // Bridge parts fall through so that they can be damaged as Colisionable objects;
                // terrain and building colliders must have a parent transform here.
                if (!go.transform.parent.name.StartsWith("bridge"))
                {
                    explode = true;
                    continue;
                }
            }
            // The local player's own parts, tagged by DisplayAirplane: damage goes through
            // SetScreen with the blast point, and offline there is no immunity check.
            if (tag == "myself")
            {

                if (SmartFoxManager.IsInitialized() && SmartFoxManager.Connection.IsConnected)
                {
                    if (!network.IsImmune("" + SmartFoxManager.Connection.MySelf.Id))
                    {
                        if (mycamara == null)
                        {
                            mycamara = GameObject.Find("cameraHolder").GetComponent<SetScreen>(); ;
                        }
                        mycamara.gotBombed(pos, playerId);
                    }
                }
                else
                {
                    if (mycamara == null)
                    {
                        mycamara = GameObject.Find("cameraHolder").GetComponent<SetScreen>(); ;
                    }
                    mycamara.gotBombed(pos, playerId);
                }
                explode = true;
            }
            else
            {
                if (ignoreCollision == null || ignoreCollision == "" || (!go.tag.StartsWith("carrier") && ignoreCollision != go.tag))
                {
                    Colisionable colisionable = null;

                    // Aircraft-part and carrier colliders are resolved through their rigidbody.
                    if (body != null &&
                        (go.name == "engine"
                        || go.name.StartsWith("wing")
                        || go.name == "chasis"
                        || go.name == "tail"
                        || go.name == "canope"
                        || go.name.StartsWith("preParachuter")
                        || tag.StartsWith("carrier"))
                        )
                    {
                        colisionable = (Colisionable)body.gameObject.GetComponent(typeof(Colisionable));
                        if (colisionable != null && !bombed.Contains(colisionable))
                        {
                            bombed.Add(colisionable);
                            if (SmartFoxManager.IsInitialized() && SmartFoxManager.Connection.IsConnected)
                            {
                                if (!network.IsImmune(colisionable.getId()))
                                {
                                    if (tag.StartsWith("carrier"))
                                    {
                                        if (!carrierHit)
                                        {
                                            colisionable.gotBombed(playerId, damage);
                                        }
                                        carrierHit = true;
                                    }
                                    else
                                    {
                                        colisionable.gotBombed(playerId, damage);
                                    }
                                }
                            }
                            else
                            {
                                colisionable.gotBombed(playerId, damage);
                            }


                            explode = true;
                        }
                    }
                    else
                    {
                        // Other objects need Colisionable on the collider's own object; with no
                        // dedupe here, an object with several colliders in range is bombed once
                        // per collider.
                        colisionable = (Colisionable)go.GetComponent(typeof(Colisionable));
                        if (colisionable != null)
                        {
                            if (SmartFoxManager.IsInitialized() && SmartFoxManager.Connection.IsConnected)
                            {
                                if (!network.IsImmune(colisionable.getId()))
                                {

                                    colisionable.gotBombed(playerId, damage);
                                }
                            }
                            else
                            {
                                colisionable.gotBombed(playerId, damage);
                            }

                            explode = true;
                        }
                    }
                }
            }
            // explode stays true for the rest of the loop, so after the first hit every later
            // rigidbody also gets the impulse, except enemy-tagged ones.
            if (explode && body != null && tag != "enemy")
            {
                body.AddExplosionForce(5f, pos, 10f, 2f, ForceMode.Impulse);
            }
        }
        if (explode)
        {
            bombEnabled = false;
            if (bombCamera != null)
            {
                bombCamera.Exploded(this);
            }
            GameObject se = (GameObject)ObjectInstantiator.Instantiate(explosion, pos, Quaternion.identity);
            // The explosion sound plays only while FX audio is on.
            if (SmartFoxManager.Instance.listenFX)
            {
                se.GetComponent<AudioSource>().Play();
            }
            Destroy(gameObject);
        }

    }

    void Update() {
        if (!bombEnabled) return;
        RaycastHit hit;
        // The blast point is the ray hit, which can be up to 30 units ahead of the bomb.
        if (Physics.Raycast(transform.position, GetComponent<Rigidbody>().velocity, out hit, 30))
        {
            if (ignoreCollision==null || (ignoreCollision!=hit.collider.gameObject.tag))
            {
                reactCollision(hit.point);
            }
        }
    }
	
    /// <summary>
    /// The blast is centred on the bomb itself whatever was touched; ignoreCollision applies only
    /// inside the blast loop.
    /// </summary>
    void OnTriggerEnter(Collider col)
    {
        if (!bombEnabled) return;
        reactCollision(transform.position);
    }


}
