/*
 * A unit at home tied to a camp, with a local position inside that camp.
 */
using BelriNex.Model.Types;
using BelriNex.Model.User;
using UnityEngine;

namespace BelriNex.Unity.Game.Components {
    public interface IUnitAtHome {
        int DescriptionId { get; }
        CampBuilding Camp { get; }
        Vector3 CampLocalPosition { get; set; }
        /// <summary>
        /// Write-only: the camp's construction state can be set here but not read.
        /// </summary>
        bool CampUnderConstraction { set; }

        void SetPosition(CampBuilding camp, Vector3 localPos, bool inst);
        void Camp3DModelPositionChanged();
    }
}
