using UnityEngine;

public class TankRotate : MonoBehaviour
{
    public Transform target;
    public Transform canon;
    public TankCollider tankc;
    public GunTrajectory bullet;
    bool crashed;

    public float timer = 10;
    private float nextFire;
    // Use this for initialization
    void Start()
    {
				target = GameObject.Find("airplane").transform;
    }

    // Update is called once per frame
    void Update()
    {
        if (crashed)
        {
            return;
        }

        // Once the tank is destroyed, Update returns before aiming or firing, that frame too.
        crashed = tankc.destroyed;
        if (crashed) return;

        // Aims at where the plane will be one second ahead: its position plus its velocity.
        Vector3 newTarget = target.position + target.GetComponent<Rigidbody>().velocity;
       
        float d = (newTarget- transform.position).magnitude;

        // Lerp clamps t to 0..1, so after the first second of play c is simply newTarget.
        Vector3 c = Vector3.Lerp(canon.forward * d, newTarget, Time.time);
       
      
        // The body turns only around the vertical axis, and the cannon takes the pitch.
        transform.LookAt(new Vector3(c.x,transform.position.y,c.z));
        canon.LookAt(c);

        if (Time.time > nextFire)
        {
            // The next shot comes 20 to 40 seconds later.
            nextFire = Time.time + Random.Range(20f, 40f);
            bullet.Fire(canon.position, canon.forward,-2049,1,1);
        }
    }
}
