/*
 * Keeps a city's weapon stock: one WeaponList per WeaponType indexed by the enum's integer value,
 * plus clan units, a clan-reserve send counter and help-request timing. Change and ChangeClanUnit
 * mark the Weapons block modified and raise Changed; Change also raises WeaponChanged. Complete
 * repeatedly takes finished items from producer buildings while capacity allows. ReadyTime replays
 * copies of the producer queues to find when the last item would be produced. Removals made with
 * lockSpace keep their weight reserved as locked until Unlock frees it per unit or Enter releases
 * all of it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
  public class Weapons : CityItem, IEnumerable<WeaponList>
  {
    public static readonly WeaponType[] AllTypes = EnumUtils.Values<WeaponType>().ToArray();

    /// <summary>
    /// Slots are addressed by (int) type, and the constructor fills one list for each enum value.
    /// </summary>
    private readonly WeaponList[] _lists = new WeaponList[EnumUtils.MapSize<WeaponType>()];
    private readonly ClanUnits _clanUnits = new ClanUnits();

    public Weapons(LogMaker.Factory logFactory, City city) : base(city)
    {
      ILogger log = logFactory.GetClassLogger(typeof(Weapons));
      foreach (WeaponType type in EnumUtils.Values<WeaponType>())
        _lists[(int) type] = new WeaponList(log, type);
    }

    /// <summary>
    /// Weight sent to the clan reserve within the window that ends at SendToReserveResetTime.
    /// </summary>
    internal int SentToReserve;
    internal DateTime SendToReserveResetTime;

    /// <summary>
    /// Once the reset time has passed this reads 0 without clearing the field; the field itself
    /// restarts on the next send.
    /// </summary>
    public int SentToClanReserve { get { return City.Now < SendToReserveResetTime ? SentToReserve : 0; } }

    public IClanUnits ClanUnits { get { return _clanUnits; } }

    public event Action Changed;

    public event Action<WeaponType, int, int, ProducerBuilding> WeaponChanged;

    public bool HasUnits { get { return _lists[(int) WeaponType.Unit].Count > 0; } }

    /// <summary>
    /// Clan units count through their total weight rather than an entry count.
    /// </summary>
    public bool HasUnitsWithClan { get { return _lists[(int) WeaponType.Unit].Count > 0 || ClanUnits.Weight > 0; } }

    public void AddDebugClanUnits()
    {
      _clanUnits.Change(Config, new Weapon(WeaponType.Unit, 1, 1, 5));
      _clanUnits.Change(Config, new Weapon(WeaponType.Unit, 1, 2, 5));
      _clanUnits.Change(Config, new Weapon(WeaponType.Unit, 1, 3, 5));
    }

    public IEnumerator<WeaponList> GetEnumerator()
    {
      // Yields lists in EnumUtils.Values order; the non-generic enumerator walks the backing array
      // instead.
      foreach (WeaponType type in EnumUtils.Values<WeaponType>())
        yield return _lists[(int) type];
    }

    public WeaponList this[WeaponType type] { get { return _lists[(int) type]; } }

    public DateTime LastHelpRequest
    {
      get { return _clanUnits.LastRequest; }
      internal set { _clanUnits.LastRequest = value; }
    }

    public int PvePower
    {
      get
      {
        int power = 0;
        // Sums PvePower at each unit's learned research level times its count; for example,
        // entries with power 10 ×3 and 4 ×5 give 50.
        foreach (ProducedWeapon producedUnit in this[WeaponType.Unit])
        {
          UnitDescription unitDescription = Config.Unit[producedUnit.DescriptionId];
          power += unitDescription.Level(Research.LearnedLevel(WeaponType.Unit, producedUnit.DescriptionId)).PvePower * producedUnit.Count;
        }
        return power;
      }
    }

    public int ProducedWeight(WeaponType type)
    {
      return _lists[(int) type].Weight;
    }

    public override void CreateDefault1()
    {
    }

    public override void SkipTime(TimeSpan duration)
    {
      // MinValue marks that no request was made and is left alone, since subtracting from it would
      // throw.
      if (_clanUnits.LastRequest != DateTime.MinValue)
        _clanUnits.LastRequest -= duration;
      Modified();
    }

    public void Change(WeaponType type, int id, int count, ProducerBuilding building = null, bool lockSpace = false)
    {
      // Order: the list changes first, then the block is marked modified, then Changed fires, then
      // WeaponChanged fires with the signed count and the producing building (null when none is
      // given).
      _lists[(int) type].Change(Config, id, count, lockSpace);
      Modified();
      if (Changed != null)
        Changed();
      if (WeaponChanged != null)
        WeaponChanged(type, id, count, building);
    }

    public void ChangeClanUnit(WeaponType type, int id, int level, int count)
    {
      _clanUnits.Change(Config, new Weapon { Type = type, DescriptionId = id, Level = level, Count = count });
      Modified();
      if (Changed != null)
        Changed();
    }

    public int CountClanUnits(WeaponType type, int id, int level)
    {
      return _clanUnits.Count(type, id, level);
    }

    public int CountProduced(WeaponType type, int id)
    {
      return _lists[(int) type].CountProduced(id);
    }

    public int CapacityAvailable(WeaponType type)
    {
      // Free space is the building capacity minus current weight, including locked weight; for
      // example, capacity 100 and weight 70 give 30.
      return Buildings.WeaponCapacity(type) - _lists[(int) type].Weight;
    }

    public override void Complete()
    {
      // Each type completes against its own free capacity.
      for (int i = 0; i != AllTypes.Length; ++i)
        CompleteType(AllTypes[i], CapacityAvailable(AllTypes[i]));
    }

    public void Clear()
    {
      for (int i = 0; i != _lists.Length; ++i)
        _lists[i].Clear();
    }

    public int QueuesSum(WeaponType type)
    {
      int sum = 0;
      // Only producers of the type that are not under construction add their used queue length.
      foreach (ProducerBuilding producer in Buildings.GetProducers())
      {
        if (!producer.UnderConstruction && producer.ProduceType == type)
          sum += producer.QueueUsed;
      }
      return sum;
    }

    /// <summary>
    /// Per-thread scratch list reused by ReadyTime. It has no initializer, so each thread starts
    /// with null and creates its own list on first use.
    /// </summary>
    [ThreadStatic]
    static List<ProductionQueue> _queues;

    public DateTime ReadyTime(WeaponType type)
    {
      List<ProductionQueue> queues = _queues ?? (_queues = new List<ProductionQueue>());
      int count = 0;
      foreach (ProducerBuilding producer in Buildings.GetProducers())
      {
        if (producer.ProduceType == type && !producer.UnderConstruction)
        {
          ProductionQueue queue;
          // Copies are reused by position and the list only grows. Entries past count keep stale
          // state and are ignored, and CopyTo overwrites each reused copy with its producer's
          // state.
          if (count < queues.Count)
            queue = queues[count];
          else
          {
            queue = new ProductionQueue(producer);
            queues.Add(queue);
          }
          producer.CopyTo(queue);
          ++count;
        }
      }

      int availableCapacity = CapacityAvailable(type);
      // Each pass lets every queue copy update the shared time through CalcProduce. The last queue
      // reporting true steps one item, that item's weight leaves capacity, and the time becomes
      // the result. When no queue reports, the last recorded time is returned, or MaxValue if
      // nothing was produced.
      for (DateTime res = DateTime.MaxValue;;)
      {
        DateTime time = DateTime.MaxValue;
        ProductionQueue res1 = null;
        for (int i = 0; i != count; ++i)
        {
          if (queues[i].CalcProduce(ref time, availableCapacity))
            res1 = queues[i];
        }
        if (res1 == null)
          return res;
        int id = res1.StepProduce(time);
        availableCapacity -= res1.DescriptionById(id).Weight;
        res = time;
      }
    }

    void CompleteType(WeaponType type, int capacity)
    {
      for (;;)
      {
        // Each pass restarts the time bound at Now and rescans the producers. The chosen producer
        // steps one item, which enters stock through Change with that building, and capacity
        // shrinks by the item's weight until no producer reports.
        DateTime time = Now;
        ProducerBuilding producer = null;
        IList<ProducerBuilding> producers = Buildings.GetProducers();
        for (int i = 0; i != producers.Count; ++i)
        {
          ProducerBuilding producer1 = producers[i];
          if (producer1.ProduceType == type && !producer1.UnderConstruction && producer1.CalcProduce(ref time, capacity))
            producer = producer1;
        }
        if (producer == null)
          break;
        int weaponId = producer.StepProduce(time);
        capacity -= producer.DescriptionById(weaponId).Weight;
        Change(type, weaponId, 1, producer);
        Modified();
      }
    }

    internal void Add(WeaponType type, ProducedWeapon weapon)
    {
      // Unlike Change, this adds stock without marking the block modified or raising events;
      // AddClanUnit below behaves the same way.
      this[type].Change(Config, weapon.DescriptionId, weapon.Count, false);
    }

    internal void AddClanUnit(Weapon unit)
    {
      _clanUnits.Change(Config, unit);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return _lists.GetEnumerator();
    }

    public void SetLastHelpRequest(DateTime when)
    {
      _clanUnits.LastRequest = when;
      Modified();
    }

    public void SendToClanReserve(int unitId, DateTime nextResetTime)
    {
      int weight = City.Config.WeaponWeight(WeaponType.Unit, unitId);
      // When the window has expired, the counter restarts and the window moves to nextResetTime
      // before this unit's weight is added; one unit then leaves stock.
      if (City.Now >= SendToReserveResetTime)
      {
        SentToReserve = 0;
        SendToReserveResetTime = nextResetTime;
      }
      SentToReserve += weight;
      Change(WeaponType.Unit, unitId, -1);
    }

    public void ResetSendToClanReserve()
    {
      SentToReserve = 0;
      SendToReserveResetTime = DateTime.MinValue;
      Modified();
    }

    void Modified()
    {
      SetModified(UserBlock.Weapons);
    }

    public Cost ImmediateRequestHelpCost()
    {
      // Cost is priced from the time left until the next request is allowed, and is empty when a
      // request is already allowed.
      return _clanUnits.NextRequest > Now ? Config.Building.ImmediateCost(_clanUnits.NextRequest - Now, ImmediateType.Help, 1) : new Cost();
    }

    public Cost ImmediateSendToReserveCost()
    {
      return new Cost(ResourceId.Gems, Config.Misc.ClanReserveImmediateCost);
    }

    public bool TakeUnits(Weapon[] units, Weapon[] clanUnits, bool doIt)
    {
      // An empty request succeeds without changing anything or raising events.
      if (units.Length == 0 && clanUnits.Length == 0)
        return true;

      // Validation runs before any change. Every count must be positive and within stock, unit ids
      // must be distinct by description id alone, and clan entries must be distinct by id and
      // level. Any failure returns false with nothing changed, and doIt false makes the call a
      // check only.
      for (int i = 0; i != units.Length; ++i)
      {
        WeaponList list = this[units[i].Type];
        if (list.CountProduced(units[i].DescriptionId) < units[i].Count || units[i].Count <= 0)
          return false;
        for (int j = 0; j != i; ++j)
        {
          if (units[j].DescriptionId == units[i].DescriptionId)
            return false;
        }
      }

      for (int i = 0; i != clanUnits.Length; ++i)
      {
        Weapon unit = clanUnits[i];
        if (CountClanUnits(unit.Type, unit.DescriptionId, unit.Level) < unit.Count || unit.Count <= 0)
          return false;
        for (int j = 0; j != i; ++j)
        {
          if (clanUnits[j].DescriptionId == unit.DescriptionId && clanUnits[j].Level == unit.Level)
            return false;
        }
      }

      if (doIt)
      {
        for (int i = 0; i != units.Length; ++i)
        {
          Weapon unit = units[i];
          WeaponList list = this[unit.Type];
          list.Change(City.Config, unit.DescriptionId, -unit.Count, false);
          // Each entry is written back with the learned research level, so the caller's array
          // reports the level the units had.
          unit.Level = City.Research.LearnedLevel(unit.Type, unit.DescriptionId);
          units[i] = unit;
        }
        for (int i = 0; i != clanUnits.Length; ++i)
        {
          Weapon unit = clanUnits[i];
          // ChangeClanUnit raises Changed for each clan entry, and Changed fires once more below.
          ChangeClanUnit(unit.Type, unit.DescriptionId, unit.Level, -unit.Count);
        }
        Modified();
        if (Changed != null)
          Changed();
        if (WeaponChanged != null)
        {
          // WeaponChanged fires only for produced units, with negative counts and no building.
          foreach (Weapon unit in units)
            WeaponChanged(unit.Type, unit.DescriptionId, -unit.Count, null);
        }
      }
      return true;
    }

    public void Unlock(int descriptionId)
    {
      // Releases one unit's worth of locked weight from the unit list.
      this[WeaponType.Unit].Unlock(City.Config, descriptionId);
    }

    public void Enter()
    {
      // Releases all locked unit weight at once.
      this[WeaponType.Unit].ReleaseLocked();
    }
  }
}
