/*
 * Keeps one user's chat moderation state: mute end, moderation weight, complaints received from
 * distinct actors, complaints this user has sent, and per-list last-read marks. Each change marks
 * _block in the shared ModifiedBlocksBase so the owner knows to persist it. Load and Save
 * serialize the state; Save always writes format version 2, while Load also accepts an older
 * layout and version 1.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using Common.Objects;

namespace Common.Net {
  public class UserChat {
    private readonly ModifiedBlocksBase _modified;
    private readonly int _block;
    /// <summary>
    /// Only the first _narkCount entries of _narks are live. The array grows to twice the count
    /// plus 3: 0 to 3, 3 to 9, 9 to 21 slots.
    /// </summary>
    private int _narkCount;
    private ObjectId[] _narks;
    private int _complaintsWeight;
    private DateTime _lastComplaintReceived;
    private DateTime _muteEnd = DateTime.MinValue;
    private int _moderationWeight;
    /// <summary>
    /// Kept in send order, so expired entries are always at the front.
    /// </summary>
    private List<KeyValuePair<ObjectId, DateTime>> _sentComplaints;
    private long[] _lastRead;

    public UserChat(ModifiedBlocksBase modified, int block) {
      _modified = modified;
      _block = block;
    }

    public DateTime MuteEnd {
      get { return _muteEnd; }
      set {
        _muteEnd = value;
        Modified();
      }
    }

    public int ModerationWeight {
      get { return _moderationWeight; }
      set {
        _moderationWeight = value;
        Modified();
      }
    }

    /// <summary>
    /// A weight of 100 or more counts as moderator; the old format's flag loads as 100.
    /// </summary>
    public bool Moderator { get { return _moderationWeight >= 100; } }
    
    /// <summary>
    /// Returns the total weight. Received complaints all expire together once timeout passes since
    /// the latest one, because each new complaint extends the window. A repeat actor adds no
    /// weight; the current total is returned unchanged.
    /// </summary>
    public int ReceiveComplaint(ObjectId actor, int weight, TimeSpan timeout) {
      DateTime now = Cleanup(timeout);

      for (int i = 0; i != _narkCount; i++) {
        if (_narks[i] == actor) {
          return _complaintsWeight;
        }
      }
      if (_narks == null || _narks.Length <= _narkCount) {
        var narks = new ObjectId[_narkCount*2 + 3];
        if (_narkCount > 0) {
          Array.Copy(_narks, narks, _narkCount);
        }
        _narks = narks;
      }
      _narks[_narkCount] = actor;
      ++_narkCount;
      _lastComplaintReceived = now;
      _complaintsWeight += weight;
      Modified();
      return _complaintsWeight;
    }

    private void Modified() {
      _modified.Set(_block);
    }

    public void RemoveComplaint(ObjectId victim) {
      if (_sentComplaints != null) {
        for (int i = 0; i != _sentComplaints.Count; i++) {
          if (_sentComplaints[i].Key == victim) {
            _sentComplaints.RemoveAt(i);
            Modified();
            break;
          }
        }
      }
    }

    /// <summary>
    /// Expired entries are dropped from the front first. Then the rate limit is checked before
    /// duplicates: with count 3 and three live entries, the result is TooMany even if victim is
    /// among them.
    /// </summary>
    public ComplaintReply SendComplaint(int command, ObjectId victim, TimeSpan timeout, int count) {
      DateTime now = DateTime.UtcNow;
      if (_sentComplaints != null) {
        while (_sentComplaints.Count > 0 && now >= _sentComplaints[0].Value + timeout) {
          _sentComplaints.RemoveAt(0);
        }
        if (_sentComplaints.Count >= count) {
          return ComplaintReply.TooMany;
        }
        for (int i = 0; i != _sentComplaints.Count; i++) {
          if (_sentComplaints[i].Key == victim) {
            return ComplaintReply.AlreadyComplainted;
          }
        }
      } else {
        _sentComplaints = new List<KeyValuePair<ObjectId, DateTime>>();
      }
      _sentComplaints.Add(new KeyValuePair<ObjectId, DateTime>(victim, now));
      Modified();
      return ComplaintReply.Success;
    }

    public void Load(bool old, ByteReader reader) {
      if (old) {
        _muteEnd = reader.ReadDateTime();
        // In the old format, a missing or false flag maps to weight 1 and a true flag to 100.
        _moderationWeight = reader.Left <= 0 || !reader.ReadBool() ? 1 : 100;
      } else {
        int version = reader.Read7BitEncodedInt();
        _muteEnd = reader.ReadDateTime();
        _moderationWeight = reader.Read7BitEncodedInt();
        _narkCount = reader.Read7BitEncodedInt();
        // Complaint weight and time are stored only when at least one actor exists.
        if (_narkCount > 0) {
          _narks = new ObjectId[_narkCount];
          for (int i = 0; i != _narkCount; i++) {
            _narks[i] = reader.ReadObjectId();
          }
          _complaintsWeight = reader.Read7BitEncodedInt();
          _lastComplaintReceived = reader.ReadDateTime();
        } else {
          _narks = null;
        }
        // The count is read only to test for zero; the reader is rewound so ReadList reads the
        // list from its count.
        int pos = reader.Position;
        int complaintCount = reader.Read7BitEncodedInt();
        if (complaintCount > 0) {
          _sentComplaints = new List<KeyValuePair<ObjectId, DateTime>>();
          reader.Rewind(pos);
          reader.ReadList(_sentComplaints, r => {
            var objectId = r.ReadObjectId();
            DateTime time = r.ReadDateTime();
            return new KeyValuePair<ObjectId, DateTime>(objectId, time); });
        }
        // Version 1 data has no last-read array.
        if (version >= 2) {
          _lastRead = reader.ReadInt64SWithLen();
        }
      }
    }

    public void Save(ByteWriter writer) {
      writer.Write7BitEncodedInt(2);
      writer.WriteDateTime(_muteEnd);
      writer.Write7BitEncodedInt(_moderationWeight);
      writer.Write7BitEncodedInt(_narkCount);
      if (_narkCount > 0) {
        for (int i = 0; i != _narkCount; i++) {
          writer.WriteObjectId(_narks[i]);
        }
        writer.Write7BitEncodedInt(_complaintsWeight);
        writer.WriteDateTime(_lastComplaintReceived);
      }

      // An absent list is written as count 0, which Load reads back as no list.
      if (_sentComplaints == null) {
        writer.Write7BitEncodedInt(0);
      } else {
        writer.WriteList(_sentComplaints, (w, p) => {
          w.WriteObjectId(p.Key);
          w.WriteDateTime(p.Value);
        });
      }
      writer.WriteInt64SWithLen(_lastRead);
    }

    /// <summary>
    /// Unknown or out-of-range lists read as 0.
    /// </summary>
    public long LastRead(int list) {
      if (_lastRead != null && list >= 0 && list < _lastRead.Length) {
        return _lastRead[list];
      }
      return 0;
    }

    public void SetLastRead(int list, long message) {
      // List indices of 16 and above are ignored and do not mark the block modified.
      if (list < 16) {
        ArrayUtils.SetAt(ref _lastRead, list, message);
        Modified();
      }
    }

    /// <summary>
    /// Resets received complaints once timeout has passed since the last one. The result is the
    /// current UTC time, which the caller reuses.
    /// </summary>
    private DateTime Cleanup(TimeSpan timeout) {
      DateTime now = DateTime.UtcNow;

      if (_narkCount > 0 && now >= _lastComplaintReceived + timeout) {
        _narkCount = 0;
        _complaintsWeight = 0;
      }
      return now;
    }
  }
}
