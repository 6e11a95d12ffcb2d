/// <summary>
/// Receives the damage of bullets and bombs.
/// </summary>
public interface Colisionable
{
	void gotHit(float power);
	void gotHit(float power, string where);
	void gotBombed(string byWho, float damage);
	string getId();
	string getName();
}
