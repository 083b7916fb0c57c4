/*
 * Builds Message values from raw bytes, a reader or a StoredMessage, funnelling all three into one
 * path. The stored payload is hashed with CRC32 and read for a header. It then goes, with the
 * header type, to an injected body factory.
 */
using System;
using Common.Nexus;

namespace Model.Messages {
  public struct Message {
    public long Id;
    public DateTime Time;
    public MessageHeader Header;
    public IMessageBody Body;
    public uint Hash;

    public override string ToString() {
      return String.Format("{{Id: {0}, Time: {1}, Header: {2}, Body: {3}, Hash: {4}}}", Id, Time, Header, Body, Hash);
    }
  }
  
  public class MessageFactory {
    private readonly ILogger _log;
    /// <summary>
    /// Body factory called with this class's logger, the header type and the reader.
    /// </summary>
    private readonly Func<ILogger, int, ByteReader, IMessageBody>  _makeBody;
    public MessageFactory(LogMaker.Factory logFactory, Func<ILogger, int, ByteReader, IMessageBody> makeBody) {
      _log = logFactory.GetClassLogger(typeof(MessageFactory));
      _makeBody = makeBody;
    }

    public Message CreateMessage(byte[] data) {
      using (var reader = ThisThread.Reader(data)) {
        return CreateMessage(reader);
      }
    }

    public Message CreateMessage(ByteReader reader) {
      var stored = StoredMessageIo.ReadStoredMessage(reader);
      return CreateMessage(stored);
    }
    
    public Message CreateMessage(StoredMessage stored) {
      // The hash covers the whole stored payload, header bytes included.
      var hash = Hashing.Crc32(stored.Data);

      using (var reader = ThisThread.Reader()) {
        // The header is read before the body factory runs, and the factory receives the same
        // reader after that read.
        var header = MessageHeaderUtils.ReadMessageHeader(reader.Rebind(stored.Data));
        var msg = new Message {
          Id = stored.Id,
          Time = stored.Time,
          Header = header,
          Body = _makeBody(_log, header.Type, reader),
          Hash = hash
        };
        return msg;
      }
      
    }
  }
  
  

}
