/*
 * Byte-backed stats monitor render targets: Overlay 0 and Camera 1.
 */
namespace StatsMonitor
{
  public enum SMRenderMode : byte
  {
    Overlay,
    Camera
  }
}
