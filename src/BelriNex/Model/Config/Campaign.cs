/*
 * Holds a campaign's levels and looks them up by id or by name. Assigning Levels links each level
 * back to this campaign, so level.Campaign is set for every element of the assigned array, while a
 * null array is stored without linking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public class Campaign : Description
    {
        private CampaignLevel[] _levels;
        public int[] RequireQuests;
        public int HqId;

        public CampaignLevel[] Levels
        {
            get { return _levels; }
            set
            {
                _levels = value;
                if (value != null)
                {
                    for (var index = 0; index != _levels.Length; ++index)
                    {
                        _levels[index].SetCampaign(this);
                    }
                }
            }
        }

        public CampaignLevel FindById(int id)
        {
            // First throws InvalidOperationException when no level has the id.
            return Levels.First(level => level.Id == id);
        }

        public CampaignLevel FindByName(string name)
        {
            // Only the argument is lowercased, so a stored Name containing capitals never matches;
            // "Forest" finds a level stored as "forest".
            name = name.ToLower();
            foreach (var level in Levels)
            {
                if (level.Name == name)
                    return level;
            }
            throw new KeyNotFoundException(string.Format("Level not defined in {0}: {1}", Name, name));
        }

        protected override void AppendFields(StringBuilder sb)
        {
            sb.Append("Levels: ");
            sb.Append(Output.Enumerable(Levels));
        }
    }
}
