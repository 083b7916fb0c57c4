/*
 * Three IChat implementations of its one method, Message. ChatTee forwards each call to two
 * receivers in order, and ChatLogger appends one text line per call to a shared collection.
 * ChatProxy serializes the call and sends it through an IVoidInvoker to the object named by its
 * id.
 */
using System.Collections.Generic;
using System.Text;
using Common.Nexus;
namespace Common.Net.RPC
{
  public sealed class ChatTee : IChat
  {
    private IChat _pipe1;
    private IChat _pipe2;

    public ChatTee(IChat pipe1, IChat pipe2)
    {
      this._pipe1 = pipe1;
      this._pipe2 = pipe2;
    }

    public static ChatTee Instantiate(IChat pipe1, IChat pipe2)
    {
      return new ChatTee(pipe1, pipe2);
    }

    /// <summary>
    /// _pipe2 gets the text only after _pipe1 returns, so an exception from _pipe1 stops the call
    /// there.
    /// </summary>
    public void Message(string text)
    {
      this._pipe1.Message(text);
      this._pipe2.Message(text);
    }
  }

  public sealed class ChatLogger : IChat
  {
    private ICollection<string> _feed;
    private ObjectId _id;

    public ChatLogger(ICollection<string> feed, ObjectId id)
    {
      this._feed = feed;
      this._id = id;
    }

    public ChatLogger(ICollection<string> feed)
    {
      this._feed = feed;
    }

    public static ChatLogger Instantiate(ICollection<string> feed, ObjectId id)
    {
      return new ChatLogger(feed, id);
    }

    public static ChatLogger Instantiate(ICollection<string> feed)
    {
      return new ChatLogger(feed);
    }

    public void Message(string text)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("IChat.Message");
      if (!this._id.Empty) {
        sb.Append("[");
        sb.Append(this._id);
        sb.Append("]");
        }
      sb.Append("(");
      sb.Append(text);
      sb.Append(")");
      this._feed.Add(sb.ToString());
    }
  }

  public sealed class ChatProxy : IChat
  {
    private IVoidInvoker _invoker;
    private ObjectId _id;

    public ChatProxy(IVoidInvoker invoker, ObjectId id)
    {
      this._invoker = invoker;
      this._id = id;
    }

    public static ChatProxy Instantiate(IVoidInvoker invoker, ObjectId id)
    {
      return new ChatProxy(invoker, id);
    }

    /// <summary>
    /// Writes the layout that a command handler's ObjectCommand reads: command index 1, then the
    /// method's 32-bit hash, then the text. It then passes the buffer to Invoke together with 19
    /// and _id.
    /// </summary>
    public void Message(string text)
    {
      ByteWriter data = ThisThread.Writer();
      data.Write7BitEncodedInt(1);
      data.WriteUInt32(2285586927u);
      data.WriteString(text);
      this._invoker.Invoke(19, this._id, data);
    }
  }
}
