/*
 * Holds the city's resource amounts and any pending clan war reward. Take, Give, Set and the bulk
 * Add all funnel into DoAdd, which caps the result, raises Changed with the amount actually moved,
 * and the callers then mark the Resources block modified. CanPay and CheckConstruction only
 * compare against current amounts. The clan war reward is stored, announced through
 * ClanWarRewardChanged, and on collection added to the resources and cleared.
 */
using System;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
    public class CityResources : CityItem
    {
        public CityResources(LogMaker.Factory logFactory, City city)
            : base(city)
        {
            _log = LogMaker.GetClassLogger(logFactory, typeof(City));
        }

        public Resources Value
        {
            get { return _resources; }
        }

        public ClanWarReward ClanWarReward
        {
            get { return _clanWarReward; }
        }

        public event Action<ResourceId, int, ResourceChangeReason> Changed;
        public event Action<ClanWarReward> ClanWarRewardChanged;

        /// <summary>
        /// Assigns both values directly, with no capping, no events and no modified mark.
        /// </summary>
        internal void Set(Resources value, ClanWarReward clanWarReward)
        {
            _resources = value;
            _clanWarReward = clanWarReward;
        }

        //============================================ resources interface ======================
        
        public void Take(Cost cost, ResourceChangeReason reason)
        {
            // Negative values are rejected so Take can never add resources.
            if (cost.Value < 0)
                throw new ArgumentOutOfRangeException("Trying to take negative count: " + cost.Value);

            Add(cost.Resource, -cost.Value, reason);
        }

        public void Give(Cost cost, ResourceChangeReason reason)
        {
            Add(cost.Resource, cost.Value, reason);
        }

        public bool CanPay(Cost cost)
        {
            return _resources[cost.Resource] >= cost.Value;
        }
        
        /// <summary>
        /// True only if every resource in Types.Resources.All is covered.
        /// </summary>
        public bool CanPay(Resources resources)
        {
            foreach (var r in Types.Resources.All)
            {
                if (_resources[r] < resources[r])
                    return false;
            }
            return true;
        }

        public void Add(ResourceId resource, int delta, ResourceChangeReason reason)
        {
            // A zero delta changes nothing, so it neither raises events nor marks the block
            // modified.
            if (delta != 0)
            {
                DoAdd(resource, delta, reason);
                SetModified(UserBlock.Resources);
            }
        }

        public void Set(ResourceId resource, int value, ResourceChangeReason reason)
        {
            // Turns an absolute value into a delta, so the capacity cap in DoAdd still applies;
            // e.g. holding 300 and setting 500 adds 200.
            Add(resource, value - _resources[resource], reason);
        }

        public void Add(Resources resources, ResourceChangeReason reason)
        {
            foreach (var resource in Types.Resources.All)
                DoAdd(resource, resources[resource], reason);
            // Unlike the single-resource Add, this marks the block modified even when every delta
            // is zero.
            SetModified(UserBlock.Resources);
        }

        //============================================ CityItem interface ======================

        public override void CreateDefault1()
        {
            _resources = Config.Building.InitialResources;
        }

        public override ChangeCityReply CheckConstruction(BuildingDescription description, int level, bool free)
        {
            if (free)
                return ChangeCityReply.Success;

            var cost = Buildings.Cost(description, level);
            // A zero or negative cost always passes; otherwise the current amount of that one
            // resource must cover it.
            if (cost.Value > 0)
            {
                var have = _resources[cost.Resource];
                if (cost.Value > have)
                    return ChangeCityReply.NoResources;
            }
            
            return ChangeCityReply.Success;
        }

        public void SetClanWarReward(ClanWarReward value)
        {
            _clanWarReward = value;
            SetModified(UserBlock.Resources);
            if (ClanWarRewardChanged != null)
                ClanWarRewardChanged(value);
        }

        public void CollectClanWarReward()
        {
            // Adds with the collection reason, so the capacity cap applies to each resource.
            Add(_clanWarReward.Reward, ResourceChangeReason.CollectClanWarReward);
            _clanWarReward = null;
            SetModified(UserBlock.Resources);
            // Raised after clearing, so listeners receive null.
            if (ClanWarRewardChanged != null)
                ClanWarRewardChanged(_clanWarReward);
        }

        private void DoAdd(ResourceId resource, int delta, ResourceChangeReason reason)
        {
            var oldValue = _resources[resource];
            // Gem purchases and admin changes bypass the cap; any other reason is capped at
            // storage capacity, or at the old amount if that is already higher, so an overfull
            // store is not cut down but cannot grow.
            if (reason == ResourceChangeReason.BuyGems || reason == ResourceChangeReason.Admin)
                _resources[resource] = oldValue + delta;
            else
                _resources[resource] = Math.Min(oldValue + delta, Math.Max(Buildings.ResourceCapacity(resource), oldValue));

            // With capacity 1000, holding 900 and adding 300 stores 1000 and reports 100; holding
            // 1200 and adding 50 stays at 1200 and raises nothing.
            var change = _resources[resource] - oldValue;
            if (change != 0 && Changed != null)
                Changed(resource, change, reason);
        }

        private Resources _resources;
        private ClanWarReward _clanWarReward;
        private readonly ILogger _log;
    }
}
