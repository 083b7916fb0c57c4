// Stands in for Unity's CrashReport: the player here never crashes natively, so there are no
// reports to send.
namespace UnityEngine
{
    public sealed class CrashReport
    {
        public static CrashReport[] reports { get { return new CrashReport[0]; } }
        public string text { get; private set; }
        public System.DateTime time { get; private set; }

        public static void RemoveAll()
        {
        }
    }
}
