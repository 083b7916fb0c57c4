/*
 * Places and animates the clan shields on the clan war attack screen: the user's own clan plus
 * ClanCount enemy clans. Init must run first because it creates the shield objects, wires the
 * selection callback and puts them at their default spots. Set then gives each enemy slot a clan
 * id and its rating. SelectClan records start and target positions, scales and alphas, and Update
 * moves the shields toward those targets over MoveDuration seconds.
 */
using System;
using Common.Nexus;
using BelriNex.Model.ClanWar;
using BelriNex.Unity.Game.Common;
using UnityEngine;
using Unity.Utils;
using Random = UnityEngine.Random;

namespace BelriNex.Unity.Game.Ui.ClanWar
{
    public class ClanWarShieldAnimator : MonoBehaviour
    {
        public const int ClanCount = 3;
        
        public GameObject ClanShieldPrefab;
        public RectTransform MyClanPos;
        public RectTransform ClanDefPos1;
        public RectTransform ClanDefPos2;
        public RectTransform ClanDefPos3;
        public RectTransform ClanSelectedPos;
        public RectTransform ClanUnselectedPos1;
        public RectTransform ClanUnselectedPos2;
        public RectTransform ClanUnselectedPos3;

        public float MoveDuration = 1;

        /// <summary>
        /// The arrays are parallel and indexed by enemy slot 0 to ClanCount-1. _clans[i] is the
        /// clan shown by _clanShields[i].
        /// </summary>
        private readonly ObjectId[] _clans = new ObjectId[ClanCount];
        private readonly ClanShieldPanel[] _clanShields = new ClanShieldPanel[ClanCount];

        private readonly Vector3[] _animFrom = new Vector3[ClanCount];
        private readonly Vector3[] _animScaleFrom = new Vector3[ClanCount];
        private readonly float[] _animAlphaFrom = new float[ClanCount];

        private readonly float[] _animAlphaTo = new float[ClanCount];
        private readonly RectTransform[] _animTo = new RectTransform[ClanCount];

        private Action<ObjectId> _selectClanAction;

        /// <summary>
        /// A value above 0 means an animation is running; Update sets it back to 0 when the move
        /// finishes.
        /// </summary>
        private float _animStart;
        private ClanShieldPanel _myClanShield;

        public void Set(Model.ClanWar.ClanWar myClanWar)
        {
            ObjectId myClanId = Share.User.Clan;
            int myRating = ClanWarClientUtils.GetTodayTotalRating(myClanWar, myClanId);
            // The own-clan shield gets no attack callback, so only enemy shields can start a
            // selection.
            _myClanShield.Init(Share.Client.Info.Clan.Get(myClanId, true), myRating, null);

            int i = 0;
            // Enemies fill slots in the order GetEnemy returns them. When a clan's info is not
            // loaded, the id is still stored but that shield is left as it was.
            foreach (ClanWarParticipant participant in ClanWarClientUtils.GetEnemy(myClanWar))
            {
                Model.Clan.ClanInfo clan = Share.Client.Info.Clan.Get(participant.Id, true);
                _clans[i] = participant.Id;
                if (clan != null)
                {
                    int rating = ClanWarClientUtils.GetTodayTotalRating(myClanWar, participant.Id);
                    _clanShields[i].Init(clan, rating, OnAttackClan);
                }
                i++;
            }
        }

        public void SelectClan(ObjectId clanId)
        {
            _animStart = Time.time;
            // The selection is 1-based: an id that is none of the war's clans, None included, gives
            // -1 and selected 0, which sends every shield back to its default position.
            int selected = (clanId.Valid ? Array.IndexOf(_clans, clanId) : -1) + 1;
            for (int i = 0; i < ClanCount; i++)
            {
                ClanShieldPanel clanShield = _clanShields[i];
                float alpha;
                RectTransform pos = GetDefPos(selected, i + 1, out alpha);
                // The animation starts from where each shield is now, so a new selection during a
                // running move continues from the current point without a jump.
                _animFrom[i] = clanShield.transform.position;
                _animScaleFrom[i] = clanShield.transform.localScale;
                _animAlphaFrom[i] = clanShield.Alpha;

                _animTo[i] = pos;
                _animAlphaTo[i] = alpha;
            }
        }

        /// <summary>
        /// Snaps every shield to its default place with no animation. Enemy shields use GetDefPos
        /// with selection 0, so each is fully opaque in its ClanDefPos slot.
        /// </summary>
        public void ResetPos()
        {
            Transform t = _myClanShield.transform;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            t.position = MyClanPos.position;
            for (int i = 0; i < ClanCount; i++)
            {
                t = _clanShields[i].transform;
                t.localRotation = Quaternion.identity;
                t.localScale = Vector3.one;
                float alpha;
                t.position = GetDefPos(0, i + 1, out alpha).position;
                _clanShields[i].Alpha = alpha;
            }
        }

        public void Init(Action<ObjectId> selectClanAction)
        {
            _selectClanAction = selectClanAction;
            // All shields are parented under this object. Only the own-clan shield copies its
            // anchors from MyClanPos; enemy shields get anchors later, when an animation ends.
            Transform transform = this.transform;
            GameObject graphicsObject = Instantiate(ClanShieldPrefab);
            graphicsObject.transform.SetParent(transform, false);
            _myClanShield = graphicsObject.GetComponent<ClanShieldPanel>();
            RectTransform rect = _myClanShield.RectTransform();
            rect.anchorMax = MyClanPos.anchorMax;
            rect.anchorMin = MyClanPos.anchorMin;
            for (int i = 0; i < ClanCount; i++)
            {
                graphicsObject = Instantiate(ClanShieldPrefab);
                graphicsObject.transform.SetParent(transform, false);
                _clanShields[i] = graphicsObject.GetComponent<ClanShieldPanel>();
            }

            ResetPos();
        }

        public void Update()
        {
            if (_animStart > 0)
            {
                // The progress is clamped to 0..1. For example, with MoveDuration = 1, half a
                // second after the start time is 0.5 and each shield sits halfway.
                float time = Mathf.Clamp01((Time.time - _animStart) / MoveDuration);
                if (time >= 1)
                {
                    _animStart = 0;
                }
                for (int i = 0; i < ClanCount; i++)
                {
                    ClanShieldPanel clanShield = _clanShields[i];
                    RectTransform rect = clanShield.RectTransform();
                    RectTransform to = _animTo[i];
                    // Anchors are switched only at the end, and position is set again right after,
                    // so the shield ends exactly on the target's position.
                    if (time >= 1)
                    {
                        rect.anchorMax = to.anchorMax;
                        rect.anchorMin = to.anchorMin;
                    }
                    rect.position = Vector3.Lerp(_animFrom[i], to.position, time);
                    rect.localScale = Vector3.Lerp(_animScaleFrom[i], to.localScale, time);
                    clanShield.Alpha = Mathf.Lerp(_animAlphaFrom[i], _animAlphaTo[i], time);
                }
            }
        }

        private void OnAttackClan(ClanShieldPanel obj)
        {
            // A shield that is not in the enemy array reports ObjectId.None, which the receiver
            // handles as clearing the selection.
            int i = Array.IndexOf(_clanShields, obj);
            _selectClanAction((i >= 0 ? _clans[i] : ObjectId.None));
        }

        /// <summary>
        /// pos is the 1-based selected slot (0 means none) and clan is the 1-based slot being
        /// placed. With pos 2, slot 2 goes to ClanSelectedPos at alpha 1, while slots 1 and 3 go to
        /// their unselected positions at alpha 0. Any clan value other than 1 or 2 uses the third
        /// position.
        /// </summary>
        private RectTransform GetDefPos(int pos, int clan, out float alpha)
        {
            alpha = 1;

            if (pos == 0)
            {
                switch (clan)
                {
                    case 1:
                        return ClanDefPos1;
                    case 2:
                        return ClanDefPos2;
                    default:
                        return ClanDefPos3;
                }
            }

            if (pos == clan)
            {
                return ClanSelectedPos;
            }
            alpha = 0;
            switch (clan)
            {
                case 1:
                    return ClanUnselectedPos1;
                case 2:
                    return ClanUnselectedPos2;
                default:
                    return ClanUnselectedPos3;
            }
        }
    }
}
