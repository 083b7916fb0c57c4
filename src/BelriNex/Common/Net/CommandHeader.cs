/*
 * Header sent with commands, holding a command number and the ticks recorded for it.
 */
namespace BelriNex.Common.Net {
[global::Common.Nexus.Dto]
public struct CommandHeader
{
    public int Command;
    public System.DateTime[] Ticks;

    /// <summary>
    /// The newest tick is the last array element, so Ticks must be non-null and non-empty or the
    /// indexing throws.
    /// </summary>
    public System.DateTime LastTick { get { return Ticks[Ticks.Length - 1]; } }

    public override string ToString()
    {
        return string.Format("{{Command: {0}, Ticks: {1}}}", Command, global::Common.Nexus.Output.Enumerable<System.DateTime>(Ticks));
    }
}
}
