/*
 * Wraps a building's island model. It picks an island prefab from the building's width and special
 * type and places the root at the building's view position. Battle, destruction, neighbour and
 * environment calls are forwarded to the matching components on the instantiated model. Each
 * forwarding call does nothing until Model exists. Create returns null when no prefab applies.
 */
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Components;
using Unity.GameEngine;
using Unity.Utils;
using static Unity.Utils.BitGrid;
using UnityEngine;

namespace BelriNex.Unity.Game.Islands
{
public class IslandModelComponent : ObjectComponent, BuildingGameObject.IComponentForBuilding, IShowDestroyed, Components.IShowDeath
{
	public IBuilding Building { get; set; }

	public IslandModelComponent(IBuilding building, BuildingGameObject.NeighborsController2 neighborsController)
		: base("Island for " + building, null)
	{
		Building = building;
		_neighborsController = neighborsController;
	}

	private readonly BuildingGameObject.NeighborsController2 _neighborsController;

	public static IslandModelComponent Create(IBuilding building, BuildingGameObject.NeighborsController2 neighborsController)
	{
		GameObject prefab = GetIslandPrefab(building);
		if (prefab == null)
		{
			return null;
		}
		return new IslandModelComponent(building, neighborsController);
	}

	public void UpdateModel()
	{
		if (Building == null || Root == null)
		{
			return;
		}
		Source = GetIslandPrefab(Building);
		// Source is re-picked on each call; the pick depends on width and position, so an unmoved
		// building keeps its variant.
		Root.transform.localPosition = View.Model2View(Building.Position);
		UpdateEnvironment();
	}

	public static int GetRandomIslandIndex(FVector r)
	{
		// The index is fixed for a given position. For example, X=6 and Y=2 give |round(16.6 + 2)|
		// = 19, and with 4 islands of that size the index is 19 % 4 = 3.
		return Mathf.Abs(Mathf.RoundToInt(r.Y.ToFloat() * 8.3f + r.X.ToFloat() / 3f));
	}

	public void PrepareForBattle()
	{
		if (Model == null)
		{
			return;
		}
		var showDestroyed = Model.GetComponent<IShowDestroyed>();
		if (showDestroyed != null)
		{
			showDestroyed.PrepareForBattle();
		}
	}

	public void SetDestroyedPercent(int percent)
	{
		if (Model == null)
		{
			return;
		}
		var showDestroyed = Model.GetComponent<IShowDestroyed>();
		if (showDestroyed != null)
		{
			showDestroyed.SetDestroyedPercent(percent);
		}
	}

	public void NeighborDropDown(Side side, bool skipAnimation)
	{
		if (Model == null)
		{
			return;
		}
		var showDestroyed = Model.GetComponent<IShowDestroyed>();
		if (showDestroyed != null)
		{
			showDestroyed.NeighborDropDown(side, skipAnimation);
		}
	}

	public void UpdateEnvironment()
	{
		if (Model == null)
		{
			return;
		}
		var env = Model.GetComponent<BuildingGameObject.IBuildingEnvironment>();
		if (env != null)
		{
			env.UpdateEnvironment(Building, _neighborsController);
		}
	}

	public static GameObject GetIslandPrefab(IBuilding building)
	{
		int size = building.Description.Width.IntValue;
		// Width 1 or less and traps get no island. Ships wider than 1 get IslandAngar whatever
		// their width.
		if (size <= 1 || building.Description.SpecialType == SpecialBuilding.Trap)
		{
			return null;
		}
		if (building.Description.SpecialType == SpecialBuilding.Ship)
		{
			return Share.PrefabLinks.Buildings.IslandAngar;
		}
		GameObject[] islands = Share.PrefabLinks.GetIslandsBySize(size);
		if (islands != null && islands.Length > 0)
		{
			int index = GetRandomIslandIndex(building.Position) % islands.Length;
			return islands[index];
		}
		Debug.LogWarningFormat("Undefined island for size: {0}", size);
		return null;
	}

	public bool NeedDestroyContainer {
		get { return false; }
	}

	public FRect Rect {
		get { return Building.Rect(); }
	}

	private bool _death;

	public bool Death
	{
		get { return _death; }
		set
		{
			// One-way: only the first set to true passes death on to every IShowDeath on the
			// model, and setting false is ignored.
			if(value && !_death)
			{
				_death = true;
				DoDeath();
			}
		}
	}

	private void DoDeath()
	{
		if(Model != null)
		{
			var shows = Model.GetComponents<Components.IShowDeath>();
			foreach (var s in shows)
			{
				s.Death = true;
			}
		}
	}
}
}
