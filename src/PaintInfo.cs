using Sfs2X.Entities.Data;

/// <summary>
/// One skin of a plane from the catalogue's "airplanepaints" records.
/// </summary>
public class PaintInfo
{
	public int idPaint;
	public string paintName;
	public int price;
	public bool bought;
	public int requiredRank;

	public PaintInfo(ISFSObject record)
	{
		idPaint = record.GetInt("idpaint");
		paintName = record.GetUtfString("name");
		price = record.GetInt("price");
		bought = record.GetBool("bought");
		requiredRank = record.GetInt("minrank");
	}
}
