/*
 * Sends chat text and receives chat events: the length limit, new and stored messages, mutes and
 * complaint replies.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using Model.Messages;

namespace Common.Net {
  public interface IChat {
    void Message(string text);
  }

  public interface IChatEvents {
    void Options(int maxMessageLen);
    void Message(StoredMessage message);
    void Muted(ObjectId who, DateTime muteEnd, ObjectId actor);
    void ComplaintReply(int command, ComplaintReply reply);
    void Messages(IEnumerable<StoredMessage> messages);
  }
}
