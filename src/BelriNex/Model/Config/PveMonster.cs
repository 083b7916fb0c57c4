/*
 * Config data for one monster: its power, fight time, reward and the unit description ids it is
 * vulnerable to.
 */
namespace BelriNex.Model.Config
{
    using System;
    using System.Linq;

    using global::Common.Geometry;
    using global::Common.Nexus;

    using BelriNex.Model.Types;

    public class PveMonster
    {
        public int Id;
        public string Name;
        public int Power;
        public TimeSpan FightTime;
        public int[] Vulnerability;
        public Resources Reward;

        public override string ToString()
        {
            return string.Format("{{Id: {0}, Name: {1}, Power: {2}, FightTime: {3}, Vulnerability: {4}, Reward: {5}}}", Id, Name, Power, FightTime, Output.Enumerable(Vulnerability), Reward);
        }

        /// <summary>
        /// A null Vulnerability array means the monster is vulnerable to nothing. Otherwise this is
        /// a linear search for the id.
        /// </summary>
        public bool VulnerableTo(int descriptionId)
        {
            return Vulnerability != null && Array.IndexOf( Vulnerability, descriptionId ) >= 0;
        }
    }
}
