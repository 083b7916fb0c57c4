namespace Common.Geometry
{
	/// <summary>
	/// Width and height in whole cells.
	/// </summary>
	public struct Size
	{
		public int Width;
		public int Height;

		public Size(int width, int height) {
			Width = width;
			Height = height;
		}

		public override string ToString() {
			return string.Format("{{{0};{1}}}", Width, Height);
		}
	}
}
