/*
 * Client-side clan war helpers: they check and fetch clan and user info for war participants, find
 * the user's own and enemy participants, enforce attack rules and build per-clan scoreboards from
 * battle results. The current war and its scoreboard are cached in static fields. When
 * OnTodayWarUpdated receives a war with a different Id, the previous war moves into PastWarsInfos.
 * LoadPastWars fills PastWarsInfos with placeholder slots and replaces each one by index when its
 * asynchronous profile request returns. Tmp and TmpBattles are shared scratch collections whose
 * contents are overwritten on each call that uses them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using Model.Types;
using BelriNex.Client;
using BelriNex.Client.Net;
using BelriNex.Model.Clan;
using BelriNex.Model.ClanWar;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Unity.Localization;

namespace BelriNex.Unity.Game.Common
{
    public static class ClanWarClientUtils
    {
        /// <summary>
        /// Slots follow the order of the server's past war ids, and each stays default (null key)
        /// until its profile arrives; OnTodayWarUpdated also appends archived wars here.
        /// </summary>
        public static readonly List<KeyValuePair<ClanWar, ClanInWarInfo[]>> PastWarsInfos = new List<KeyValuePair<ClanWar, ClanInWarInfo[]>>();

        private static ClanWar _todayWar;

        public static int PastWarsCount
        {
            get { return PastWarsInfos.Count; }
        }

        /// <summary>
        /// Scoreboard for _todayWar, rebuilt by OnTodayWarUpdated each time a war update arrives.
        /// </summary>
        public static ClanInWarInfo[] TodayWarInfos;

        /// <summary>
        /// Scratch map from defender id to that defender's points, cleared and refilled by
        /// ClanInfos.
        /// </summary>
        private static readonly Dictionary<ObjectId, int> Tmp = new Dictionary<ObjectId, int>();
        private static readonly List<ClanWarBattle> TmpBattles = new List<ClanWarBattle>();
        /// <summary>
        /// Becomes true once LoadPastWars has issued its requests, not when they complete;
        /// OnTodayWarUpdated checks it so past wars are requested only once.
        /// </summary>
        public static bool PastWarsLoaded;

        /// <summary>
        /// Returns true only when every participant with a valid clan id has valid cached clan info
        /// and every defender has valid cached user info; returns false when there is no client.
        /// Defenders are still checked for participants whose clan id is invalid.
        /// </summary>
        public static bool ClanWarFullLoaded(ClanWar clanWar)
        {
            if (Share.Client == null)
                return false;

            InfoService service = Share.Client.Info;
            bool loaded = true;
            foreach (ClanWarParticipant participantInfo in clanWar.Info.Participants)
            {
                ClanWarParticipant info = participantInfo;
                if (info.Id.Valid)
                {
                    ClanInfo clanInfo = service.Clan.Get(info.Id, true);
                    if (clanInfo == null || !ObjectInfoUtils.Valid(clanInfo))
                        loaded = false;
                }

                foreach (ClanWarDefender defender in info.Defenders)
                {
                    UserInfo userInfo = service.User.Get(defender.Id, true);
                    if (!ObjectInfoUtils.Valid(userInfo))
                        loaded = false;
                }
            }

            return loaded;
        }

        /// <summary>
        /// Counts pending requests and runs the callback when both counters reach zero. Example: 2
        /// valid clans with 3 defenders each start at participants=2, defenders=6, so the callback
        /// fires after the eighth fetch completes. Participants with an invalid id are subtracted
        /// up front because no request is made for them.
        /// </summary>
        public static void LoadFullClanWarInfo(ClanWar clanWar, Action callback)
        {
            if (Share.Client == null)
                return;

            InfoService service = Share.Client.Info;

            int defenders = clanWar.Info.Participants.Sum(participant => participant.Defenders.Length);
            int participants = clanWar.Info.Participants.Length;

            Action<ClanInfo> clanFetchedAction = info =>
                                                 {
                                                     participants--;
                                                     if (participants == 0 && defenders == 0)
                                                         callback();
                                                 };
            Action<UserInfo> userFetchedAction = info =>
                                                 {
                                                     defenders--;
                                                     if (participants == 0 && defenders == 0)
                                                         callback();
                                                 };
            foreach (ClanWarParticipant participantInfo in clanWar.Info.Participants)
            {
                ClanWarParticipant info = participantInfo;
                if (info.Id.Valid)
                    service.Clan.Fetch(info.Id, clanFetchedAction);
                else
                    participants--;

                foreach (ClanWarDefender defender in info.Defenders)
                {
                    service.User.Fetch(defender.Id, userFetchedAction);
                }
            }

            // Runs the callback when the counters are already zero at this point, for example when
            // there are no valid participants and no defenders.
            if (participants == 0 && defenders == 0)
                callback();
        }

        /// <summary>
        /// Lazily yields each participant whose id differs from the user's clan, and yields nothing
        /// when there is no client.
        /// </summary>
        public static IEnumerable<ClanWarParticipant> GetEnemy(ClanWar clanWar)
        {
            if (Share.Client == null)
                yield break;

            ObjectId myClanId = Share.User.Clan;
            foreach (ClanWarParticipant participant in clanWar.Info.Participants)
            {
                var clanId = participant.Id;
                if (clanId != myClanId)
                    yield return participant;
            }
        }

        /// <summary>
        /// When nothing matches, or there is no client, the result is a new default participant,
        /// not null.
        /// </summary>
        public static ClanWarParticipant GetMe(ClanWar clanWar)
        {
            if (Share.Client != null)
            {
                ObjectId myClanId = Share.User.Clan;
                foreach (ClanWarParticipant participant in clanWar.Info.Participants)
                {
                    var clanId = participant.Id;
                    if (clanId == myClanId)
                        return participant;
                }
            }
            return new ClanWarParticipant();
        }

        /// <summary>
        /// Live points come from the client's current ClanWarStatus by participant index, and only
        /// when this war is that status's war. Any other war, or a clan not taking part, gives 0.
        /// </summary>
        public static int GetTodayTotalRating(ClanWar clanWar, ObjectId clanId)
        {
            ClanWarStatus status = Share.Client.Clan.War;
            if (status != null && clanWar.Id == status.Id)
            {
                for (int i = 0; i < clanWar.Info.Participants.Length; i++)
                {
                    ClanWarParticipant participant = clanWar.Info.Participants[i];
                    if (clanId == participant.Id)
                        return status.ParticipantPoints(i);
                }
            }
            return 0;
        }

        /// <summary>
        /// The stored attack count applies only while the user's ClanWarEnd equals this war's end;
        /// for any other war, or a null war, the count is 0.
        /// </summary>
        public static int GetMyAttackCount(ClanWar clanWar)
        {
            if (clanWar != null && Share.User.ClanWarEnd == clanWar.Info.End)
                return Share.User.ClanWarAttacks;
            return 0;
        }

        /// <summary>
        /// Returns a localized reason why the user cannot attack, or null when attacking is
        /// allowed; two attacks is the limit.
        /// </summary>
        public static string CanAttack(this ClanWar clanWar)
        {
            if (!Share.User.Clan.Valid)
                return LangUtils.Lang("ChatLayer.NoClanHeader");

            if (GetMyAttackCount(clanWar) >= 2)
                return LangUtils.Lang("ClanWar.AttacksLimit");

            return null;
        }

        /// <summary>
        /// Returns null when allowed, or a localized message if the user already beat this defender
        /// for at least one star in this war. It overwrites TmpBattles.
        /// </summary>
        public static string CanAttackUser(ClanWar clanWar, ObjectId userId)
        {
            GetMyBattles(clanWar, TmpBattles);
            foreach (ClanWarBattle battle in TmpBattles)
            {
                if (battle.Stars > 0 && battle.Defender == userId)
                    return LangUtils.Lang("ClanWar.DefeatedUser");
            }
            return null;
        }

        public static void GetMyBattles(ClanWar clanWar, IList<ClanWarBattle> myBattlesResult)
        {
            // Clearing first guarantees an empty result for a null war.
            myBattlesResult.Clear();

            if (clanWar == null)
                return;

            ObjectId me = Share.User.Id;
            foreach (ClanWarBattle battle in clanWar.Battles.Value)
            {
                if (battle.Attacker == me)
                    myBattlesResult.Add(battle);
            }
        }

        /// <summary>
        /// The result is dropped if the user has changed clans since the request, so data for
        /// another clan is never stored. Otherwise it fills the slot reserved at index id.
        /// </summary>
        private static void OnClanWarLoaded(ObjectId myClan, int id, ClanWar cw, Action callback)
        {
            if (Share.User.Clan == myClan)
            {
                PastWarsInfos[id] = new KeyValuePair<ClanWar, ClanInWarInfo[]>(cw, ClanInfos(cw));
                // The callback runs once per loaded war, not once after all wars have loaded.
                if (callback != null)
                    callback();
            }
        }

        /// <summary>
        /// The callback runs immediately when there is no client, no war status or no past wars.
        /// Otherwise it runs once for each profile that arrives while the user is still in the same
        /// clan.
        /// </summary>
        public static void LoadPastWars(Action callback)
        {
            if (Share.Client == null || Share.Client.Clan.War == null)
            {
                PastWarsLoaded = true;
                if (callback != null)
                    callback();
                return;
            }
            IList<ObjectId> pastWars = Share.Client.Clan.War.PastWars;
            int count = pastWars.Count;

            PastWarsInfos.Clear();
            if (count == 0)
            {
                PastWarsLoaded = true;
                if (callback != null)
                    callback();
                return;
            }

            ObjectId myClan = Share.User.Clan;
            for (int i = 0; i < count; i++)
            {
                // Reserving the slot first lets responses arriving in any order land at their own
                // index.
                PastWarsInfos.Add(default(KeyValuePair<ClanWar, ClanInWarInfo[]>));
                // Each lambda gets its own copy of the loop index instead of sharing the loop
                // variable.
                int id = i;
                Share.Client.Info.RequestClanWarProfile(pastWars[i], cw => OnClanWarLoaded(myClan, id, cw, callback));
            }

            PastWarsLoaded = true;
        }

        public static void OnTodayWarUpdated(ClanWar war)
        {
            if (!PastWarsLoaded)
                LoadPastWars(null);

            // Only a war with a different Id counts as new; updates to the same war just refresh
            // TodayWarInfos.
            if (_todayWar != null && _todayWar.Id != war.Id)
            {
                PastWarsInfos.Add(new KeyValuePair<ClanWar, ClanInWarInfo[]>(_todayWar, TodayWarInfos));
            }
            _todayWar = war;
            TodayWarInfos = ClanInfos(war);
        }

        /// <summary>
        /// Builds one entry per participant. For each battle, the attacker's clan gains
        /// rewardPoints.Key × defender points / 10000 and the defender's clan gains
        /// rewardPoints.Value × defender points / 10000. Example: Key 5000 and defender points 800
        /// give 400, with integer division truncating. The array is returned sorted by TotalRating,
        /// highest first, so positions no longer match participant order.
        /// </summary>
        public static ClanInWarInfo[] ClanInfos(ClanWar war)
        {
            int participantsCount = war.Info.Participants.Length;
            ClanInWarInfo[] clanInfos = new ClanInWarInfo[participantsCount];
            Tmp.Clear();
            for (int i = 0; i < participantsCount; i++)
            {
                ClanWarParticipant participant = war.Info.Participants[i];
                clanInfos[i] = new ClanInWarInfo(participant.Id);
                for (int j = 0; j < participant.Defenders.Length; j++)
                {
                    ClanWarDefender defender = participant.Defenders[j];
                    clanInfos[i].AddDefender(defender.Id);
                    Tmp[defender.Id] = defender.Points;
                }
            }

            foreach (ClanWarBattle battle in war.Battles.Value)
            {
                // The reward table is indexed by the battle's star count.
                KeyValuePair<int, int> rewardPoints = Share.ConfigCity.Raid.ClanWarRewardPoints[battle.Stars];

                int defenderRating = Tmp[battle.Defender];
                // AttackerClan and DefenderClan are participant indexes, which is why crediting
                // must happen before the sort.
                clanInfos[battle.AttackerClan].AddAttackerInfo(battle.Attacker, rewardPoints.Key * defenderRating / 10000);
                clanInfos[battle.DefenderClan].AddDefenderInfo(battle.Defender, rewardPoints.Value * defenderRating / 10000);
            }

            ClanInWarInfo[] arr = clanInfos;
            Array.Sort(arr, (ci1, ci2) => ci2.TotalRating.CompareTo(ci1.TotalRating));
            return arr;
        }

        /// <summary>
        /// Computes the next start in server time and converts it back to client time unless
        /// serverTime is requested.
        /// </summary>
        public static DateTime NextStart(bool serverTime = false)
        {
            DateTime now = Share.Client.ClientToServerTime(DateTime.UtcNow);
            var nextStart = ClanWarUtils.NextStart(now, Share.Client.Clan.ClanWarsDebug);
            return serverTime ? nextStart : Share.Client.ServerToClientTime(nextStart);
        }

        /// <summary>
        /// True while the user's war is still running and they joined the clan less than one war
        /// day before it ends. Example: a 24h day and a join 10h before the end give 10h &lt; 24h,
        /// so true.
        /// </summary>
        public static bool CantClanWarBecauseJustEnteredClan()
        {
            var dayLength = ClanWarUtils.DayLength(Share.Client.Clan.ClanWarsDebug);
            return Share.User.ClanWarEnd > Share.User.Now && (Share.User.ClanWarEnd - Share.User.ClanJoinTime) < dayLength;
        }

        /// <summary>
        /// Matches the two users in either attacker/defender order.
        /// </summary>
        public static bool IsUsersBattle(this ClanWarBattle battle, ObjectId user1, ObjectId user2)
        {
            return (battle.Attacker == user1 && battle.Defender == user2) ||
                   (battle.Attacker == user2 && battle.Defender == user1);
        }

        /// <summary>
        /// Gems come straight from the reward's Key. Gold is the capacity of the highest gold mine
        /// level allowed at the user's HQ level × Value / 1000, and steam equals gold. Example:
        /// capacity 200000 and Value 250 give 50000 gold and 50000 steam.
        /// </summary>
        public static Resources GetClanWarRewardResources(int league, int place)
        {
            Config config = Share.ConfigCity;
            KeyValuePair<int, int> clanWarReward = config.Raid.GetClanWarReward(league, place);

            Resources resources = Resources.Empty;
            resources.Gems = clanWarReward.Key;
            var mineLevel =
                (MineLevel)
                config.Building[SpecialBuilding.GoldMine].MaxLevelAt(BuildingsUtils.HqLevel(Share.User.City.Buildings));
            resources.Gold = mineLevel.Capacity * clanWarReward.Value / 1000;
            resources.Steam = resources.Gold;
            return resources;
        }

        public static bool AppropriateTypeForReserve(int unitId)
        {
            UnitDescription ud = Share.ConfigCity.Unit[unitId];
            // Kamikaze, healer and thief units are excluded from the reserve.
            return !ud.IsKamikadzee() && !ud.IsHealer() && !ud.IsThief();
        }

        /// <summary>
        /// Returns the league of the participant matching the info's clan, or 0 when that clan is
        /// not in the war.
        /// </summary>
        public static int GetLeagueForWar(ClanWar war, ClanInWarInfo warInfo)
        {
            int participantIndex = war.FindParticipant(warInfo.ClanId);
            if (participantIndex < 0)
                return 0;
            ClanWarParticipant participant = war.Info.Participants[participantIndex];
            return participant.League;
        }

        /// <summary>
        /// Same lookup as GetLeagueForWar, using the user's own clan.
        /// </summary>
        public static int GetMyLeagueForWar(ClanWar war)
        {
            int participantIndex = war.FindParticipant(Share.User.Clan);
            if (participantIndex < 0)
                return 0;
            ClanWarParticipant participant = war.Info.Participants[participantIndex];
            return participant.League;
        }
    }
}
