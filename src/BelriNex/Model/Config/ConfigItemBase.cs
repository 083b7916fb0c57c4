/*
 * Adds id and name lookups over an array of descriptions to a config item. Assigning Descriptions
 * rebuilds both lookups, so the indexers reflect only the latest array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public abstract class ConfigItemBase<TDescription> : ConfigItem, IDescriptions<TDescription>
        where TDescription : Description
    {
        private readonly Dictionary<string, TDescription> _name2Description = new Dictionary<string, TDescription>();
        private TDescription[] _id2Description;
        private TDescription[] _descriptions;

        protected ConfigItemBase(LogMaker.Factory logFactory, ConfigItemId id, uint sign, IConfigSerialization serialization)
            : base(logFactory, id, sign, serialization)
        {
        }

        public TDescription[] Descriptions
        {
            get { return _descriptions; }
            // Rebuilds the lookups on every assignment, clearing the previous names first.
            set
            {
                _descriptions = value;
                InitNames();
            }
        }

        /// <summary>
        /// Ids outside the array, or with no description, throw; the lookup also throws
        /// NullReferenceException before Descriptions has been assigned.
        /// </summary>
        public TDescription this[int id]
        {
            get
            {
                var description = id < 0 || id >= _id2Description.Length ? null : _id2Description[id];
                if (description == null)
                    throw new Exception(string.Format("Unknown {0}: {1}", this, id));
                return description;
            }
        }

        /// <summary>
        /// Unlike the id indexer, an unknown name returns null rather than throwing.
        /// </summary>
        public TDescription this[string name]
        {
            get
            {
                TDescription description;
                _name2Description.TryGetValue(name, out description);
                return description;
            }
        }

        /// <summary>
        /// Highest id plus one, not the number of descriptions: ids 0, 2 and 5 give 6, and ids 1, 3
        /// and 4 then throw in the id indexer.
        /// </summary>
        public int MaxType
        {
            get { return _id2Description.Length; }
        }

        protected virtual void InitNames()
        {
            // Max throws on an empty array; a duplicate name throws from Dictionary.Add, while a
            // duplicate id keeps the later description.
            var maxId = Descriptions.Max(description => description.Id);
            _id2Description = new TDescription[maxId + 1];
            _name2Description.Clear();
            foreach (var description in Descriptions)
            {
                _name2Description.Add(description.Name, description);
                _id2Description[description.Id] = description;
            }
        }
    }
}
