/*
 * Represents one clan war as an IObject. Info holds participants, end time, category and the
 * finished flag, and Battles holds the recorded attacks. Both report through the Modified tracker
 * built from the serialization. MakeNew fills Info and has to run before any lookup, because every
 * lookup indexes Info.Participants. AttackDone maps the attacking clan and defending user to
 * participant indices and records a battle. ParticipantPoints then scores each participant from
 * the battles that earned stars, and Finish closes the war.
 */
using System;
using System.Linq;
using Common.Nexus;
using Common.Objects;
using Model.Types;
using BelriNex.Model.Config;

namespace BelriNex.Model.ClanWar
{
    public class ClanWar : IObject
    {
        private readonly ILogger _log;

        public readonly ModifiedBlocks<ClanWar> Modified;
        public readonly ObjectId Id;
        public readonly ClanWarInfo Info = new ClanWarInfo();
        public readonly ClanWarBattles Battles;

        public ClanWar(
            LogMaker.Factory logFactory,
            ObjectId id,
            ClanWarSerialization serialization)
        {
            _log = logFactory.GetClassLogger(typeof(ClanWar));
            Id = id;
            // Modified is built before Battles because the ClanWarBattles constructor takes it.
            Modified = new ModifiedBlocks<ClanWar>(this, serialization);
            Battles = new ClanWarBattles(_log, Modified);
        }

        /// <summary>
        /// Only sets Info fields; no block is marked as modified here.
        /// </summary>
        public void MakeNew(ClanWarParticipant[] participants, DateTime end, int category)
        {
            _log.Info("MakeNew[{0}]({1}, {2}, {3})", Id, Output.Enumerable(participants), end, category);
            Info.Id = Id;
            Info.Participants = participants;
            Info.End = end;
            Info.Category = category;
        }

        /// <summary>
        /// Returns false when the war is finished, the attacking clan is not a participant, the
        /// defender is not found, or the defender belongs to the attacking clan. Otherwise it
        /// returns true once the battle is handed to Battles.Add, which may still drop it as a
        /// repeated attack.
        /// </summary>
        public bool AttackDone(ClanWarBattleData data)
        {
            if(Info.Finished)
                return false;
            int attackerIndex = FindParticipant(data.AttackerClan);
            if(attackerIndex == -1)
                return false;
            int defenderIndex = FindByDefender(data.Defender);
            if(defenderIndex == -1 || defenderIndex == attackerIndex)
                return false;
            Battles.Add(new ClanWarBattle
            {
                AttackerClan = attackerIndex,
                Attacker = data.Attacker,
                DefenderClan = defenderIndex,
                Defender = data.Defender,
                Battle = data.Battle,
                Stars = data.Stars,
                UsedUnits = data.UsedUnits,
                ClanUnits = data.ClanUnits,
                Logic = data.Logic,
                ConfigSignsSum = data.ConfigSignsSum,
            });
            return true;
        }

        /// <summary>
        /// Linear search over participants; on a miss it logs an error and returns -1.
        /// </summary>
        public int FindParticipant(ObjectId id)
        {
            for(int i = 0; i != Info.Participants.Length; ++i)
            {
                if(Info.Participants[i].Id == id)
                {
                    return i;
                }
            }
            _log.Error("Clan war participant not found: {0}", id);
            return -1;
        }

        /// <summary>
        /// Returns the index of the first participant whose defender list contains this user, or
        /// logs and returns -1.
        /// </summary>
        public int FindByDefender(ObjectId id)
        {
            for(int i = 0; i != Info.Participants.Length; ++i)
            {
                for(int j = 0; j != Info.Participants[i].Defenders.Length; ++j)
                {
                    if(Info.Participants[i].Defenders[j].Id == id)
                    {
                        return i;
                    }
                }
            }
            _log.Error("Clan war defender not found: {0}", id);
            return -1;
        }

        /// <summary>
        /// On a miss it returns a default ClanWarDefender, whose Points is 0, so ParticipantPoints
        /// adds nothing for that battle.
        /// </summary>
        public ClanWarDefender FindDefender(int index, ObjectId defender)
        {
            for(int i = 0; i != Info.Participants[index].Defenders.Length; ++i)
            {
                if(Info.Participants[index].Defenders[i].Id == defender)
                {
                    return Info.Participants[index].Defenders[i];
                }
            }
            _log.Error("Clan war defender not found: {0}, {1}", index, defender);
            return new ClanWarDefender();
        }

        /// <summary>
        /// Battles with zero stars are skipped. The star count indexes the reward table, whose Key
        /// and Value are the attacker's and defender's shares in ten-thousandths of the defender's
        /// points. Example: Points 1000 with a reward of (5000, 2000) adds 500 to the attacking
        /// clan and 200 to the defending clan. Integer division truncates each share.
        /// </summary>
        public int[] ParticipantPoints(BelriNex.Model.Config.Config config)
        {
            int[] ret = new int[Info.Participants.Length];
            for(int i = 0; i != Battles.Value.Count; ++i)
            {
                ClanWarBattle battle = Battles.Value[i];
                if(battle.Stars == 0)
                    continue;
                ClanWarDefender defender = FindDefender(battle.DefenderClan, battle.Defender);
                var reward = config.Raid.ClanWarRewardPoints[battle.Stars];
                ret[battle.AttackerClan] += defender.Points * reward.Key / 10000;
                ret[battle.DefenderClan] += defender.Points * reward.Value / 10000;
            }
            return ret;
        }

        public void Finish()
        {
            // Sets the finished flag, which makes AttackDone reject further battles, and marks
            // block 1.
            Info.Finished = true;
            Modified.Set(1);
        }
    }
}
