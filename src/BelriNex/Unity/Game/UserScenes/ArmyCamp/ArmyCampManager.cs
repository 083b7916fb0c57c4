/*
 * Spreads home-scene units across the army camps and decides when each camp re-lays its units.
 * Each camp has a CampPlacer and a scratch list in _tmp at the same index. AddUnit places a single
 * unit at once, while AddUnits and RemoveUnit mostly just record per-camp rebuild bits in
 * _rebuildFlag. Update runs the reorders those bits ask for, clears the bits and then ticks every
 * camp. Construction events either add a camp or trigger a full redistribution.
 */
using System.Collections.Generic;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Ui.Home;
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.UserScenes.ArmyCamp
{
	public class ArmyCampManager
	{
		private readonly List<CampPlacer> _camps = new List<CampPlacer>();
		private readonly IUserHomeScene _scene;

		/// <summary>
		/// Scratch buckets for AddUnits, indexed like _camps; AddCamp adds one per camp.
		/// </summary>
		private readonly List<List<IUnitAtHome>> _tmp = new List<List<IUnitAtHome>>();

		public const int NeedToRebuildLandFlag = 1;
		public const int NeedToRebuildSmallAirFlag = 2;
		public const int NeedToRebuildBigAirFlag = 4;
		public const int NeedToInstantRebuild = 128;
		/// <summary>
		/// Holds one byte of rebuild bits per camp, with camp i starting at bit 8·i; e.g. land plus
		/// instant for camp 1 is (1 | 128) &lt;&lt; 8 = 33024. The instant bit makes Update pass
		/// inst = true to that camp's reorders.
		/// </summary>
		private int _rebuildFlag;
		private const int CampFlagOffset = 8;
		private const int CampFlagMask = 255;


		public ArmyCampManager(IUserHomeScene scene)
		{
			_scene = scene;
		}

		public Transform Get3DModel(ICityObject target)
		{
			var building = target as Building;
			if (building == null)
				return null;

			var container = _scene.GetBuildingContainer(building);
			if (container == null)
				return null;

			var modelComponent = container.Get<I3DModelComponent>();
			return modelComponent != null ? modelComponent.Root.transform : null;
		}

		public void AddCamp(CampBuilding camp)
		{
			_camps.Add(new CampPlacer(this, camp, _scene is HomeScene)); // swap units only for main scene
			_tmp.Add(new List<IUnitAtHome>());
		}

		public void RemoveCamp(CampBuilding camp)
		{
			for (var j = 0; j < _camps.Count; j++)
				if (_camps[j].Camp == camp)
				{
					_camps.RemoveAt(j);
					break;
				}
		}


		/// <summary>
		/// Places one unit at once. Among camps with room, the one holding the fewest units of this
		/// type wins, with ties going to the lower TotalPlaced. If every camp is full, the fullest
		/// one is asked and may still reorder or refuse. Returns false when there are no camps.
		/// </summary>
		public bool AddUnit(IUnitAtHome model, bool inst)
		{
			// Holds the chosen camp's TotalPlaced, negated while only full camps have been seen.
			// int.MinValue negates to itself in unchecked arithmetic, so the first full camp
			// qualifies, and any camp with room replaces a full one.
			var maxFreePlace = int.MinValue;
			var minAdded = int.MaxValue;
			var camp1 = -1;
			var camp2 = -1;

			for (var i = 0; i < _camps.Count; i++)
			{
				var placed = _camps[i].TotalPlaced;
				if (_camps[i].Capacity > placed)
				{ // there are free places
					if (maxFreePlace < 0 || maxFreePlace > placed)
					{ // camps[i] has bigger free plase
						maxFreePlace = placed;
						camp1 = i;
					}
					var added = _camps[i].UnitsPlaced(model.DescriptionId);
					if (added < minAdded || (added == minAdded && _camps[camp2].TotalPlaced > placed))
					{ // camps[i].added is less then in camps[j]
						minAdded = added;
						camp2 = i;
					}
				}
				else if (maxFreePlace < 0 && -maxFreePlace < placed)
				{ // all are filled
					maxFreePlace = -placed;
					camp1 = i;
				}
			}

			return camp2 >= 0 ? _camps[camp2].AddUnit(model, inst) : camp1 >= 0 && _camps[camp1].AddUnit(model, inst);

		}

		/// <summary>
		/// Deals a batch round-robin starting at the least filled camp, tracking each camp's room
		/// with UnitSize. A unit too big for the camp whose turn it is goes to the camp with most
		/// room left, or stays there if none has room. Example: TotalPlaced 10, 4 and 7 send units
		/// to camps 1, 2, 0, 1 and so on.
		/// </summary>
		public void AddUnits(List<IUnitAtHome> models, bool inst)
		{
			if (models.Count == 0)
				return;
			if (models.Count == 1)
			{
				AddUnit(models[0], inst);
				return;
			}

			var campsCount = _camps.Count;
			if (campsCount == 0) return;

			var min = int.MaxValue;
			var ii = -1;

			var free = new int[campsCount];

			int i;
			for (i = 0; i < campsCount; i++)
			{
				if (_camps[i].TotalPlaced < min)
				{
					min = _camps[i].TotalPlaced;
					ii = i;
				}
				free[i] = _camps[i].Capacity - _camps[i].TotalPlaced;
				_tmp[i].Clear();
			}

			for (i = 0; i < models.Count; i++)
			{
				var size = ArmyCampUtils.UnitSize(models[i].DescriptionId);
				var j = ii % campsCount;
				if (free[j] < size)
				{
					var maxFree = 0;
					for (var k = 0; k < campsCount; k++)
						if (free[k] > maxFree)
						{
							maxFree = free[k];
							j = k;
						}
				}

				_tmp[j].Add(models[i]);
				free[j] -= size;
				ii++;

			}

			for (i = 0; i < campsCount; i++)
				_rebuildFlag |= _camps[i].AddUnits(_tmp[i], inst) << CampFlagOffset * i;
		}


		public void RemoveUnit(IUnitAtHome unit)
		{
			for (var i = 0; i < _camps.Count; i++)
			{
				if (_camps[i].Units.Contains(unit))
				{
					_rebuildFlag |= _camps[i].RemoveUnit(unit) << CampFlagOffset * i;
					return;
				}
			}

		}



		private bool Contains(CampBuilding camp)
		{
			for (var i = 0; i < _camps.Count; i++)
				if (_camps[i].Camp == camp)
				{
					return true;
				}

			return false;
		}


		private void RearrangeAll()
		{
			var units = new List<IUnitAtHome>();
			for (var i = 0; i < _camps.Count; i++)
			{
				units.AddRange(_camps[i].Units);
				_camps[i].Clear();
			}
			AddUnits(units, false);
		}

		/// <summary>
		/// A newly constructed camp joins and all units are redistributed; for a known camp, a true
		/// result from ConstructionStatusChanged also redistributes them.
		/// </summary>
		public void CampBuildingChanged(CampBuilding camp, BuildingChangeReason changeReason)
		{
			if (changeReason == BuildingChangeReason.Constructed && !Contains(camp))
			{
				AddCamp(camp);
				RearrangeAll();
				return;
			}

			for (var i = 0; i < _camps.Count; i++)
				if (_camps[i].Camp == camp)
				{
					if (_camps[i].ConstructionStatusChanged(changeReason))
						RearrangeAll();

					break;
				}
		}

		public void Update()
		{
			if (_rebuildFlag != 0)
			{
				for (var i = 0; i < _camps.Count; i++)
				{
					var flags = (_rebuildFlag >> (CampFlagOffset * i)) & CampFlagMask;
					var inst = (flags & NeedToInstantRebuild) != 0;
					if ((flags & NeedToRebuildBigAirFlag) != 0)
						_camps[i].ReorderBigAir(inst);
					if ((flags & NeedToRebuildSmallAirFlag) != 0)
						_camps[i].ReorderSmallAir(inst);
					if ((flags & NeedToRebuildLandFlag) != 0)
						_camps[i].ReorderLand(inst);
				}
				_rebuildFlag = 0;
			}

			for (int i = 0; i < _camps.Count; i++)
				_camps[i].Update();
		}

		public void Clear()
		{
			_camps.Clear();
		}
	}
}
