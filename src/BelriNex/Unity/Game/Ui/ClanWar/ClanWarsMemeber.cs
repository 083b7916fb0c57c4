/*
 * Holds and renders one row of the clan war member ranking in a scroll list. ClanWarMemberContent
 * is a read-only record of a member's place, ratings, defender flag, league and size, together
 * with the war it belongs to. ClanWarsMemeber turns that content into labels and colours in
 * ApplyContent. It also marks members the current user has shared a battle with and opens their
 * battle list on click.
 */
using BelriNex.Model.ClanWar;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui.Scroll;
using Unity.Utils;
using Unity.Utils.UiGraphics;
using TMPro;
using UnityEngine;
using Common.Nexus;

namespace BelriNex.Unity.Game.Ui.ClanWar
{
    public class ClanWarMemberContent : IScrollItemContent
    {
        public ClanWarMemberContent(Model.ClanWar.ClanWar war, ObjectId id, ObjectId clan, int place, int attackRating, int defenceRating, bool isDefender, Vector2 size, int league)
        {
            War = war;

            Id = id;
            ClanId = clan;
            Place = place;
            AttackRating = attackRating;
            DefenceRating = defenceRating;
            IsDefender = isDefender;
            Size = size;
            League = league;
        }

        public Vector2 Size { get; private set; }
        public Model.ClanWar.ClanWar War { get; private set; }
        public ObjectId Id { get; private set; }
        public ObjectId ClanId { get; private set; }
        public int Place { get; private set; }
        public int AttackRating { get; private set; }
        public int DefenceRating { get; private set; }
        /// <summary>
        /// Computed on each read, so it always equals attack plus defence, including for
        /// non-defenders, whose defence rating is not shown.
        /// </summary>
        public int TotalRating { get { return AttackRating + DefenceRating; } }
        public bool IsDefender { get; private set; }
        public int League { get; private set; }
    }

    public class ClanWarsMemeber : RealScrollItem<ClanWarMemberContent>
    {
        public TextMeshProUGUI Place;
        public UserLabelScript User;

        public TextMeshProUGUI AttackRating;
        public TextMeshProUGUI DefenceRating;
        public TextMeshProUGUI DefenceText;
        public TextMeshProUGUI TotalRating;

        public ImageUv1 Background;
        public UnityEngine.UI.Image PlaceBackground;

        public void Start()
        {
            UnityEngine.UI.LayoutRebuilder.MarkLayoutForRebuild(Rect);
        }

        /// <summary>
        /// The current user's own row never counts. Other rows count when any battle in the war is
        /// between the current user and that member.
        /// </summary>
        static bool HasAttacks(Model.ClanWar.ClanWar war, ObjectId user)
        {
            if (Share.User.Id == user)
            {
                return false;
            }

            for (int i = 0; i < war.Battles.Value.Count; ++i)
            {
                if (war.Battles.Value[i].IsUsersBattle(Share.User.Id, user))
                {
                    return true;
                }
            }

            return false;
        }

        protected override void ApplyContent()
        {
            User.SetUser(Content.Id, Content.ClanId, Content.League, null, true);

            // Row colour: green for the current user, dark beige for a defender, light beige for
            // anyone else.
            Background.color = (Content.Id == Share.User.Id) ? ConfigGraphics.UiGradientGreenColor :
                (Content.IsDefender ? ConfigGraphics.UiGradientDarkBeigeColor : ConfigGraphics.UiGradientLightBeigeColor);
            
            Place.text = Content.Place.ToString();
            AttackRating.text = Content.AttackRating.ToString();
            // The defence value and its caption show only for defenders, but the total still
            // includes DefenceRating.
            if (Content.IsDefender)
            {
                DefenceRating.gameObject.SetActive(true);
                DefenceText.gameObject.SetActive(true);
                DefenceRating.text = Content.DefenceRating.ToString();
            }
            else
            {
                DefenceRating.gameObject.SetActive(false);
                DefenceText.gameObject.SetActive(false);
            }
            TotalRating.text = Content.TotalRating.ToString();

            PlaceBackground.gameObject.SetActive(HasAttacks(Content.War, Content.Id));
        }

        public void OnMemberPlaceClick()
        {
            // Passes the name as shown by the user label, so the menu header matches the row.
            ClanBattlesMenuLayer.Open(Content.War, Content.Id, User.GetUserName());
        }
    }
}
