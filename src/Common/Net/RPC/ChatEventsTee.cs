/*
 * Duplicates every IChatEvents call onto two implementations, calling the first and then the
 * second with identical arguments. If the first throws, the second is skipped and the exception
 * reaches the caller.
 */
using System;

namespace Common.Net.RPC
{
  public sealed class ChatEventsTee : IChatEvents
  {
    private IChatEvents _pipe1;
    private IChatEvents _pipe2;
    public ChatEventsTee(IChatEvents pipe1, IChatEvents pipe2)
    {
      _pipe1 = pipe1;
      _pipe2 = pipe2;
    }
    public static ChatEventsTee Instantiate(IChatEvents pipe1, IChatEvents pipe2)
    { return new ChatEventsTee(pipe1, pipe2); }
    public void Options(int maxMessageLen)
    {
      _pipe1.Options(maxMessageLen);
      _pipe2.Options(maxMessageLen);
    }
    public void Message(Model.Messages.StoredMessage message)
    {
      _pipe1.Message(message);
      _pipe2.Message(message);
    }
    public void Muted(Common.Nexus.ObjectId who, DateTime muteEnd, Common.Nexus.ObjectId actor)
    {
      _pipe1.Muted(who, muteEnd, actor);
      _pipe2.Muted(who, muteEnd, actor);
    }
    public void ComplaintReply(int command, ComplaintReply reply)
    {
      _pipe1.ComplaintReply(command, reply);
      _pipe2.ComplaintReply(command, reply);
    }
    public void Messages(System.Collections.Generic.IEnumerable<Model.Messages.StoredMessage> messages)
    {
      // Both pipes get the same messages sequence, so if it can be enumerated only once, the
      // second pipe may find it already used up.
      _pipe1.Messages(messages);
      _pipe2.Messages(messages);
    }
  }
}
