/*
 * Reply waiter that ignores successful replies and reports each failure to the bug reporter, with
 * its result and message.
 */
using Common.Nexus;

namespace Common.Net {
  public class ClientWaiter : IReplyWaiter {
    readonly IBugReporter _bugReporter;

    public ClientWaiter(IBugReporter bugReporter) {
      _bugReporter = bugReporter;
    }

    public void Processed(IByteView data) {}

    public void Failed(InvokationResult result, string message) {
      _bugReporter.Report(string.Format("Process failed {0}: {1}", result, message));
    }
  }
}
