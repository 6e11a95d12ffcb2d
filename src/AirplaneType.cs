/// <summary>
/// The plane models; the value is the server's plane id. The first friendly plane has id 0.
/// </summary>
public enum AirplaneType
{
	Unknown = -1,
	AlbatrosD3 = 1,
	FokkerE3 = 2,
	SpadXIII = 3,
	NieuportXVII = 4,
	AlbatrosD5 = 5,
	PfalzD3 = 6,
	NieuportXI = 7,
	SE5A = 8,
	FokkerDR1 = 9,
	Tripehound = 10,
	FokkerDVII = 11,
	SopwithCamel = 41,
	FokkerD8 = 46
}
