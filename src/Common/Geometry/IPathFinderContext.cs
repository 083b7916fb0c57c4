/*
 * Gives a path finder the grid size and tells it which cells can be walked.
 */
namespace Common.Geometry
{
	public interface IPathFinderContext
	{
		int Cols { get; }
		int Rows { get; }
		bool Walkable(Vector cell);
	}
}
