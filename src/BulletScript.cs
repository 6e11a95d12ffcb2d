/*
 * Moves a bullet along a fixed direction each frame and resolves its impact by raycasting ahead of
 * it. SetInformation must be called right after spawning: it stores speed, direction, power, mask,
 * the SetScreen and the particle emitters, then casts once from the spawn point so a target
 * already in range is handled at once. Update then casts 50 units ahead every frame and steps the
 * bullet forward only while nothing is hit. Non-gun shots only place and emit the first impact
 * particle, while gun shots go through reactCollision, which plays effects and passes damage on by
 * tag and object name.
 */
using UnityEngine;

public class BulletScript:MonoBehaviour{
	private SetScreen mycamara;
	private ParticleEmitter[] hitParticles;
	private float speed;
	/// <summary>
	/// False selects the effects-only path that touches just hitParticles[0]; true runs
	/// reactCollision and deals damage.
	/// </summary>
	private bool gunTrajectory=true;
	private Vector3 dir;
	private int layermarkValue;
	private float timeToDestroy=0.5f;
	private int layermark{set{layermarkValue=value;}get{return layermarkValue;}}
	private float power=1f;
	void Update(){
		Vector3 startPos=transform.position;
		RaycastHit hit;
		if(!gunTrajectory){
			if(Physics.Raycast(startPos, dir, out hit, 50f, layermark)){
				if(hitParticles!=null){
					if(mycamara.hudManager.isTankView() || mycamara.hudManager.isFPSView()){
						if(hit.collider.gameObject.CompareTag("terrain") ||
							hit.collider.gameObject.CompareTag("building")){
							hitParticles[0].transform.position = hit.point;
							gameObject.transform.position=hit.point;
							hitParticles[0].Emit();
						}
					}
				}
				// The delayed destroy keeps the bullet alive for timeToDestroy seconds, whether or
				// not a particle was emitted.
				Destroy(gameObject, timeToDestroy);
			}else{
				// No hit within 50 units: advance by speed units per second, scaled by the frame
				// time.
				transform.position=startPos+(dir*speed*Time.deltaTime);
			}
		}else{
			// A mask of 0 matches no layer, so this case casts against the default layers instead.
			if(layermark==0){
				if(Physics.Raycast(startPos, dir, out hit, 50f)){
					reactCollision(hit, hit.collider.gameObject, hit.collider.attachedRigidbody);
					gameObject.transform.position=hit.point;
					Destroy(gameObject, timeToDestroy);
				}else{
					transform.position=startPos+(dir*speed*Time.deltaTime);
				}
			}else{
				if(Physics.Raycast(startPos, dir, out hit, 50f, layermark)){
					reactCollision(hit, hit.collider.gameObject, hit.collider.attachedRigidbody);
					gameObject.transform.position=hit.point;
					Destroy(gameObject, timeToDestroy);
				}else{
					transform.position=startPos+(dir*speed*Time.deltaTime);
				}
			}
		}
	}
	
	
	/// <summary>
	/// Dispatches on the hit object's tag; any tag outside the listed cases does nothing.
	/// </summary>
	private void reactCollision(RaycastHit hit,GameObject obj, Rigidbody rigid){
		switch(obj.tag){
			case "terrain":
			case "building":{
				if(hitParticles!=null){
					if(hitParticles.Length > 0){
						for(int i=0; i<hitParticles.Length; i++){
							hitParticles[i].transform.position = hit.point;
							hitParticles[i].Emit();
						}
					}
				}
				break;
			}
			// The "myself" tag sends the damage to the SetScreen rather than to a Colisionable.
			case "myself":{
				mycamara.gotHit(power);
				break;
			}
			case "enemy":
			case "Untagged":{
				if(hitParticles!=null && hitParticles.Length > 0){
					if(obj.name=="takeoff" ||
						 obj.name=="takeoffenemy"){
						for(int i=0; i<hitParticles.Length; i++){
							hitParticles[i].transform.position=hit.point;
							hitParticles[i].Emit();
						}
					}
				}
				Colisionable c=null;
				// For these parts the Colisionable is taken from the GameObject of the collider's
				// attached Rigidbody, so the collider needs one. These parts and the three names
				// below get the part-specific gotHit and then the generic gotHit(power) further
				// down as well.
				if(obj.name.StartsWith("wing") || 
					obj.name=="chasis" || 
					obj.name=="tail" ||
					obj.name=="canope" ||
					obj.name.StartsWith("preParachuter")
				){
					c=(Colisionable)rigid.gameObject.GetComponent(typeof(Colisionable));
					if(c!=null){((Colisionable)c).gotHit(power,obj.name);}
				}else{
					if(obj.name=="Fan" ||
						obj.name=="L9-zepp" ||
						obj.name=="FanTwo"){
						c=(Colisionable)obj.GetComponent(typeof(Colisionable));
						if(c!=null){((Colisionable)c).gotHit(power,obj.name);}
					}else{
						// Any other enemy or untagged object only receives the generic
						// gotHit(power).
						c=(Colisionable)obj.GetComponent(typeof(Colisionable));
					}
				}
				if(c!=null){((Colisionable)c).gotHit(power);}
				break;
			}
		}
	}

	
	public void SetInformation(	bool gunTrajectory,Vector3 startPos, float power,
								int layermask,SetScreen mycamara,ParticleEmitter[] hitParticles,
								Vector3 dir, float speed,int layer){
		this.gunTrajectory=gunTrajectory;
		
		this.power=power;
		layermark=layermask;
		this.mycamara=mycamara;
		this.hitParticles=hitParticles;
		this.dir=dir;
		this.speed=speed;
		RaycastHit hit;
		// The spawn check casts from startPos, not transform.position; a hit destroys the bullet
		// now, otherwise it expires after at most 3 seconds.
		if(!this.gunTrajectory){
			if(Physics.Raycast(startPos, dir, out hit, 50f, layermask)){
				if(hitParticles!=null){
					if(mycamara.hudManager.isTankView() || mycamara.hudManager.isFPSView()){
						if(hit.collider.gameObject.CompareTag("terrain") ||
							hit.collider.gameObject.CompareTag("building")){
							hitParticles[0].transform.position=hit.point;
							hitParticles[0].Emit();
						}
					}
				}
				Destroy(gameObject);
			}else{
				Destroy(gameObject, 3f);
			}
		}else{
			// Gun shots reach 100 units and use the separate layer argument instead of layermask.
			if(Physics.Raycast(startPos, dir, out hit, 100f, layer)){
				reactCollision(hit, hit.collider.gameObject, hit.collider.attachedRigidbody);
				Destroy(gameObject);
			}else{
				Destroy(gameObject, 3f);
			}
		}
	}
}
