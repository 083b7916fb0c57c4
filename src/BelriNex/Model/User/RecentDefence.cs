/*
 * Records one defence: the attacker's id, the time and a signed byte rating change.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.User {
  public struct RecentDefence {
    [Version(1, 0)] public ObjectId Attacker;
    public DateTime Time;
    public sbyte RatingChange;

    public override string ToString() {
      return string.Format("{{Attacker: {0}, Time: {1}, RatingChange: {2}}}", Attacker, Time, RatingChange);
    }
  }
}
