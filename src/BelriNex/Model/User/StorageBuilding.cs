/*
 * Keeps resource amounts in slots that line up with the level's Capacities array. Each update
 * recomputes Fill from the fullest slot.
 */
using System.Linq;
using System.Text;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.User {
  public class StorageBuilding: Building {
    public StorageBuilding() {}

    public BelriNex.Model.Config.StorageLevel StorageLevelDescription { get { return (BelriNex.Model.Config.StorageLevel) LevelDescription; } }

    public int ResourceAmount(ResourceId res) {
      // Returns 0 before any update, or for a resource the level does not store.
      if (_resCount == null)
        return 0;

      var level = StorageLevelDescription;
      for (int i = 0; i != level.Capacities.Length; ++i) {
        if (level.Capacities[i].Resource == res)
          return _resCount[i];
      }
      return 0;
    }

    public bool UpdateStorageCount(ResourceId res, int count) {
      var level = StorageLevelDescription;

      // Allocated on first update with one slot per capacity of the current level.
      if (_resCount == null)
        _resCount = new int[level.Capacities.Length];

      var maxFill = 0f;
      for (int i = 0; i != level.Capacities.Length; ++i) {
        if (level.Capacities[i].Resource == res)
          _resCount[i] = count;

        // Fill follows the fullest slot: 250/1000 and 400/500 give 0.25 and 0.8, so 0.8 is used.
        // Returns true only when the resulting Fill changes.
        var curFill = (float)_resCount[i] / level.Capacities[i].Capacity;
        if (curFill > maxFill)
          maxFill = curFill;
      }
      var old = Fill;
      Fill = BuildingUtils.PercentToFill(maxFill);
      return old != Fill;
    }

    public override void Accept(IBuildingVisitor visitor) {
      visitor.Visit(this);
    }

    protected override void AppendFields(StringBuilder builder) {
      base.AppendFields(builder);
      builder.Append(",fill=").Append(Fill);
    }

    int[] _resCount;
  }
}
