/*
 * Holds the outcome of a PvE fight: whether it was won, monster id and count pairs, the reward,
 * and the player and clan units lost. Through Accept, a visitor receives it as its concrete type.
 */
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Pve
{
    public struct PveFightResult : IPveEventContent
    {
        public bool Win;
        public KeyValuePair<int, int>[] Monsters;
        public Resources Reward;
        public Types.Weapon[] LostUnits;
        public Types.Weapon[] LostClanUnits;

        /// <summary>
        /// This requires Monsters to be non-null and non-empty; otherwise it throws.
        /// </summary>
        public int FirstMonsterId { get { return Monsters[0].Key; } }

        public override string ToString()
        {
            return string.Format("{{Win: {0}, Monsters: {1}, Reward: {2}, LostUnits: {3}, LostClanUnits: {4}}}", Win, Output.Enumerable(Monsters), Reward, Output.Enumerable(LostUnits), Output.Enumerable(LostClanUnits));
        }

        /// <summary>
        /// Double dispatch lets the visitor pick its PveFightResult overload without any type
        /// checks.
        /// </summary>
        public void Accept(IPveEventContentVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
