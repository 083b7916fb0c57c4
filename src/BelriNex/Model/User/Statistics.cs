/*
 * Keeps long counters indexed by StatisticId. Changes made through the indexer mark block 11
 * modified and raise Changed. PvpResult updates the attack counters and a win-history bit field.
 */
using System;
using Common.Nexus;
using Common.Objects;

namespace BelriNex.Model.User {
  public class Statistics {
    public Statistics(IModifiedBlocks modified) {
      _modified = modified;
    }

    public event Action<StatisticId, long> Changed;

    public long this[StatisticId id] {
      get { return Value[(int)id]; }
      set {
        // Writing an equal value does nothing: no modified mark and no event.
        if (Value[(int)id] != value) {
          Value[(int)id] = value;
          _modified.Set(11);
          if (Changed != null)
            Changed(id, value);
        }
      }
    }

    public int LeagueSeason { get; internal set; }
    public DateTime LastHqUpgrade { get; internal set; }

    public void SetLeagueSeason(int season) {
      LeagueSeason = season;

      Modified();
    }

    public void Reset() {
      // Zeroes the counters directly, so Changed does not fire. LastHqUpgrade is not reset.
      for (int i = 0; i != Value.Length; ++i)
        Value[i] = 0;
      LeagueSeason = 0;

      Modified();
    }

    void Modified() { _modified.Set(11); }

    public void SetLastHqUpgrade(DateTime now) {
      LastHqUpgrade = now;
      Modified();
    }

    /// <summary>
    /// Each ++ or += on the indexer goes through its setter, so each counter raises Changed. The
    /// history slot is written directly and raises none: history 101 plus a win becomes 1011.
    /// </summary>
    public void PvpResult(bool win, int stars) {
      this[StatisticId.SeasonAttacks]++;
      // Shifts the win history left, adding 1 for a win; the mask keeps the low 28 bits, which
      // matches StorePvpResults.
      Value[23] = ((Value[23] << 1) + (!win ? 0 : 1)) & 0xFFFFFFFL;
      if (win) {
        this[StatisticId.AttackVictories]++;
        this[StatisticId.Stars] += stars;
        this[StatisticId.SeasonStars] += stars;
      }
      else
      {
        this[StatisticId.AttackLooses]++;
      }
    }

    public const int StorePvpResults = 28;

    public readonly long[] Value = new long[EnumUtils.MapSize<StatisticId>()];

    private readonly IModifiedBlocks _modified;
  }
}
