/*
 * Extension helpers that scan a Buildings collection to answer queries: which constructed storage
 * buildings hold a resource, whether or how many buildings of a description reach a level, which
 * building is the headquarters, a building's rank among buildings of its description, which unit
 * producer to use, and a width-weighted center. Wall-line selection starts in the Buildings
 * overloads, which pass the collection through AllBuildings as IBuilding. SelectLine then finds a
 * neighbour to fix a direction, and CollectLineBuildings walks from the anchor both ways.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User {
	public static class BuildingsUtils {
		/// <summary>
		/// Lazily yields (building index, capacity) pairs for constructed storage buildings whose
		/// current level gives a positive capacity for the resource; buildings under construction
		/// and non-storage buildings are skipped.
		/// </summary>
		public static IEnumerable<KeyValuePair<int, int>> Depositories(this Buildings buildings, ResourceId resource) {
			for (int i = 0; i < buildings.Count; i++) {
				var building = buildings[i];
				if (building.Constructed) {
					var storage = building as StorageBuilding;
					if (storage != null) {
						int capacity = storage.StorageLevelDescription.ResourceCapacity(resource);
						if (capacity > 0) {
							yield return new KeyValuePair<int, int>(building.Index, capacity);
						}
					}
				}
			}
		}

		public static IEnumerable<TValue> ConstructedBuildings<TValue>(this Buildings buildings) where TValue : class {
			for (int i = 0; i < buildings.Count; i++) {
				var building = buildings[i];
				if (building.Constructed) {
					var temp = building as TValue;
					if (temp != null) {
						yield return temp;
					}
				}
			}
		}

		/// <summary>
		/// Unlike the other lookups, this does not check Constructed, so buildings still being
		/// built are included.
		/// </summary>
		public static IEnumerable<Building> Buildings(this Buildings buildings, BuildingDescription desc) {
			for (int i = 0; i < buildings.Count; i++) {
				var building = buildings[i];
				if (building.Description == desc) {
					yield return building;
				}
			}
		}

		/// <summary>
		/// Returns the first match in collection order, or null; a minlevel of 0 or less lets any
		/// level pass.
		/// </summary>
		public static TValue ConstructedBuilding<TValue>(this Buildings buildings, int minlevel) where TValue : class {
			for (int i = 0; i < buildings.Count; i++) {
				var building = buildings[i];
				if (building.Constructed && building.Level >= minlevel) {
					var temp = building as TValue;
					if (temp != null) {
						return temp;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Resolves the special building to its description id through the config, then delegates
		/// to the id overload.
		/// </summary>
		public static bool HasBuilding(this Buildings buildings, SpecialBuilding spec, int minlevel) {
			return HasBuilding(buildings, buildings.Config.Building[spec].DescriptionId, minlevel);
		}

		public static bool HasBuilding(this Buildings buildings, int descId, int minlevel) {
			for (int i = 0; i < buildings.Count; i++) {
				Building building = buildings[i];
				if (building.Constructed && building.DescriptionId == descId && building.Level >= minlevel) {
					return true;
				}
			}
			return false;
		}

		public static int CountBuilding(this Buildings buildings, int descId, int minlevel) {
			int count = 0;
			for (int i = 0; i < buildings.Count; i++) {
				Building building = buildings[i];
				if (building.Constructed && building.DescriptionId == descId && building.Level >= minlevel) {
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Counts buildings whose id appears in descriptions. A building passes if it is at
		/// minlevel, or, when allowIncomlete is set, if it is under construction from one level
		/// below: with minlevel 3, a level-2 building under construction counts and an idle level-2
		/// one does not. Constructed is not checked, so a building already at minlevel counts even
		/// while it is being upgraded.
		/// </summary>
		public static int CountBuildings(this Buildings buildings, int[] descriptions, int minlevel, bool allowIncomlete) {
			int count = 0;
			for (int i = 0; i < buildings.Count; i++) {
				Building building = buildings[i];
				if (building.Level >= minlevel || (allowIncomlete && building.Level >= minlevel - 1 && building.UnderConstruction)) {
					if (Array.IndexOf(descriptions, building.DescriptionId) >= 0) {
						count++;
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Returns the first building whose id matches the Hq description, whatever its
		/// construction state. Returns null when the config has no building table, has no Hq
		/// description, or no building matches.
		/// </summary>
		public static Building Hq(this Buildings buildings)
		{
			var config = buildings.Config;
			if (config.Building != null) {
				BuildingDescription hqDesc = buildings.Config.Building[SpecialBuilding.Hq];
				if (hqDesc != null) {
					int hqId = hqDesc.Id;
					for (int i = 0; i != buildings.Count; ++i) {
						Building building = buildings[i];
						if (building.DescriptionId == hqId) {
							return building;
						}
					}
				}
			}
			return null;
		}

		public static int HqLevel(this Buildings buildings) {
			var hq = buildings.Hq();
			// A missing headquarters reads as level 0.
			return hq == null ? 0 : hq.Level;
		}

		/// <summary>
		/// Adds one to counts[descId] for each building and ignores ids outside the array. The
		/// array is not cleared first, so repeated calls accumulate.
		/// </summary>
		public static void CountTypes(this Buildings buildings, int[] counts) {
			for (int i = 0; i < buildings.Count; i++) {
				int descId = buildings[i].Description.Id;
				if (descId >= 0 && descId < counts.Length) {
					counts[descId]++;
				}
			}
		}

		/// <summary>
		/// Zero-based rank of bld among buildings with the same description, in enumeration order;
		/// the third wall gives 2. Returns -1 when bld is not in the collection. GetAtTypeIndex
		/// reverses this while the order is unchanged.
		/// </summary>
		public static int IndexType(this Buildings buildings, Building bld) {
			int result = 0;
			foreach (var building in buildings) {
				if (building.Description == bld.Description) {
					if (bld == building) {
						return result;
					}
					result ++;
				}
			}
			return -1;
		}

		public static Building GetAtTypeIndex(this Buildings buildings, BuildingDescription desc, int index) {
			int current = 0;
			foreach (var bld in buildings) {
				if (bld.Description == desc) {
					if (index == current) {
						return bld;
					}
					current++;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first unit producer that is not under construction. Failing that, it returns
		/// the one with the least build time left; ties keep the earlier producer because the
		/// comparison is strict. Returns null when there is no unit producer.
		/// </summary>
		public static ProducerBuilding FindBarracks(this Buildings buildings) {
			TimeSpan leftMin = TimeSpan.MaxValue;
			ProducerBuilding barracks = null;
			foreach (var producer in buildings.GetProducers()) {
				if (producer.ProduceType == WeaponType.Unit) {
					if (producer.UnderConstruction == false) {
						// Здание уже построено.
						barracks = producer;
						break;
					}
					// Здание еще строится. Ищем, у какого осталось минимальное время.
					if (producer.BuildTimeLeft() < leftMin) {
						leftMin = producer.BuildTimeLeft();
						barracks = producer;
					}
				}
			}
			return barracks;
		}


		/// <summary>
		/// Ищет казарму, в которую можно добавить войску и не которая не строится.
		/// В отличие от <see cref="FindBarracks"/> предпочитается казарма с непустой очередью (если таковые есть).
		/// </summary>
		public static ProducerBuilding FindBarracksWithQueue(this Buildings buildings)
		{
			ProducerBuilding result = null;
			foreach (var producer in buildings.GetProducers()) {
				if (producer.ProduceType == WeaponType.Unit && !producer.UnderConstruction)
				{
					// Each eligible producer overwrites result, so if none has a queue the last
					// eligible one wins; the first with queued units ends the search.
					result = producer;
					if (producer.QueueUsed > 0){
						break;
					}
				}
			}
			return result;
		}

		public static int ResourceCapacityAvailable(this Buildings buildings, ResourceId resource) {
			// Clamped so overfilled storage reports no room: capacity 1000 with 1200 stored gives
			// 0, not -200.
			return Math.Max(0, buildings.ResourceCapacity(resource) - buildings.Resources.Value[resource]);
		}

		public static FVector MassCenter(this Buildings buildings) {
			var result = new FVector();
			int count = 0;
			foreach (var building in buildings) {
				// Walls, traps, turrets and level-0 buildings are left out, and each position is
				// weighted by the building's width.
				if (building.Description.SpecialType != SpecialBuilding.Wall && !building.Description.IsTrap && !building.Description.IsTurret && building.Level > 0) {
					int width = building.Description.Width.ToInt();
					result += building.Position * width;
					count += width;
				}
			}
			// A total weight of 0 returns the zero vector without dividing by zero; a weight of 1
			// needs no division.
			return count <= 1 ? result : result / count;
		}

		public static bool CanSelectLine(this Buildings buildings, IBuilding selected) {
			return CanSelectLine(AllBuildings(buildings), selected);
		}

		/// <summary>
		/// True only for a selected wall with a building of the same description id at an offset
		/// whose SMagnitude is 1. The selected building's own offset is 0, so it never matches
		/// itself.
		/// </summary>
		public static bool CanSelectLine(IEnumerable<IBuilding> buildings, IBuilding selected) {
			if (selected == null || selected.Description == null || selected.Description.SpecialType != SpecialBuilding.Wall) {
				return false;
			}
			int selectedId = selected.Description.Id;
			foreach (var building in buildings) {
				if (building.Description.Id == selectedId && (building.Position - selected.Position).SMagnitude == 1) {
					return true;
				}
			}
			return false;
		}

		public static void SelectLine(this Buildings buildings, IList<IBuilding> selected, out List<IBuilding> newSelected, out bool hasMultiLevel) {
			SelectLine(AllBuildings(buildings), selected, out newSelected, out hasMultiLevel);
		}

		public static void SelectLine(IEnumerable<IBuilding> buildings, IList<IBuilding> selected, out List<IBuilding> newSelected, out bool hasMultiLevel) {
			newSelected = null;
			hasMultiLevel = false;
			if (selected == null || selected.Count == 0) {
				return;
			}
			var allLines = new List<IBuilding>();
			IBuilding secondBuilding = null;
			// Only the first selected building anchors the line.
			int selectedId = selected[0].Description.Id;
			var selectedPos = selected[0].Position;
			foreach (var building in buildings) {
				if (building.Description.Id == selectedId && selectedPos != building.Position) {
					allLines.Add(building);
					var posDelta = building.Position - selectedPos;
					if (posDelta.SMagnitude == 1) {
						// The last adjacent match found sets the direction of the line.
						secondBuilding = building;
					}
				}
			}
			if (secondBuilding == null) {
				// With no neighbour, newSelected stays null.
				return;
			}
			var delta = secondBuilding.Position - selectedPos;
			newSelected = new List<IBuilding>();
			// Single-level mode applies when one building is selected and more than one candidate
			// exists.
			bool selectOnlyOneLevel = selected.Count <= 1 && allLines.Count > 1;
			// The anchor itself is never added to newSelected; only buildings beyond it in each
			// direction are.
			if (CollectLineBuildings(selected[0], delta, allLines, selectOnlyOneLevel, newSelected)) {
				hasMultiLevel = true;
			}
			if (CollectLineBuildings(selected[0], delta * -1, allLines, selectOnlyOneLevel, newSelected)) {
				hasMultiLevel = true;
			}
			// If both neighbours differ in level, single-level mode finds nothing, so the walk is
			// repeated without the level limit and the flag is cleared.
			if (newSelected.Count == 0 && selectOnlyOneLevel && hasMultiLevel) {
				hasMultiLevel = false;
				CollectLineBuildings(selected[0], delta, allLines, false, newSelected);
				CollectLineBuildings(selected[0], delta * -1, allLines, false, newSelected);
			}
		}

		/// <summary>
		/// Steps by delta and looks for a candidate at exactly the next position. The walk stops at
		/// a gap, or in single-level mode at the first building of another level, which sets the
		/// returned flag. Each step scans every candidate.
		/// </summary>
		private static bool CollectLineBuildings(IBuilding startBuilding, FVector delta, IList<IBuilding> allBuildings, bool selectOnlyOneLevel, List<IBuilding> outputLineBuildings) {
			int level = 0;
			if (selectOnlyOneLevel) {
				level = startBuilding.Level;
			}
			bool hasMultiLevel = false;
			while (startBuilding != null) {
				FVector nextPos = startBuilding.Position + delta;
				startBuilding = null;
				for (int i = 0; i < allBuildings.Count; i++) {
					IBuilding building = allBuildings[i];
					if (building.Position == nextPos) {
						if (selectOnlyOneLevel && building.Level != level) {
							hasMultiLevel = true;
						} else {
							startBuilding = building;
							outputLineBuildings.Add(startBuilding);
						}
						break;
					}
				}
			}
			return hasMultiLevel;
		}

		/// <summary>
		/// Yields each building as IBuilding so both overload families share one implementation.
		/// </summary>
		private static IEnumerable<IBuilding> AllBuildings(Buildings buildings) {
			foreach (var building in buildings) {
				yield return building;
			}
		}
	}
}
