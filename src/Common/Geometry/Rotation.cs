namespace Common.Geometry
{
	/// <summary>
	/// Quarter turns; bit 0 set means the axes are swapped (90 and 270).
	/// </summary>
	public enum Rotation
	{
		R0 = 0,
		R90 = 1,
		R180 = 2,
		R270 = 3,
	}
}
