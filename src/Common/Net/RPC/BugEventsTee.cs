/*
 * Sends each IBugEvents call to two implementations, first then second, with the same arguments,
 * and also implements IBugReporter. An exception in the first stops the call to the second.
 */
namespace Common.Net.RPC
{
  public sealed class BugEventsTee : IBugEvents, Common.Nexus.IBugReporter
  {
    private IBugEvents _pipe1;
    private IBugEvents _pipe2;
    public BugEventsTee(IBugEvents pipe1, IBugEvents pipe2)
    {
      _pipe1 = pipe1;
      _pipe2 = pipe2;
    }
    public static BugEventsTee Instantiate(IBugEvents pipe1, IBugEvents pipe2)
    { return new BugEventsTee(pipe1, pipe2); }
    public void Report(string message)
    {
      _pipe1.Report(message);
      _pipe2.Report(message);
    }
    public void BugReportEx(string message, string extra)
    {
      _pipe1.BugReportEx(message, extra);
      _pipe2.BugReportEx(message, extra);
    }
  }
}
