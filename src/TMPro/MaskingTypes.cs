/*
 * Masking offset units and mask types: MaskOff 0, MaskHard 1 and MaskSoft 2.
 */
namespace TMPro
{
    public enum MaskingOffsetMode { Percentage, Pixel }


    public enum MaskingTypes { MaskOff = 0, MaskHard = 1, MaskSoft = 2 }
}
