/*
 * Lays out one camp's units: land units on a grid owned by a LandPlacer, and small and big air
 * units on their own placers. UnitInfos records, per type, which cells are taken. Single units
 * arrive through AddUnit and are placed at once. Batches arrive through AddUnits, which only
 * counts them and returns rebuild bits that come back later as ReorderLand, ReorderSmallAir or
 * ReorderBigAir. The land grid moves from the Wide to the Tight layout as it fills. Update follows
 * the camp model's position and, at random intervals while the camp is not under construction,
 * swaps two units of one type.
 */
using System.Collections.Generic;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Components;
using UnityEngine;

namespace BelriNex.Unity.Game.UserScenes.ArmyCamp
{
	public class CampPlacer
	{
		private readonly ArmyCampManager _manager;
		public readonly CampBuilding Camp;
		private Transform _campTransform;
		internal readonly Vector3 BottomLeft;

		private static readonly Vector3 HalfCampSize = new Vector3(2.34f, 0, 2.34f);
		private Vector3 _lastCampPos;

		internal static readonly Dictionary<int, List<IUnitAtHome>> Tmp = new Dictionary<int, List<IUnitAtHome>>();
		/// <summary>
		/// Land infos carry the current grid's Cols and Rows, which ResetLandPlacer refreshes on a
		/// grid change.
		/// </summary>
		internal readonly Dictionary<int, CampUnitsInfoBase> UnitInfos;


		private float _nextTimeToSwapUnits;
		private bool _underConstruction;
		private LandPlacer _landPlacer;
		private readonly SmallAirUnitPlacer _smallAirPlacer;
		private readonly BigAirUnitPlacer _bigAirPlacer;

		private static bool _inited;
		public readonly List<IUnitAtHome> Units = new List<IUnitAtHome>();

		public CampPlacer(ArmyCampManager manager, CampBuilding camp, bool swap)
		{
			Init();
			_manager = manager;
			Camp = camp;
			_campTransform = manager.Get3DModel(camp);
			BottomLeft = -HalfCampSize;
			if (_campTransform != null)
				_lastCampPos = _campTransform.position;
			_landPlacer = CreateLandPlacer(LandPlacerType.Wide);
			_smallAirPlacer = new SmallAirUnitPlacer(this, 0.58f);
			_bigAirPlacer = new BigAirUnitPlacer(this, 0.58f);
			UnitInfos = new Dictionary<int, CampUnitsInfoBase>();
			foreach (var unit in ArmyCampUtils.Units)
				UnitInfos.Add(unit, CampUnitsInfoBase.CampUnitsInfo(unit, _landPlacer.Cols, _landPlacer.Rows));
			// Without swap the timer sits at float.MaxValue, so no swaps happen until a
			// construction change reschedules it.
			if (swap)
				SetNextTimeToSwapUnits();
			else
				_nextTimeToSwapUnits = float.MaxValue;
		}

		public int TotalPlaced
		{
			// Counts land units as the land placer counts them, each small air unit as 5 and each
			// big air unit as 20. E.g. 12 land, 2 small air and 1 big air give 42, which
			// ArmyCampManager compares with Capacity.
			get { return _landPlacer.Placed + _smallAirPlacer.Placed * 5 + _bigAirPlacer.Placed * 20; }
		}

		public int Capacity
		{
			get { return Camp.CampLevelDescription.Capacity; }
		}

		private static void Init()
		{
			if (!_inited)
			{
				foreach (var unit in ArmyCampUtils.Units)
					Tmp.Add(unit, new List<IUnitAtHome>());
				_inited = true;
			}
		}

		private LandPlacer CreateLandPlacer(LandPlacerType type)
		{
			if (type == LandPlacerType.Tight)
				return new LandPlacer(this, 0.45f, 10, 10, type);
			return new LandPlacer(this, 0.58f, 8, 8, type);
		}


		/// <summary>
		/// Counts cells, not units: a big land unit adds four ids.
		/// </summary>
		public int UnitsPlaced(int unit)
		{
			return UnitInfos[unit].CoordIds.Count;
		}

		private UnitPlacer GetPlacer(int type)
		{
			if (ArmyCampUtils.IsBigAir(type))
				return _bigAirPlacer;
			if (ArmyCampUtils.IsSmallAir(type))
				return _smallAirPlacer;
			return _landPlacer;
		}

		/// <summary>
		/// Switches the land grid to the given type, but only if the type differs and, when a model
		/// is given, the current placer can reorder that type. The infos get the new size before
		/// PlaceUnits moves the old placer's units, plus model, across. Returns true only when the
		/// new grid took over.
		/// </summary>
		private bool ResetLandPlacer(LandPlacerType newPlacerType, IUnitAtHome model, bool inst)
		{
			if (_landPlacer.Type != newPlacerType)
			{
				if (model == null || _landPlacer.CanReorder(model.DescriptionId))
				{
					var newPlacer = CreateLandPlacer(newPlacerType);
					foreach (var info in UnitInfos)
					{
						var landInfo = info.Value as CampLandUnitsInfo;
						if (landInfo != null)
						{
							landInfo.Cols = newPlacer.Cols;
							landInfo.Rows = newPlacer.Rows;
						}
					}
					if (newPlacer.PlaceUnits(_landPlacer, model, inst))
					{
						_landPlacer = newPlacer;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// A full placer refuses the unit, except that a land unit may still fit by switching to
		/// the Tight grid. The first unit of a type gets a fresh place id and later ones use
		/// GetPlaceId; a negative id hands the unit to the placer's Reorder.
		/// </summary>
		public bool AddUnit(IUnitAtHome model, bool inst)
		{
			var placer = GetPlacer(model.DescriptionId);
			if (!placer.CanPlace(model.DescriptionId))
				return placer is LandPlacer && ResetLandPlacer(LandPlacerType.Tight, model, inst);

			var id = UnitInfos[model.DescriptionId].CoordIds.Count == 0 ? placer.GetNewPlaceId(model.DescriptionId) :
				placer.GetPlaceId(model.DescriptionId, false);
			if (id < 0)
				return placer.Reorder(model, inst);

			placer.PlaceUnit(model, id, inst);
			return true;
		}

		/// <summary>
		/// With two or more units, only counts them into the placers and Units and returns rebuild
		/// bits for the groups touched, plus NeedToInstantRebuild when inst is set. A single unit
		/// is placed directly and returns 0.
		/// </summary>
		public int AddUnits(List<IUnitAtHome> models, bool inst)
		{
			if (models.Count == 0)
				return 0;
			if (models.Count == 1)
			{
				AddUnit(models[0], inst);
				return 0;
			}


			var result = 0;
			for (var i = 0; i < models.Count; i++)
			{
				var unit = models[i].DescriptionId;
				if (ArmyCampUtils.IsSmallAir(unit))
				{
					result |= ArmyCampManager.NeedToRebuildSmallAirFlag;
					_smallAirPlacer.Placed++;
				}
				else if (ArmyCampUtils.IsBigAir(unit))
				{
					result |= ArmyCampManager.NeedToRebuildBigAirFlag;
					_bigAirPlacer.Placed++;
				}
				else
				{
					result |= ArmyCampManager.NeedToRebuildLandFlag;
					_landPlacer.IncPlaced(ArmyCampUtils.Size(unit));
				}

				Units.Add(models[i]);
			}

			if (inst)
				result |= ArmyCampManager.NeedToInstantRebuild;

			return result;
		}

		public int RemoveUnit(IUnitAtHome unit)
		{
			var type = unit.DescriptionId;
			var placer = GetPlacer(type);
			if (placer.RemoveUnit(unit))
			{
				if (ArmyCampUtils.IsBigAir(type))
					return ArmyCampManager.NeedToRebuildBigAirFlag;
				if (ArmyCampUtils.IsSmallAir(type))
					return ArmyCampManager.NeedToRebuildSmallAirFlag;
				return ArmyCampManager.NeedToRebuildLandFlag;
			}
			return 0;
		}


		/// <summary>
		/// Moves the unit at tmpModels[coordId] to slot dicId of its type's Tmp list, swapping it
		/// with the unit already there, which takes over the moved unit's camp position. When that
		/// displaced unit lands at a lower index, it also takes the moved unit's cells in models
		/// and its entry in Units. Nothing happens if the cell is empty, holds another type, or the
		/// unit is already at dicId.
		/// </summary>
		internal void SwapModels(int type, int dicId, int coordId, IUnitAtHome[] models, IUnitAtHome[] tmpModels, bool inst)
		{
			var model = tmpModels[coordId];
			List<IUnitAtHome> list;
			if (model == null || model.DescriptionId != type || !Tmp.TryGetValue(type, out list) || list[dicId] == model) return;
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i] == model)
				{
					list[i] = list[dicId];
					list[i].SetPosition(model.Camp, model.CampLocalPosition, inst);
					if (i < dicId)
					{
						var coord = -1;
						var coords = UnitInfos[type].CoordIds;
						for (var j = 0; j < coords.Count; j++)
							if (models[coords[j]] == model)
							{
								coord = coords[j];
								break;
							}
						if (coord >= 0)
						{
							models[coord] = list[i];
							if (ArmyCampUtils.IsBigLand(type))
								models[coord + 1] = models[coord + _landPlacer.Cols]
								                    = models[coord + _landPlacer.Cols + 1] = list[i];
							// replace unit in Units
							for (int j = 0; j < Units.Count; j++)
							{
                                if (Units[j] == model)
								{
								    Units[j] = list[i];
									break;
								}
							}
						}
					}

					list[dicId] = model;
					break;
				}
			}
		}


		public void ReorderLand(bool inst)
		{
			// Up to 50 placed land units use Wide and more use Tight; if the switch succeeds, the
			// new placer has already laid the units out.
			var type = _landPlacer.Placed <= 50 ? LandPlacerType.Wide : LandPlacerType.Tight;
			if (ResetLandPlacer(type, null, inst))
				return;
			_landPlacer.ReorderAll(null, inst);
		}

		public void ReorderSmallAir(bool inst)
		{
			_smallAirPlacer.Reorder(null, inst);
		}

		public void ReorderBigAir(bool inst)
		{
			_bigAirPlacer.Reorder(null, inst);
		}

		/// <summary>
		/// After a finished construction, returns the result of UpdateFilledCoords, and a true
		/// result makes ArmyCampManager redistribute all units; other reasons return false.
		/// </summary>
		public bool ConstructionStatusChanged(BuildingChangeReason changeReason)
		{
			_underConstruction =  changeReason == BuildingChangeReason.ConstructionStarted;
			if (!_underConstruction)
				SetNextTimeToSwapUnits();
			for (var i = 0; i < Units.Count; i++)
				Units[i].CampUnderConstraction = _underConstruction;

			if (changeReason == BuildingChangeReason.Constructed)
			{
				var cornered = _landPlacer.UpdateFilledCoords();
                ReorderLand(true);
				return cornered;
			}

			return false;
		}




		public void Update()
		{
			var camp3DModelChanged = false;
			if (_campTransform == null)
			{
				_campTransform = _manager.Get3DModel(Camp);
				camp3DModelChanged = true;
			}

			if (_campTransform != null)
			{
				var pos = _campTransform.position;
				if (_lastCampPos != pos || camp3DModelChanged)
				{
					_lastCampPos = pos;
					for (int i = 0; i < Units.Count; i++)
						Units[i].Camp3DModelPositionChanged();
				}
			}

			if (!_underConstruction && Time.time > _nextTimeToSwapUnits && Units.Count > 0)
			{
				SwapUnits();
				SetNextTimeToSwapUnits();
			}
		}

		/// <summary>
		/// Picks a random unit and a random cell of its type and swaps the two units' camp
		/// positions. It stops if the type has at most one cell, or if the cell is empty, holds the
		/// same unit or holds a FakeUnit.
		/// </summary>
		private void SwapUnits()
		{
			var unit = Units[Random.Range(0, Units.Count)];
			var unitInfo = UnitInfos[unit.DescriptionId];
			if (unitInfo.CoordIds.Count <= 1) return;
			var coord = unitInfo.CoordIds[Random.Range(0, unitInfo.CoordIds.Count)];
			IUnitAtHome anotherUnit = null;
			if (ArmyCampUtils.IsLand(unit.DescriptionId))
				anotherUnit = _landPlacer.UnitModels[coord];
			else if (ArmyCampUtils.IsSmallAir(unit.DescriptionId))
				anotherUnit = _smallAirPlacer.Models[coord];
			else if (ArmyCampUtils.IsBigAir(unit.DescriptionId))
				anotherUnit = _bigAirPlacer.Models[coord];

			if (anotherUnit == null || unit == anotherUnit || anotherUnit.DescriptionId == ArmyCampUtils.FakeUnit)
				return; // can happend if big is in reordering
 
			var pos = unit.CampLocalPosition;
			unit.CampLocalPosition = anotherUnit.CampLocalPosition;
			anotherUnit.CampLocalPosition = pos;
		}

		private void SetNextTimeToSwapUnits()
		{
			// Random.Range with ints excludes the upper bound, so the next swap is 5 to 14 seconds
			// away.
			_nextTimeToSwapUnits = Time.time + Random.Range(5, 15);
		}

		public void Clear()
		{
			foreach (var info in UnitInfos)
				info.Value.Clear();
			_landPlacer.Clear();
			_smallAirPlacer.Clear();
			_bigAirPlacer.Clear();
			Units.Clear();
			ResetLandPlacer(LandPlacerType.Wide, null, true);
		}
	}
}
