/*
 * Width and Height are FInt, while DescriptionId is a plain int.
 */
using Common.Geometry;
using Common.Nexus;

namespace BelriNex.Model.Config
{
	public interface ICityObjectDescription
	{
		FInt Width { get; }
		FInt Height { get; }
		int DescriptionId { get; }
	}
}
