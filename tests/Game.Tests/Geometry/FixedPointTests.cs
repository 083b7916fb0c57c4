/*
 * Checks the fixed-point number type and the vector built on it. Every expected value fits exactly
 * in eight fraction bits, so the conversions back to float compare with plain equality.
 */
using Common.Geometry;
using Xunit;

namespace Game.Tests.Geometry
{
    public class FixedPointTests
    {
        [Fact]
        public void ArithmeticKeepsEightFractionBits()
        {
            var a = (FInt)1.5f;
            var b = (FInt)2;
            // Eight fraction bits means raw = value × 256, so 1.5 × 256 = 384.
            Assert.Equal(384, a.RawValue);
            Assert.Equal(3.5f, (a + b).ToFloat());
            Assert.Equal(3f, (a * b).ToFloat());
            Assert.Equal(0.75f, (a / b).ToFloat());
            // Dividing by a plain int: 1.5 / 3 = 0.5 exactly, with no rounding error.
            Assert.Equal(0.5f, (a / 3).ToFloat());
            Assert.True(a > 1 && a < b && (a - a) == 0);
            Assert.Equal(-1.5f, a.Inverse.ToFloat());
        }

        [Fact]
        public void RoundingFloorsCeilsAndRoundsHalvesAway()
        {
            // IntValue floors toward negative infinity, so -1.5 becomes -2 and not -1.
            Assert.Equal(-2, ((FInt)(-1.5f)).IntValue);
            Assert.Equal(2, ((FInt)1.25f).Ceil());
            Assert.Equal(1, ((FInt)1).Ceil());
            // Round takes halves away from zero: 1.5 goes to 2 and -1.5 goes to -2.
            Assert.Equal(2f, ((FInt)1.5f).Round().ToFloat());
            Assert.Equal(-2f, ((FInt)(-1.5f)).Round().ToFloat());
            Assert.True(((FInt)3).IsInt && !((FInt)0.5f).IsInt);
            // Vector Round works on each component: (1.5, 3.6) becomes (2, 4).
            Assert.Equal(new FVector(2, 4, false), new FVector(1.5f, 3.6f).Round());
        }

        [Fact]
        public void VectorGeometryUsesTheFixedPointOperations()
        {
            var v = new FVector(3, 4, false);
            Assert.Equal(5f, v.Magnitude.ToFloat());
            Assert.Equal(25f, v.SDistanceTo(FVector.Zero).ToFloat());
            Assert.Equal(new FVector(6, 8, false), v.Norm((FInt)10));
            Assert.Equal(1.5f, FInt.SqrtI((FInt)2.25f).ToFloat());
            // R90 maps (x, y) to (y, -x), so (3, 4) becomes (4, -3).
            Assert.Equal(new FVector(4, -3, false), v.Rotate(Rotation.R90));
            // A cell's center is its integer corner plus 0.5 on each axis.
            Assert.Equal(new FVector(2.5f, 3.5f), FVector.CellCenter(2, 3));
            // Multiplies by 1 and then divides by 2: (3, 4) becomes (1.5, 2).
            Assert.Equal(new FVector(1.5f, 2f), v.MulDiv(1, 2));
        }
    }
}
