/*
 * Holds the entrance and special-point transforms set on a building object, and in Awake fills the
 * tree and upgrade-icon references from its own or child components when they were left
 * unassigned.
 */
using Unity;
using UnityEngine;
using BelriNex.Unity.Game.Components.Battle;

namespace BelriNex.Unity.Game.BuildingGameObject
{
    public class BuildingControlPoints : MonoBehaviour
    {
        public Transform[] Entrances;
        public Transform[] SpecialPoints;
        public BuildingRandomTrees Trees;
        public BuildingUpgradeIcon2 UpgradeIcon;

        public void Awake()
        {
            if (Trees == null)
                Trees = GetComponent<BuildingRandomTrees>();

            if (UpgradeIcon == null)
                UpgradeIcon = GetComponentInChildren<BuildingUpgradeIcon2>();
        }
    }
}
