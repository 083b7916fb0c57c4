/*
 * Extends the cell model with the content the cell represents, holding either cell content or
 * event content but never both. It forwards fight start, fight end and death animations to a
 * PveFightMobAnimator on the model. A fight start requested before the model exists is remembered
 * and replayed once the asset load sets the model.
 */
using System;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using UnityEngine;
using Vector = Common.Geometry.Vector;

namespace BelriNex.Unity.Game.Components.Pve
{
    public class PveMonsterComponent : PveModelComponent
    {
        private ICellContent _cellContent;
        private IPveEventContent _eventContent;
        private bool _startFightAfterModelLoaded;
        private GameObject _startFightAfterModelLoadedShip;

        public PveMonsterComponent(Vector position, Transform parent)
            : base(position, parent)
        {
        }

        public ICellContent CellContent
        {
            get { return _cellContent; }
            // A non-null value clears the event content; null leaves it alone, which stops the two
            // setters from calling each other endlessly.
            set
            {
                _cellContent = value;
                if (value != null)
                    EventContent = null;
            }
        }

        public IPveEventContent EventContent
        {
            get { return _eventContent; }
            set
            {
                _eventContent = value;
                if (value != null)
                    CellContent = null;
            }
        }

        public void Init(GameObject prefab, ICellContent cellContent, IPveEventContent eventContent)
        {
            Prefab = prefab;
            CellContent = cellContent;
            // Assigned last, so a non-null event content wins when both are passed.
            EventContent = eventContent;
        }

        public void AnimateFightStart(GameObject ship, float duration = 0, float pause = 0)
        {
            // Makes the model visible before the fight animation starts.
            AnimateScale(false);
            if (Model != null)
            {
                _startFightAfterModelLoaded = false;
                var anim = Model.GetComponent<PveFightMobAnimator>();
                if (anim != null)
                    anim.AnimateFightStart(ship, duration, pause);
                else
                    Debug.LogError("Start fight, but undefined PveFightMobAnimator at " + global::Unity.Utils.Utils.FullName(Model), Model);
            }
            else
            {
                _startFightAfterModelLoaded = true;
                // Duration and pause are not kept, so the replay after loading uses zero for both.
                _startFightAfterModelLoadedShip = ship;
            }
        }

        public void AnimateFightDone(float duration)
        {
            // Cancels any pending fight start that was waiting for the model.
            _startFightAfterModelLoaded = false;
            if (Model != null)
            {
                var anim = Model.GetComponent<PveFightMobAnimator>();
                if (anim != null)
                    anim.AnimateFightDone(duration);
            }
        }

        public override void OnAssetLoaded(string prefabName, UnityEngine.Object asset)
        {
            base.OnAssetLoaded(prefabName, asset);
            if (_startFightAfterModelLoaded)
                AnimateFightStart(_startFightAfterModelLoadedShip);
        }

        public override string ToString()
        {
            if (EventContent != null)
                return EventContent.GetType().Name + " " + EventContent;
            if (CellContent != null)
                return CellContent.GetType().Name + " " + CellContent;
            return "null";
        }

        /// <summary>
        /// Returns false when there is no model or no animator; otherwise returns whatever the
        /// animator reports.
        /// </summary>
        public bool ShowDeath()
        {
            if (Model != null)
            {
                var anim = Model.GetComponent<PveFightMobAnimator>();
                if (anim != null)
                    return anim.ShowDeath();
            }
            return false;
        }
    }
}
