/*
 * Records one received donation: the donor's id and the unit id and level, with readable text.
 */
using Common.Nexus;

namespace BelriNex.Model.User {
  public struct ReceivedDonation {
    [Version(1, 0)] public ObjectId Donator;
    public int Unit;
    public int Level;

    public override string ToString() {
      return string.Format("{{Donator: {0}, Unit: {1}, Level: {2}}}", Donator, Unit, Level);
    }
  }
}
