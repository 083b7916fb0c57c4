/*
 * Turns clan war member infos into scroll rows. SetItems sorts the list and builds one
 * ClanWarMemberContent per member, with its 1-based place, the clan's league and a row size. It
 * marks the current user's row for scrolling and hands the rows to the base SetContent. The
 * scrollbar appears only above 9 rows.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.ClanWar;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui.Scroll;
using Unity.GameEngine;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.ClanWar
{
    using ClanWar = Model.ClanWar.ClanWar;

    [Serializable]
    public class ClanWarMembersScrollOptimizer : VerticalScrollOptimizer<ClanWarMemberContent, ClanWarsMemeber>
    {
        public GameObject Prefab;
        public bool SizeFromPrefab;
        [HidableField("UseRawSize", false)]
        public Vector2 RawSize = new Vector2(707f, 100f);

        /// <summary>
        /// Rows use RawSize unless a Prefab is set and SizeFromPrefab is on.
        /// </summary>
        public bool UseRawSize
        {
            get
            {
                return Prefab == null || !SizeFromPrefab;
            }
        }
     
        public void SetItems(ClanWar war, ObjectId clan, List<ClanWarMemberInfo> items, string listId)
        {
            var contents = new List<ClanWarMemberContent>();
            // Reset to -1 on each call; it stays at -1 when the current user is not in the list.
            ItemIdToScroll = -1;
            if (items != null)
            {
                // List.Sort works in place, so the caller's list is reordered too.
                items.Sort(CompareInfos);
                var itemSize = UseRawSize ?
                    RawSize : ItemSize(Prefab, RawSize);
                var league = war.Info.Participants[war.FindParticipant(clan)].League;
                for (var i = 0; i < items.Count; i++)
                {
                    var member = items[i];
                    var number = i+1;
                    var mc = new ClanWarMemberContent(war, member.Id, clan, number, member.AttackRating, member.DefenceRating, member.IsDefender, itemSize, league);
                    contents.Add(mc);
                    if (member.Id == Share.User.Id)
                    {
                        ItemIdToScroll = i;
                    }
                }
            }
            SetContent(contents, listId);
            Scrollbar.gameObject.SetActive(contents.Count > 9);
        }

        /// <summary>
        /// Orders by TotalRating high to low, then DefenceRating high to low, then Id ascending.
        /// Two members at 100 total with defence 40 and 60 put the one with 60 first.
        /// </summary>
        private int CompareInfos(ClanWarMemberInfo info1, ClanWarMemberInfo info2)
        {
            var ret = info2.TotalRating.CompareTo(info1.TotalRating);
            if (ret != 0)
            {
                return ret;
            }
            ret = info2.DefenceRating.CompareTo(info1.DefenceRating);
            return ret != 0 ? ret : info1.Id.CompareTo(info2.Id);
        }

        protected override ClanWarsMemeber GetNewEntry()
        {
            return GetNewEntry(Prefab, 1);
        }
    }
}
