/*
 * Shows a short-lived target icon over a building, keyed by building id in a static end-time map
 * shared by all instances. The first request for a building creates the component. Later requests
 * only push its end time 0.45 s ahead, and Update enables the icon until that time passes.
 */
using System.Collections.Generic;
using static Unity.Utils.PoolManager;
using BelriNex.Unity.Game.Ui;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle
{
    public class UnitTargetComponent : UiOverModel
    {
        #region Constats

        private const float TargetLifeTime = 0.45f;

        #endregion

        #region Static stuff

        /// <summary>
        /// Entries are removed only by ClearTargetsTimer, so at most one component per building is
        /// created between clears.
        /// </summary>
        private static readonly Dictionary<int, float> TargetIconsEndTime = new Dictionary<int, float>();

        #endregion

        #region Fields

        private readonly int _buildingId;

        #endregion

        #region Constructors

        public UnitTargetComponent(int buildingId, GameObject buildingModel, PooledObject targetIcon)
            : base(buildingModel, targetIcon)
        {
            _buildingId = buildingId;
            TargetIconsEndTime[buildingId] = Time.time + TargetLifeTime;
            LocalOffsetBoundsScale = 0.5f;
            OffsetFromCamera = 0;
        }

        #endregion

        #region Methods

        #region Overrided methods

        public override void Update()
        {
            // Expects an entry for this building, which the constructor adds.
            Enabled = TargetIconsEndTime[_buildingId] >= Time.time;
            base.Update();
        }

        #endregion

        public static bool CheckCreateTargetAt(int buildingId)
        {
            float endTime;
            if (!TargetIconsEndTime.TryGetValue(buildingId, out endTime)) return true;
            TargetIconsEndTime[buildingId] = Time.time + TargetLifeTime;
            return false;
        }

        public static void ClearTargetsTimer()
        {
            TargetIconsEndTime.Clear();
        }

        #endregion
    }
}
