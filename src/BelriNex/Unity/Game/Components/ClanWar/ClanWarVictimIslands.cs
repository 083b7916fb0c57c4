/*
 * Builds a 3D view of the enemy clans in a clan war, with one island per defender placed from an
 * IslandPositions asset, and drives the camera between an overview and each clan. Set clears the
 * previous islands and fills clan slots in the order ClanWarClientUtils.GetEnemy returns them. For
 * each slot it reuses or creates a parent group, adds a center building the first time that slot
 * is built, and creates one component container per defender holding a UInfo, an island model and
 * an HQ model. SelectClan puts user icons on the chosen clan's islands and moves the camera there.
 * Clicks on icons or islands come back through the callback given to Init. Camera numbers are 0
 * for the overview and n for the clan in slot n-1.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model;
using BelriNex.Model.ClanWar;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Islands;
using BelriNex.Unity.Game.Ui;
using Unity.Bundles;
using Unity.Utils;
using UnityEngine;
using Common.Nexus;

namespace BelriNex.Unity.Game.Components.ClanWar
{
	public class ClanWarVictimIslands : MonoBehaviour
	{
		/// <summary>
		/// Sizes the three per-slot arrays below; it matches the three ClanData slots of
		/// ConfigIslandPosition, whose GetClanData throws for any index above 2.
		/// </summary>
		private const int ClansCount = 3;
		/// <summary>
		/// Speed passed to Camera3D.MoveTo when a clan is selected; ResetCamera passes 100 instead.
		/// </summary>
		private const float CameraSpeedMove = 4f;
		/// <summary>
		/// Side length of the square shadow area centered on a clan's center island, in group-local
		/// units; UpdateShadowBoundaries extends 1.2 to each side.
		/// </summary>
		private const float ShadowRectWidth = 2.4f;
		private const string ClanWarsCenterBuildingPrefabName = "CW_CenterIsland";

		public ConfigIslandPosition IslandPositions;
		/// <summary>
		/// One container per defender island, created lazily by AddBuilding and destroyed and
		/// cleared at the start of every Set.
		/// </summary>
		private IList<Container<IComponent>> _buildingContainers;
		private PoolManager.PoolOne _poolIcons;
		/// <summary>
		/// Called with the clicked user's id, the screen position for the menu, whether the menu
		/// opens on the right side, and the user's points.
		/// </summary>
		private Action<ObjectId, Vector2, bool, int> _onClick;
		/// <summary>
		/// Camera number last moved to by MoveCameraToClan; ResetCamera returns to it, and its
		/// default of 0 means the overview.
		/// </summary>
		private int _lastCameraPos;
		/// <summary>
		/// Clan last passed to SelectClan; IsClickToIsland reads it to decide which side a menu
		/// opens on.
		/// </summary>
		private ObjectId _selectedClan;
		/// <summary>
		/// Output list reused by Update for every container's GetAllOf call.
		/// </summary>
		private readonly List<IUpdatableComponent> _tmpUpdatable = new List<IUpdatableComponent>();

        /// <summary>
        /// Enemy clan ids by slot; a slot that the current Set does not fill keeps whatever it held
        /// before.
        /// </summary>
        private readonly ObjectId[] _clanIds = new ObjectId[ClansCount];
        /// <summary>
        /// Parent transforms per slot, created on first use in CreateIslands and kept across Set
        /// calls; islands and the center building are parented here.
        /// </summary>
        private readonly Transform[] _clanGroups = new Transform[ClansCount];
		private readonly List<ClanWarBattle> _tmpBattles = new List<ClanWarBattle>();
		/// <summary>
		/// Marks slots whose center building exists; the center building is not in
		/// _buildingContainers, so Set never destroys it and it is created once per slot.
		/// </summary>
		private readonly bool[] _createdCentersBuildings = new bool[ClansCount];

		/// <summary>
		/// Identifies the defender behind an island container. Index is the island's position in
		/// the clan's IslandsPosition array, and MyVictoryStars is the best star count from the
		/// local player's battles against that defender.
		/// </summary>
		public class UInfo : IComponent
		{
            public readonly ObjectId ClanId;
			public readonly ObjectId UserId;
			public readonly int MyVictoryStars;
			public readonly int Points;
			public readonly int Index;
			public readonly int HqLevel;

            public UInfo(ObjectId clanId, ObjectId userId, int myVictoryStars, int points, int index, int hqLevel)
			{
                ClanId = clanId;
				UserId = userId;
				MyVictoryStars = myVictoryStars;
				Points = points;
				Index = index;
				HqLevel = hqLevel;
			}
		}

        /// <summary>
        /// The island containers are destroyed before the list is cleared so their objects don't
        /// outlive the list.
        /// </summary>
        public void Set(BelriNex.Model.ClanWar.ClanWar myClanWar, PoolManager.PoolOne userInfoIcons)
        {
			_poolIcons = userInfoIcons;

			if (_buildingContainers != null)
			{
				DestroyableComponentUtils.DestroyAll(_buildingContainers);
				_buildingContainers.Clear();
			}

			int i = 0;
			foreach (var clanWarParticipant in ClanWarClientUtils.GetEnemy(myClanWar))
			{
				_clanIds[i] = clanWarParticipant.Id;
				CreateIslands(myClanWar, i, clanWarParticipant);
				++i;
			}

			// A zero Scale counts as unset and leaves the current local scale unchanged.
			if (IslandPositions != null && IslandPositions.Scale != Vector3.zero)
			{
				transform.localScale = IslandPositions.Scale;
			}
        }

		/// <summary>
		/// ResetCamera runs right after the callback is stored, and with no earlier move it goes to
		/// the overview camera.
		/// </summary>
		public void Init(Action<ObjectId, Vector2, bool, int> onClick)
		{
			_onClick = onClick;
			ResetCamera();
		}

        /// <summary>
        /// Icons are removed from every island first, so only one clan shows icons at a time. An
        /// invalid or unknown id gives slot -1, so no icons are added and the camera goes to the
        /// overview. For example, a clan in slot 1 gets icons on its islands and camera number 2.
        /// </summary>
        public void SelectClan(ObjectId clanId)
        {
            int clanIndex = ClanIndex(clanId);
            ConfigIslandPosition.ClanData clanData = clanIndex < 0 ? null : IslandPositions.GetClanData(clanIndex);
            
            if (_buildingContainers != null)
            {
                for (int i = 0; i < _buildingContainers.Count; ++i)
                {
                    Container<IComponent> cont = _buildingContainers[i];
                    cont.RemoveAllOf<ClanWarUserIconComponent>(true);
        
                    if (clanId.Valid)
                    {
                        UInfo uInfo = cont.Get<UInfo>();
                        if (uInfo != null && uInfo.ClanId == clanId)
                        {
                            IslandModelComponent islandComponent = cont.Get<IslandModelComponent>();
                            if (islandComponent != null)
                            {
                                var iconComp = new ClanWarUserIconComponent(uInfo, islandComponent.Model, 
									_poolIcons.GetPooledObject((int) UIPool.ClanWarUserIcon), 
									OnUserIconClick);
                                _buildingContainers[i].Add(iconComp);
                            }
                        }
                    }
                }
            }
            
			// Maps slot to camera number: -1 becomes the overview 0, and slot 1 becomes 2.
			MoveCameraToClan(clanIndex + 1, CameraSpeedMove);
            _selectedClan = clanId;
        }

        // The clan's slot, or -1 for an id that is none of the war's clans; empty slots hold None.
        private int ClanIndex(ObjectId clanId)
        {
            return clanId.Valid ? Array.IndexOf(_clanIds, clanId) : -1;
        }

        /// <summary>
        /// Resolves the clan from the icon's own UInfo rather than _selectedClan, then reports the
        /// click through the Init callback.
        /// </summary>
        private void OnUserIconClick(ClanWarUserIconComponent comp)
        {
            UInfo uInfo = comp.Info;

			int clanIndex = Array.IndexOf(_clanIds, uInfo.ClanId);
	        ConfigIslandPosition.ClanData clanData = clanIndex < 0
						? 
						null 
						: IslandPositions.GetClanData(clanIndex);
	        bool rightSide = RightSideMenu(clanData, uInfo.Index);

			Vector2 pos = comp.PointerPos(rightSide);
	        _onClick(uInfo.UserId, pos, rightSide, uInfo.Points);
        }

		/// <summary>
		/// Right side when there is no clan data, when the user's island lies right of the clan's
		/// center island in x, or whenever chat is open. For example, island x 3 with center x 1
		/// gives true.
		/// </summary>
		private bool RightSideMenu(ConfigIslandPosition.ClanData clanData, int userIndex)
        {
	        return clanData == null ||
	               clanData.IslandsPosition[userIndex].x > clanData.CenterIslandPosition.x ||
	               Share.PrimaryScenes.Chat.IsOn;
        }

        /// <summary>
        /// Skipped when CameraPosition is the zero vector, which counts as unconfigured; speed 100
        /// moves the camera much faster than a clan selection does.
        /// </summary>
        public void ResetCamera()
        {
			if (IslandPositions != null && Share.Graphics != null && IslandPositions.CameraPosition != Vector3.zero)
			{
				MoveCameraToClan(_lastCameraPos, 100);
			}
        }

		/// <summary>
		/// Converts the screen point to world space through model coordinates and takes the first
		/// island whose root lies within 2 units in both x and z, a 4 by 4 square. The pointer
		/// comes from the island's icon if it has one, otherwise from the raw mouse position. A
		/// miss returns null, a zero pointer and rightSide true.
		/// </summary>
		public UInfo IsClickToIsland(Vector2 screenPos, out Vector2 pointerPos, out bool rightSide)
		{
			if (_buildingContainers != null)
			{
				Vector3 worldPos = View.Model2View(Share.Graphics.Camera3D.ScreenToModel(screenPos));
				
				for (int i = 0; i < _buildingContainers.Count; ++i)
				{
					Container<IComponent> cont = _buildingContainers[i];
					IslandModelComponent islandComponent = cont.Get<IslandModelComponent>();
					if (islandComponent == null)
					{
						continue;
					}

					Vector3 islandPos = islandComponent.Model.transform.position;
					if (Mathf.Abs(islandPos.x - worldPos.x) <= 2f && Mathf.Abs(islandPos.z - worldPos.z) <= 2f)
					{
						var islandWithUserIcon = cont.Get<ClanWarUserIconComponent>();
						// The side is decided by the selected clan's layout, not by the clan of
						// the island that was hit.
						int clanIndex = ClanIndex(_selectedClan);
						ConfigIslandPosition.ClanData clanData = clanIndex < 0
								? 
								null 
								: IslandPositions.GetClanData(clanIndex);
						// AddBuilding adds the UInfo before the island model, so any container
						// with an island model also holds a UInfo.
						UInfo uInfo = cont.Get<UInfo>();
						rightSide = RightSideMenu(clanData, uInfo.Index);
						pointerPos = islandWithUserIcon != null ? islandWithUserIcon.PointerPos(rightSide) : (Vector2) Input.mousePosition;
						return uInfo;
					}
				}
			}
				
			pointerPos = Vector2.zero;
			rightSide = true;
			return null;
		}

		/// <summary>
		/// Only islands that currently carry an icon, those of the selected clan, can yield a
		/// label; every other user gives null.
		/// </summary>
		public UserLabelScript FindUserLabelScript(ObjectId userId)
		{
			if (_buildingContainers != null)
			{
				foreach (var container in _buildingContainers)
				{
					UInfo uInfo = container.Get<UInfo>();
					if (uInfo != null && uInfo.UserId == userId)
					{
						ClanWarUserIconComponent comp = container.Get<ClanWarUserIconComponent>();
						if (comp != null)
						{
							return comp.UserLabelScript;
						}
					}
				}
			}
			return null;
		}

        /// <summary>
        /// Ticks every IUpdatableComponent of every island container once per frame.
        /// </summary>
        public void Update()
        {
            if (_buildingContainers != null)
            {
                for (int i = 0; i < _buildingContainers.Count; ++i)
                {
                    _buildingContainers[i].GetAllOf(_tmpUpdatable);
                    for (int j = 0; j < _tmpUpdatable.Count; ++j)
                    {
                        _tmpUpdatable[j].Update();
                    }
                }
            }
        }

		/// <summary>
		/// Requests the same center-island prefab that AddCenterBuilding loads, with no callback.
		/// </summary>
		public void PreloadBundle()
		{
			Share.PrefabLinks.Buildings.BundleObjectsList.LoadPrefab(ClanWarsCenterBuildingPrefabName, null);
		}

		/// <summary>
		/// Camera 0 uses the asset's overview camera, and n uses GetClanData(n-1). The number is
		/// recorded before moving so ResetCamera returns to it, and the shadow area follows the
		/// same number.
		/// </summary>
		private void MoveCameraToClan(int clanNumber, float cameraSpeedMove)
        {
            Vector3 cameraPosition;
            Quaternion cameraRotation;
            if (clanNumber == 0)
            {
                cameraPosition = IslandPositions.CameraPosition;
                cameraRotation = IslandPositions.CameraRotation;
            }
            else
            {
                ConfigIslandPosition.ClanData cf = IslandPositions.GetClanData(clanNumber - 1);
                cameraPosition = cf.CameraPosition;
                cameraRotation = cf.CameraRotation;
            }

			_lastCameraPos = clanNumber;
			Share.Graphics.Camera3D.MoveTo(cameraPosition, cameraRotation, cameraSpeedMove);
			UpdateShadowBoundaries(clanNumber);
        }
        
		private void UpdateShadowBoundaries(int clanNumber)
		{
			// Clamping makes the overview camera 0 use slot 0's shadow area; camera 3 maps to
			// index 2.
			int index = Mathf.Clamp(clanNumber - 1, 0, ClansCount - 1);
			Transform group = _clanGroups[index];
			if (group == null)
			{
				// No group exists yet for a slot that CreateIslands has never built.
				return;
			}
			
			ConfigIslandPosition.ClanData clanData = IslandPositions.GetClanData(index);
			float cx = clanData.CenterIslandPosition.x;
			float cz = clanData.CenterIslandPosition.z;
			float half = ShadowRectWidth * .5f;
			
			// Corners go through the group transform, which includes the Scale set on the parent.
			// For example, center (5, 0, -2) under an identity transform gives the rect (3.8,
			// -3.2, 6.2, -0.8).
			Vector3 topLeft = group.TransformPoint(cx - half, 0, cz - half);
			Vector3 bottomRight = group.TransformPoint(cx + half, 0, cz + half);

			Share.Graphics.BaseShadowRect = new Vector4(topLeft.x, topLeft.z, bottomRight.x, bottomRight.z);
		}

        /// <summary>
        /// side is the clan slot. Defenders fill IslandsPosition in order, and once the positions
        /// run out, each remaining defender is logged and skipped.
        /// </summary>
        private void CreateIslands(BelriNex.Model.ClanWar.ClanWar myClanWar, int side, ClanWarParticipant participant)
        {
			if (Share.PrefabLinks == null)
			{
				Debug.LogError("Share.PrefabLinks is null");
				return;
			}
			if (IslandPositions == null)
			{
				Debug.LogError("IslandPositions is null");
				return;
			}
			
        	ClanWarClientUtils.GetMyBattles(myClanWar, _tmpBattles);
			
			// The group is created once per slot and later Set calls reuse it.
			Transform group = _clanGroups[side];
			if (group == null)
			{
				group = new GameObject("Clan#" + side).transform;
				group.SetParent(transform, false);
				_clanGroups[side] = group;
			}

            ConfigIslandPosition.ClanData clanData = IslandPositions.GetClanData(side);
            Vector3[] islandsPosition = clanData.IslandsPosition;

            if (!_createdCentersBuildings[side])
            {
	            AddCenterBuilding(clanData.CenterIslandPosition, group);
	            _createdCentersBuildings[side] = true;
            }
			

            int buildingIndex = 0;
            foreach (ClanWarDefender member in participant.Defenders)
            {
				if (buildingIndex < islandsPosition.Length)
				{
	                // buildingIndex becomes UInfo.Index and also picks the position, which ties
	                // RightSideMenu's x comparison to this island.
	                AddBuilding(new UInfo(participant.Id, member.Id, GetMyVictory(member.Id, _tmpBattles), 
		                member.Points, buildingIndex, member.HqLevel), islandsPosition[buildingIndex], group);
	                buildingIndex++;
				}
				else
				{
					Debug.LogWarning("[ClanWarVictimIslands] Too much defenders at participant=" + participant.Id + " at war="+myClanWar.Id);
				}
            }
        }

		/// <summary>
		/// Highest stars among battles whose defender is this user, or 0 when there is none. For
		/// example, battles of 1 and 3 stars give 3.
		/// </summary>
		private int GetMyVictory(ObjectId userId, IList<ClanWarBattle> myBattles)
		{
			int stars = 0;
			foreach (var battle in myBattles)
			{
				if (battle.Defender == userId)
				{
					stars = Mathf.Max(stars, battle.Stars);
				}
			}
			return stars;
		}

        /// <summary>
        /// The container is registered with its UInfo before the island model is created, so a
        /// failed island model still leaves a container; IsClickToIsland skips it because it has no
        /// IslandModelComponent. The HQ model sits at the island root's local origin.
        /// </summary>
        private void AddBuilding(UInfo user, Vector3 buildingPos, Transform parent)
        {
            if (user == null)
                return;

            if (_buildingContainers == null)
            {
                _buildingContainers = new List<Container<IComponent>>(32);
            }
            Container<IComponent> container = new Container<IComponent>(2);
            _buildingContainers.Add(container);
            
            container.Add(user);
            
            IBuilding building = CreateFakeIslandBuilding(buildingPos);
			IslandModelComponent islandComponent =
				container.Add(IslandModelComponent.Create(building, null));
			if (islandComponent != null)
			{
				islandComponent.Root.transform.SetParent(parent, false);

				islandComponent.UpdateModel();
				
                // An HqLevel of 0 or below is shown as level 1.
                int islandLevel = Mathf.Max(1, user.HqLevel);
                IBuilding hqBuilding = CreateFakeHqBuilding(islandLevel);
                BuildingModelComponent hqModel = new BuildingModelComponent(hqBuilding, false, null, 0);
                hqModel.UpdateModel();
                hqModel.Root.transform.SetParent(islandComponent.Root.transform, false);
                hqModel.Root.transform.localPosition = Vector3.zero;
			}
        }

		/// <summary>
		/// The holder object is placed at once and the prefab is instantiated into it whenever the
		/// load callback fires. A null prefab leaves the holder empty.
		/// </summary>
		private void AddCenterBuilding(Vector3 position, Transform parent)
		{
            GameObject container = new GameObject("CenterBld");
            container.transform.SetParent(parent);
            // The local position is set after parenting, so the position is relative to the clan
            // group.
            container.transform.localPosition = position;
            
			Share.PrefabLinks.Buildings.BundleObjectsList.LoadPrefab(ClanWarsCenterBuildingPrefabName, (prefabName, prefab) =>
			{
				if (prefab == null)
				{
					return;
				}
				
                GameObject obj = UnityEngine.Object.Instantiate(prefab, container.transform) as GameObject;
                if (obj != null)
                {
                    obj.transform.localPosition = Vector3.zero;
                }
			});
		}

        /// <summary>
        /// The HQ description at the model origin, since the model is later positioned under the
        /// island root; the level is clamped to at least 1 here as well.
        /// </summary>
        private IBuilding CreateFakeHqBuilding(int level)
        {
            IBuilding userBuilding = new FakeUserBuilding
            {
                Position = new FVector(),
                Description = Share.ConfigCity.Building[SpecialBuilding.Hq],
                Level = Mathf.Max(1, level)
            };
            return userBuilding;
        }

        /// <summary>
        /// The island also uses the HQ description, with its position converted from view to model
        /// coordinates and Level left at 0.
        /// </summary>
        private IBuilding CreateFakeIslandBuilding(Vector3 buildingPos)
        {
            IBuilding userBuilding = new FakeUserBuilding
            {
                Position = View.View2Model(buildingPos),
                Description = Share.ConfigCity.Building[SpecialBuilding.Hq],
            };
            return userBuilding;
        }

        /// <summary>
        /// Minimal IBuilding that feeds the model components: fixed R0 rotation, empty fill, never
        /// under construction, and a size derived from the description.
        /// </summary>
        private class FakeUserBuilding : IBuilding
        {
            public FVector Position { get; set; }
            public Rotation Rotation => Rotation.R0;
            public FSize Size => CityObjectDescriptionUtils.Size(Description, Rotation);
            public BuildingDescription Description { get; set; }
            public int Level { get; set; }
            public BuildingFill Fill => BuildingFill.Empty;
            public bool UnderConstruction => false;

			public override string ToString()
			{
				return "User";
			}
		}
	}
}
