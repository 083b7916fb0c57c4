/*
 * Holds no members apart from an empty instance constructor.
 */
namespace Common.Net.RPC
{
  public sealed class BugEventsIo
  {
    public BugEventsIo() {}
  }
}
