/// <summary>
/// The names of the pilot ranks, by rank id.
/// </summary>
public static class Ranks
{
	private static readonly string[] names = {
		"Aspirant", "Cadet", "Airman", "Leading Aircraftman", "Corporal", "Sergeant", "Flight Sergeant",
		"Warrant Officer", "Pilot Officer", "Flying Officer", "Flight Lieutenant", "Squadron Leader",
		"Wing Commander", "Group Captain", "Air Commodore", "Air Vice-Marshal", "Air Marshal",
		"Air Chief Marshal", "Marshal of the Air Force" };

	public static string getRankName(int rankId)
	{
		// Ranks past the last name share it.
		return names[System.Math.Max(0, System.Math.Min(rankId, names.Length - 1))];
	}
}
