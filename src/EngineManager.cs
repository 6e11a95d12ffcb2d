using UnityEngine;

/// <summary>
/// The model and engine of what the player drives: plane, tank or soldier. The soldier and the tank
/// have no propeller, smoke, wheels, paints or cockpit, so those members do nothing for them.
/// </summary>
public interface EngineManager
{
	bool dualGun { get; set; }
	Transform oculusHeadp { get; }
	void DisplayAirplane(bool show);
	void FireBullet();
	float GetMaxPower();
	float GetManeuver();
	int GunShoot();

	void SetTexture(int textureId) { }
	void CreatePilot() { }
	void setHolders(Transform speed, Transform speedArrow, Transform altimeter, Transform altimeterArrow, Transform map, Transform fire, Transform bomb) { }
	void ExplodeCrash() { }
	void ExplodeSmall() { }
	void BeginSmoke() { }
	void StopSmoke() { }
	void StopExplode() { }
	float GetTrust(float airDensity, float speedSquared) { return 0; }
	float GetWingAngle() { return 0; }
	void SetRotorSpeed(float r) { }
	float rotor { get { return 0; } set { } }
	float acceleration { get { return 0; } set { } }
	Transform wheelFRp { get { return null; } }
	Transform wheelBRp { get { return null; } }
	Transform wheelFLp { get { return null; } }
	Transform wheelBLp { get { return null; } }
}
