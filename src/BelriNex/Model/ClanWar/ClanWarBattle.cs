/*
 * Records one attack in a clan war. Clans are stored as indices into the war's participant array,
 * and the attacking user, defending user and battle are stored as object ids. Version attributes
 * tag fields for the versioned serializer.
 */
using Common.Nexus;
using Model.Types;
using BelriNex.Model.Types;

namespace BelriNex.Model.ClanWar
{
    public class ClanWarBattle
    {
        [Version(1, 0)]
        public int AttackerClan;
        public int DefenderClan;
        public ObjectId Attacker;
        public ObjectId Defender;
        public ObjectId Battle;
        public int Stars;
        [Version(2, 0)]
        public Weapon[] UsedUnits;
        public Weapon[] ClanUnits;
        [Version(3, 0)]
        public int Logic;
        public int ConfigSignsSum;

        public ClanWarBattle() { }

        /// <summary>
        /// ToString leaves out the unit arrays, Logic and ConfigSignsSum.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "{{AttackerClan: {0}, DefenderClan: {1}, Attacker: {2}, Defender: {3}, Battle: {4}, Stars: {5}}}",
                AttackerClan,
                DefenderClan,
                Attacker,
                Defender,
                Battle,
                Stars);
        }
    }
}
