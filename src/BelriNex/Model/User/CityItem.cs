/*
 * Abstract base for the parts of a city: it keeps the owning City and forwards configuration, the
 * clock, the modified-block set and the sibling parts to it, so every part reads the same shared
 * state. Subclasses must implement CreateDefault1; the other lifecycle hooks (second default pass,
 * completion, config updates, time skipping, end of read) do nothing by default, and
 * CheckConstruction allows everything unless overridden.
 */
using Common.Objects;

namespace BelriNex.Model.User
{
    public abstract class CityItem : ICityItem
    {
        protected CityItem(City city)
        {
            City = city;
        }

        /// <summary>
        /// Assigned only by the constructor; every forwarding member below reads through it.
        /// </summary>
        protected internal City City { get; private set; }

        #region CityItem members

        public Config.Config Config
        {
            get { return City.Config;}
        }

        public System.DateTime Now
        {
            get { return City.Now; }
        }

        public IModifiedBlocks Modified
        {
            get { return City.Modified; }
        }

        public Buildings Buildings
        {
            get { return City.Buildings; }
        }

        public Weapons Weapons
        {
            get { return City.Weapons; }
        }

        public CityResources Resources
        {
            get { return City.Resources; }
        }

        public Obstacles Obstacles
        {
            get { return City.Obstacles; }
        }

        public Workers Workers
        {
            get { return City.Workers; }
        }

        public Research Research
        {
            get { return City.Research; }
        }

        public abstract void CreateDefault1();
        public virtual void CreateDefault2()
        {
        }

        public virtual ChangeCityReply CheckConstruction(Config.BuildingDescription description, int level, bool free)
        {
            return ChangeCityReply.Success;
        }

        public virtual void Complete()
        {
        }

        public virtual void ConfigUpdated(Config.ConfigItemId id)
        {
        }

        public virtual void SkipTime(System.TimeSpan duration)
        {
        }

        public virtual void CompleteRead()
        {
        }

        /// <summary>
        /// Delegates to the city, so all parts mark their changes in one shared set.
        /// </summary>
        public void SetModified(UserBlock block)
        {
            City.SetModified(block);
        }

        #endregion
    }
}
