/*
 * Receives bug reports: a message alone, or a message with extra text.
 */
namespace Common.Net {
  public interface IBugEvents {
    void Report(string message);
    void BugReportEx(string message, string extra);
  }
}
