/*
 * Drives the animated population of the home base scene: army units parked in camps, flying
 * obstacles that wander the map, builders walking to work sites, heroes at their places and a few
 * birds. Assigning City unsubscribes from the previous city, subscribes to weapon, obstacle,
 * worker and building events of the new one, and rebuilds every group; after that the events add
 * or remove pieces one at a time. Each entity is a Container of IComponent pieces, and Update
 * walks these groups once per frame: it spawns queued units with a delay, lets the camp manager
 * lay units out, and destroys obstacle containers whose death has finished. Tick only drives
 * obstacle tick components. Helpers such as DoesObstacleCollide, Get3DObjectModel and the position
 * pickers are public so the components created here, each of which is given this instance, can
 * query it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using static BelriNex.Unity.Game.ConfigGraphics;
using static global::BelriNex.Unity.Game.Share;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Home;
using BelriNex.Unity.Game.UserScenes.ArmyCamp;
using Unity.Bundles;
using Unity.GameEngine;
using Unity.Utils;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Rect = UnityEngine.Rect;

namespace BelriNex.Unity.Game.Ui.Home
{
  public class UnitsHomeAnimation
  {
    /// <summary>
    /// Raised by SceneActivated with the seconds the scene was inactive, after any queued units
    /// have been forced to camp.
    /// </summary>
    public event Action<float> OnSceneActivated;

    /// <summary>
    /// Queued units are moved to camp instantly only when the scene was away for at least
    /// InstantParkingAfterInactiveTime (40) seconds. For example, 12 s skips the forcing and 40 s
    /// triggers it; with the default of 0 only the event fires.
    /// </summary>
    public void SceneActivated(float inactiveTime = 0)
    {
      if (inactiveTime >= InstantParkingAfterInactiveTime)
      {
        ForceUnitsInQueueToCamp();
      }

      if (OnSceneActivated != null)
      {
        OnSceneActivated(inactiveTime);
      }
    }

    /// <summary>
    /// Groups the live unit containers of one unit description so spawning and removal can find
    /// them by DescriptionId.
    /// </summary>
    private class UnitContainers
    {
      public int DescriptionId;
      public List<global::Unity.Utils.Container<IComponent>> UnitsContainer;
    }

    /// <summary>
    /// Pairs a flying obstacle with its container and caches its position component on first use.
    /// FlyAwayObstacle resets the cache to null when it strips that component, so a stale reference
    /// is not kept.
    /// </summary>
    private class ObstacleContainers
    {
      public Obstacle Obstacle;
      public global::Unity.Utils.Container<IComponent> ObstacleContainer;
      public FlyingObstaclePositionAndRotationComponent PositionComponent;

      /// <summary>
      /// Returns false while the container has no position component, so an obstacle that is flying
      /// away never counts as occupying a point.
      /// </summary>
      public bool AtPoint(Vector3 pos)
      {
        if (PositionComponent == null)
        {
          PositionComponent = ObstacleContainer.Get<FlyingObstaclePositionAndRotationComponent>();
        }

        return PositionComponent != null && PositionComponent.AtPoint(pos);
      }

      /// <summary>
      /// Falls back to FVector.Zero when there is no position component or unit;
      /// DoesObstacleCollide then leaves the collision side unset.
      /// </summary>
      public FVector UnitPosition()
      {
        if (PositionComponent == null)
        {
          PositionComponent = ObstacleContainer.Get<FlyingObstaclePositionAndRotationComponent>();
        }

        return PositionComponent != null && PositionComponent.Unit != null ? PositionComponent.Unit.Position : FVector.Zero;
      }
    }

    /// <summary>
    /// Tracks the hero container spawned for one HeroPlaceBuilding; FindHeroIndex matches entries
    /// on HeroPlace.
    /// </summary>
    private class HeroContainers
    {
      public int HeroId;
      public int Level;
      public HeroPlaceBuilding HeroPlace;
      public global::Unity.Utils.Container<IComponent> HeroContainer;
    }

    /// <summary>
    /// One builder character tied to its BuilderBuilding home. Working holds the IWorker it is
    /// assigned to, or null when idle, and only UpdateBuildersTargets changes it.
    /// </summary>
    private class BuilderContainers
    {
      public Building HomeBuilding;
      public IWorker Working;
      public global::Unity.Utils.Container<IComponent> BuilderContainer;
      private BuilderHomeControllerComponent _cont;

      /// <summary>
      /// Looks up the controller component on first use and forwards the target;
      /// UpdateBuildersTargets passes null when the builder loses its worker.
      /// </summary>
      public void SetTarget(global::BelriNex.Model.User.ICityObject target, bool instantTeleport = false)
      {
        if (_cont == null)
        {
          _cont = BuilderContainer.Get<BuilderHomeControllerComponent>();
        }

        _cont.SetTarget(target, instantTeleport);
      }

      public void CityObjectSelected(global::BelriNex.Model.User.ICityObject obj)
      {
        if (_cont == null)
        {
          _cont = BuilderContainer.Get<BuilderHomeControllerComponent>();
        }

        _cont.CityObjectSelected(obj);
      }
    }

    /// <summary>
    /// Filled by DoesObstacleCollide: CityBorder marks a hit on the edge of the expanded city, and
    /// Side holds the VectorOrientation result for a hit on a map object or another flying
    /// obstacle.
    /// </summary>
    public struct ObstacleCollidionData
    {
      public bool CityBorder;
      public int Side;
    }

    /// <summary>
    /// Pending units for one producer building. CreateUnits appends them in creation order, Update
    /// spawns from the end of Units one at a time once Time.time reaches NextProductionTime, and
    /// ForceUnitsInQueueToCamp drains from the front.
    /// </summary>
    public class UnitsProductionQueue
    {
      public ProducerBuilding Producer;
      public List<UnitAtHome> Units;
      public float NextProductionTime;
    }

    /// <summary>
    /// Spreads units over a set of camps in round-robin order and forwards camp building events to
    /// the matching OneArmyCamp.
    /// </summary>
    public class UnitsInCamps
    {
      private List<OneArmyCamp> _camps;
      /// <summary>
      /// Static, so the round-robin counter is shared by every UnitsInCamps instance, and Clear on
      /// any one of them resets it for all.
      /// </summary>
      private static int _campRoll;
      private UnitsHomeAnimation _unisAnimation;

      public UnitsInCamps(UnitsHomeAnimation unisAnimation)
      {
        _unisAnimation = unisAnimation;
      }

      /// <summary>
      /// Creates the list on first use and ignores a camp already present, so repeated calls for
      /// the same camp do nothing.
      /// </summary>
      public void AddCamp(CampBuilding camp)
      {
        if (_camps == null)
        {
          _camps = new List<OneArmyCamp>();
        }

        // check добавляем камп, если его еще нет
        for (var i = 0; i < _camps.Count; i++)
        {
          if (_camps[i].Camp == camp)
          {
            return;
          }
        }

        _camps.Add(new OneArmyCamp(camp, _unisAnimation));
      }

      public void Update()
      {
        if (_camps == null)
        {
          return;
        }

        for (var i = 0; i < _camps.Count; i++)
        {
          _camps[i].Update();
        }
      }

      /// <summary>
      /// Deals every unit out again over the current camps, as needed after a new camp appears. The
      /// per-type lists are collected first; RemoveAllUnits only clears each camp's dictionary, so
      /// the collected list objects keep their units while AddUnit hands them out round-robin into
      /// fresh lists.
      /// </summary>
      public void RearrangeAllUnits()
      {
        if (_camps == null)
        {
          return;
        }

        // собираем всех юнитов
        var allUnits = new List<List<UnitAtHome>>();
        foreach (var oneCamp in _camps)
        {
          // Concat with ToList rebuilds the outer list for each camp; it holds the camps' own list
          // objects, not copies of them.
          allUnits = allUnits.Concat(oneCamp.AllUnits()).ToList();
        }

        // "Забываем" про всех юнитов
        RemoveAllUnits();

        // расставляем всех юнитов
        foreach (var unitsList in allUnits)
        foreach (var unit in unitsList)
        {
          AddUnit(unit);
        }
      }

      public void Clear()
      {
        if (_camps == null)
        {
          return;
        }

        _camps.Clear();
        // Resetting the counter makes the next AddUnit start again at the first camp.
        _campRoll = 0;
      }

      public void AddUnit(UnitAtHome unit)
      {
        if (_camps == null || _camps.Count == 0)
        {
          return;
        }

        // Post-increment picks the camp and then advances: with 3 camps the counter values 0, 1,
        // 2, 3 go to camps 0, 1, 2, 0.
        var camp = _camps[_campRoll++ % _camps.Count];
        camp.AddUnit(unit);
      }

      /// <summary>
      /// Skips units that were never placed (Camp is null) and removes the unit only from the camp
      /// it records.
      /// </summary>
      public void RemoveUnit(UnitAtHome unit)
      {
        if (_camps == null || _camps.Count == 0 || unit.Camp == null)
        {
          return;
        }

        for (var i = 0; i < _camps.Count; i++)
        {
          var oneCamp = _camps[i];
          if (oneCamp.Camp == unit.Camp)
          {
            oneCamp.RemoveUnit(unit);
          }
        }
      }

      public void RemoveAllUnits()
      {
        if (_camps == null)
        {
          return;
        }

        for (var i = 0; i < _camps.Count; i++)
        {
          _camps[i].RemoveAllUnits();
        }
      }

      public bool Contains(CampBuilding camp)
      {
        return _camps != null && _camps.Any(oneCamp => oneCamp.Camp == camp);
      }

      /// <summary>
      /// Если лагерь от которого пришло изменение есть в нашем списке - заменяем ссылку. Если но нет, добавляем его
      /// </summary>
      public void CampBuildingChanged(CampBuilding camp, BuildingChangeReason changeReason)
      {
        // A newly constructed camp that is not yet known is added, and all units are dealt out
        // again so it gets its share. Any other change, including Constructed for a camp already
        // known, goes to the matching camp's ConstructionStatusChanged.
        if (changeReason == BuildingChangeReason.Constructed && !Contains(camp))
        {
          AddCamp(camp);
          RearrangeAllUnits();
        }
        else
        {
          // аннонсируем об этом всем лагерям
          for (var i = 0; i < _camps.Count; i++)
          {
            var oneCamp = _camps[i];
            if (oneCamp.Camp == camp)
            {
              oneCamp.ConstructionStatusChanged(changeReason);
            }
          }
        }
      }
    }

    /// <summary>
    /// Данные об одном армейском лагере и всех юнитах в нем.
    /// </summary>
    public class OneArmyCamp
    {
      /// <summary>
      /// Уникальный лагерь под юнитов
      /// </summary>
      public CampBuilding Camp { get; private set; }

      /// <summary>
      /// Per parking type, the next free slot in camp-local space. Removing an entry restarts
      /// placement for that type at its starting corner.
      /// </summary>
      private readonly Dictionary<UnitParkingType, Vector3> _nextEmptyPositions = new Dictionary<UnitParkingType, Vector3>();
      /// <summary>
      /// Units per parking type, kept sorted by description id so units of one kind sit next to
      /// each other for SwapTwoUnitsInList.
      /// </summary>
      private readonly Dictionary<UnitParkingType, List<UnitAtHome>> _units = new Dictionary<UnitParkingType, List<UnitAtHome>>();
      /// <summary>
      /// Parking types whose layout must be recomputed in the next Update, so several changes in
      /// one frame cost one re-layout.
      /// </summary>
      private readonly HashSet<UnitParkingType> _toReposition = new HashSet<UnitParkingType>();

      private GameObject _campModel;
      private Vector3 _lastCampModelPosition;
      private readonly UnitsHomeAnimation _unitsAnimation;
      /// <summary>
      /// Ground units are laid out in camp-local x from -1.85 to 0.61 and z from -2.5 to 2.15 (Rect
      /// takes x, y, width, height, and its y axis is used as z).
      /// </summary>
      private static readonly Rect CampRect = new Rect(-1.85f, -2.5f, 2.46f, 4.65f);
      /// <summary>
      /// Flying units use camp-local x from -2.2 to 1.8 and z from -2 to 3.
      /// </summary>
      private static readonly Rect CampRectAirUnit = new Rect(-2.2f, -2, 4, 5);
      /// <summary>
      /// Number of parking types visited by the loops that cast 0 to 3 to UnitParkingType; a type
      /// with any other value is not reached by those loops.
      /// </summary>
      private const int ParkingTypeCount = 4;
      /// <summary>
      /// A Time.time value; the next swap waits until Time.time passes it.
      /// </summary>
      private float _nextTimeToSwapUnits;
      private bool _underConstruction;

      public OneArmyCamp(CampBuilding camp, UnitsHomeAnimation unitsAnimation)
      {
        Camp = camp;
        // Copies the building's flag at creation; later changes arrive through
        // ConstructionStatusChanged.
        _underConstruction = Camp.UnderConstruction;
        _unitsAnimation = unitsAnimation;
        SetNextTimeToSwapUnits();
      }
        
      public void AddUnit(UnitAtHome unit)
      {
        var parkingType = unit.ParkingType;
        List<UnitAtHome> listUnits;
        if (!_units.TryGetValue(parkingType, out listUnits))
        {
          listUnits = new List<UnitAtHome>();
          _units.Add(parkingType, listUnits);
        }

        listUnits.Add(unit);

        // sorting - not important for gameplay
        listUnits.Sort((u1, u2) => u1.Description.Id - u2.Description.Id);

        // move new unit to new position
        unit.Camp = Camp;
        unit.CampUnderConstraction = Camp.UnderConstruction;
        // A unit that is not yet at camp and joins a non-empty list triggers a full re-layout of
        // its type in the next Update, so the positions follow the sorted order. The first unit of
        // a type, or one already at camp, takes the next free slot at once.
        if (listUnits.Count > 1 && !unit.AtCamp)
        {
          _toReposition.Add(unit.ParkingType);

        }
        else
        {
          unit.CampLocalPosition = FindPositionForUnit(unit);
        }
      }

      public void ConstructionStatusChanged(BuildingChangeReason changeReason)
      {
        // Only ConstructionStarted marks the camp as under construction; every other reason clears
        // the flag and schedules the next swap.
        _underConstruction = changeReason == BuildingChangeReason.ConstructionStarted;
        if (!_underConstruction)
        {
          SetNextTimeToSwapUnits();
        }

        // аннонсируем об этом юнитам
        for (var i = 0; i < ParkingTypeCount; i++)
        {
          List<UnitAtHome> units;
          _units.TryGetValue((UnitParkingType) i, out units);
          if (units != null)
          {
            for (var j = 0; j < units.Count; j++)
            {
              units[j].CampUnderConstraction = _underConstruction;
            }
          }
        }
      }

      /// <summary>
      /// Per-frame camp work in three steps: tell units when the camp model moves, apply deferred
      /// re-layouts, then swap units on a timer.
      /// </summary>
      public void Update()
      {
        // update units if camp building model position
        var modelWasInited = false;
        // The model is fetched on demand. Get3DObjectModel can return null, in which case the next
        // Update tries again. Unity's overloaded null check also treats a destroyed GameObject as
        // null, so a replaced model is fetched anew.
        if (_campModel == null)
        {
          modelWasInited = true;
          _campModel = _unitsAnimation.Get3DObjectModel(Camp);
        }

        if (_campModel != null)
        {
          var campModelPosition = _campModel.transform.position;
          // Units are told on the first successful fetch and whenever the model's world position
          // changes, so their world positions follow the building.
          if (this._lastCampModelPosition != campModelPosition || modelWasInited)
          {
            this._lastCampModelPosition = campModelPosition;

            // аннонсируем об этом юнитам
            for (var i = 0; i < ParkingTypeCount; i++)
            {
              List<UnitAtHome> units;
              _units.TryGetValue((UnitParkingType) i, out units);
              if (units != null)
              {
                for (var j = 0; j < units.Count; j++)
                {
                  units[j].Camp3DModelPositionChanged();
                }
              }
            }
          }
        }

        // check if we need to reposition units after some unit вас removed
        if (_toReposition.Count > 0)
        {
          foreach (var type in _toReposition)
          {
            List<UnitAtHome> units;
            if (!_units.TryGetValue(type, out units))
            {
              continue;
            }

            // Dropping the cursor restarts the type at its corner. The units are then placed again
            // in sorted list order, which closes the gaps left by removed units.
            _nextEmptyPositions.Remove(type);
            for (int i = 0; i < units.Count; i++)
            {
              var unit = units[i];
              unit.CampLocalPosition = FindPositionForUnit(unit);
            }
          }

          // Cleared after the loop rather than inside it, because a HashSet cannot be modified
          // while it is being enumerated.
          _toReposition.Clear();
        }

        // periodically swap units
        if (!_underConstruction && Time.time > this._nextTimeToSwapUnits)
        {
          SwapUnits();
          SetNextTimeToSwapUnits();
        }
      }

      /// <summary>
      /// Removes the first matching reference and, if units of that type remain, schedules a
      /// re-layout to close the gap.
      /// </summary>
      public void RemoveUnit(UnitAtHome unit)
      {
        // move new unit to new position
        var parkingType = unit.ParkingType;
        var foundUnit = false;
        List<UnitAtHome> unitsList;
        if (!_units.TryGetValue(parkingType, out unitsList))
        {
          return;
        }

        for (int i = 0; i < unitsList.Count; ++i)
        {
          if (unitsList[i] == unit)
          {
            unitsList.RemoveAt(i);
            foundUnit = true;
            break;
          }
        }

        if (foundUnit && unitsList.Count > 0)
        {
          _toReposition.Add(parkingType);
        }
      }

      /// <summary>
      /// Forgets every unit, cursor and pending re-layout without touching the units themselves;
      /// RearrangeAllUnits calls it before dealing the units out again.
      /// </summary>
      public void RemoveAllUnits()
      {
        _units.Clear();
        _nextEmptyPositions.Clear();
        _toReposition.Clear();
      }

      /// <summary>
      /// Returns a new outer list over the same per-type list objects.
      /// </summary>
      public List<List<UnitAtHome>> AllUnits()
      {
        return _units.Values.ToList();
      }

      /// <summary>
      /// Swap two random units in list for visual variety
      /// </summary>
      private void SwapUnits()
      {
        if (_units.Count == 0)
        {
          return;
        }

        // Each parking type gets at most one swap per timer tick.
        for (var i = 0; i < ParkingTypeCount; i++)
        {
          var type = (UnitParkingType)i;
          List<UnitAtHome> units;
          if (_units.TryGetValue(type, out units))
          {
            SwapTwoUnitsInList(units);
          }
        }
      }

      /// <summary>
      /// Randomly swap two units one the list to reduce predictability
      /// </summary>
      private void SwapTwoUnitsInList(List<UnitAtHome> unitList)
      {
        if (unitList == null || unitList.Count < 2)
        {
          return;
        }

        var index1 = Random.Range(0, unitList.Count); // max int range is not allowed
        var unit1 = unitList[index1];
        UnitAtHome unit2 = null;
        // The scan moves forward from the unit after index1 while the description id matches,
        // taking each candidate with about 70% chance (Random.value above 0.3). With ids [3,3,3,7]
        // and index1 0, index 1 is taken 70% of the time, otherwise index 2 is tried. With index1
        // 2 or 3, the next id differs or the list ends, so nothing is swapped.
        var descriptionId = unit1.Description.Id;

        // swap first unit -> try find second unit with same description id
        for (index1++; index1 < unitList.Count && unitList[index1].Description.Id == descriptionId; index1++)
        {
          if (!(Random.value > 0.3f))
          {
            continue;
          }

          unit2 = unitList[index1];
          break;
        }

        if (unit2 != null)
        {
          // Only the camp-local slots are exchanged; the order of the list stays as it is.
          var unit1Position = unit1.CampLocalPosition;
          unit1.CampLocalPosition = unit2.CampLocalPosition;
          unit2.CampLocalPosition = unit1Position;
        }
      }

      private void SetNextTimeToSwapUnits()
      {
        // The int overload of Random.Range leaves out the maximum, so the next swap comes 5 to 14
        // whole seconds later.
        _nextTimeToSwapUnits = Time.time + Random.Range(5, 15);
      }

      /// <summary>
      /// Dispatches to the layout for the unit's parking type, and each layout keeps its own cursor
      /// in _nextEmptyPositions. An unknown type gets the camp origin.
      /// </summary>
      private Vector3 FindPositionForUnit(UnitAtHome unit)
      {
        switch (unit.ParkingType)
        {
          case UnitParkingType.InfantrySmall:
            return PlaceSmallUnit(unit.ParkingRadius);

          case UnitParkingType.InfantryBig:
            return PlaceBigUnit(unit.ParkingRadius);

          case UnitParkingType.AirSmall:
            return PlaceFlyingUnit(unit.ParkingRadius);

          case UnitParkingType.AirBig:
            return PlaceDragonUnit(unit.ParkingRadius);

          default:
            return Vector3.zero;
        }
      }

      /// <summary>
      /// Big air units start at the xMax, yMin corner (1.8, -2) and fill a column by raising z one
      /// diameter per unit. When the next unit would reach past yMax, the column restarts at yMin
      /// one diameter to the left, and passing xMin wraps back to xMax, reusing slots.
      /// </summary>
      private Vector3 PlaceDragonUnit(float radius)
      {
        if (!_nextEmptyPositions.TryGetValue(UnitParkingType.AirBig, out var nextEmptyPosition))
        {
          nextEmptyPosition = new Vector3(CampRectAirUnit.xMax, 0, CampRectAirUnit.yMin);
        }

        if ((nextEmptyPosition.z + radius) > CampRectAirUnit.yMax)
        {
          nextEmptyPosition.z = CampRectAirUnit.yMin;
          nextEmptyPosition.x = nextEmptyPosition.x - radius * 2;
        }
        if (nextEmptyPosition.x < CampRectAirUnit.xMin)
        {
          nextEmptyPosition.x = CampRectAirUnit.xMax;
        }
        var place = nextEmptyPosition;
        nextEmptyPosition.z = nextEmptyPosition.z + radius * 2;
        _nextEmptyPositions[UnitParkingType.AirBig] = nextEmptyPosition;
        return place;
      }

      /// <summary>
      /// Small air units start at (-2.2, -2), step z up by one diameter, and move right by one
      /// diameter plus 0.2 for each new column, wrapping to xMin past xMax. With radius 0.5 the
      /// slots are z -2, -1, 0, 1 and 2; then 3 + 0.5 exceeds 3, so the next column starts at x
      /// -1.0.
      /// </summary>
      private Vector3 PlaceFlyingUnit(float radius)
      {
        if (!_nextEmptyPositions.TryGetValue(UnitParkingType.AirSmall, out var nextEmptyPosition))
        {
          nextEmptyPosition = new Vector3(CampRectAirUnit.xMin, 0, CampRectAirUnit.yMin);
        }

        if ((nextEmptyPosition.z + radius) > CampRectAirUnit.yMax)
        {
          nextEmptyPosition.z = CampRectAirUnit.yMin;
          nextEmptyPosition.x = nextEmptyPosition.x + (radius * 2 + 0.2f);
        }
        if (nextEmptyPosition.x > CampRectAirUnit.xMax)
        {
          nextEmptyPosition.x = CampRectAirUnit.xMin;
        }
        var place = nextEmptyPosition;
        nextEmptyPosition.z = nextEmptyPosition.z + radius * 2;
        _nextEmptyPositions[UnitParkingType.AirSmall] = nextEmptyPosition;
        return place;
      }

      /// <summary>
      /// Big ground units start at the top-left corner (-1.85, 2.15) and fill columns downward in
      /// z, shifting right one diameter per column. Small units start from the opposite x edge, so
      /// the two kinds fill the shared rect from both sides.
      /// </summary>
      private Vector3 PlaceBigUnit(float radius)
      {
        if (!_nextEmptyPositions.TryGetValue(UnitParkingType.InfantryBig, out var nextEmptyPosition))
        {
          nextEmptyPosition = new Vector3(CampRect.xMin, 0, CampRect.yMax);
        }

        if ((nextEmptyPosition.z - radius) < CampRect.yMin)
        {
          nextEmptyPosition.z = CampRect.yMax;
          nextEmptyPosition.x = nextEmptyPosition.x + radius * 2;
        }
        if (nextEmptyPosition.x > CampRect.xMax)
        {
          nextEmptyPosition.x = CampRect.xMin;
        }
        var place = nextEmptyPosition;
        nextEmptyPosition.z = nextEmptyPosition.z - radius * 2;
        _nextEmptyPositions[UnitParkingType.InfantryBig] = nextEmptyPosition;
        return place;
      }

      /// <summary>
      /// Small ground units start at (0.61, 2.15) and move down one diameter per unit. With radius
      /// 0.5 the slots are z 2.15, 1.15, 0.15, -0.85 and -1.85. The sixth would sit at -2.85, whose
      /// lower edge -3.35 is below yMin -2.5, so it goes to z 2.15 in a new column at x 0.11. A
      /// column left of xMin wraps back to xMax.
      /// </summary>
      private Vector3 PlaceSmallUnit(float radius)
      {
        if (!_nextEmptyPositions.TryGetValue(UnitParkingType.InfantrySmall, out var nextEmptyPosition))
        {
          nextEmptyPosition = new Vector3(CampRect.xMax, 0, CampRect.yMax);
        }

        if ((nextEmptyPosition.z - radius) < CampRect.yMin)
        {
          nextEmptyPosition.z = CampRect.yMax;
          nextEmptyPosition.x = nextEmptyPosition.x - radius * 2;
        }
        if (nextEmptyPosition.x < CampRect.xMin)
        {
          nextEmptyPosition.x = CampRect.xMax;
        }
        var place = nextEmptyPosition;
        nextEmptyPosition.z = nextEmptyPosition.z - radius * 2;
        _nextEmptyPositions[UnitParkingType.InfantrySmall] = nextEmptyPosition;
        return place;
      }
    }

    //#################################################################################//

    public const float InstantParkingAfterInactiveTime = 40;

    /// <summary>
    /// Scene transform that every spawned model root is parented to.
    /// </summary>
    private readonly Transform _parentLayer;
    /// <summary>
    /// Components registered through AddToUpdate; they are updated each frame after the camp
    /// manager.
    /// </summary>
    private readonly List<IUpdatableComponent> _unitsUpdatableComponents = new List<IUpdatableComponent>();
    private readonly List<UnitContainers> _unitContainers = new List<UnitContainers>();
    private readonly List<ObstacleContainers> _obstacleContainers = new List<ObstacleContainers>();
    private readonly List<BuilderContainers> _allBuilderContainers = new List<BuilderContainers>();
    private readonly List<HeroContainers> _allHeroesContainers = new List<HeroContainers>();
    private readonly List<UnitsProductionQueue> _unitsProductionQueues = new List<UnitsProductionQueue>();
    /// <summary>
    /// Bird containers; RebuildBirds picks a new count between 1 and 3 each time it runs.
    /// </summary>
    private readonly List<global::Unity.Utils.Container<IComponent>> _birdsContainers = new List<global::Unity.Utils.Container<IComponent>>();
    private City _city;
    /// <summary>
    /// Set by worker changes and used once in Update, so several changes in one frame cause a
    /// single builder reassignment.
    /// </summary>
    private bool _needUpdateBuilders;

    /// <summary>
    /// Scratch lists handed to GetAllOf and reused, so no list is allocated per container per
    /// frame.
    /// </summary>
    private readonly List<IShowDeath> _tmpDeath = new List<IShowDeath>();
    private readonly List<IUpdatableComponent> _tmpUpdatable = new List<IUpdatableComponent>();
    private readonly List<IDestroyableComponent> _tmpDestroyable = new List<IDestroyableComponent>();
    private readonly List<ITickComponent> _tmpTick = new List<ITickComponent>();

    /// <summary>
    /// Indices of obstacle containers to destroy this frame, collected in ascending order.
    /// </summary>
    private readonly List<int> _tempRemove = new List<int>();
    /// <summary>
    /// Scratch map from a tracked obstacle to its index, used to compare against the city in
    /// RebuildObstacles.
    /// </summary>
    private readonly Dictionary<Obstacle, int> _tempObstacles = new Dictionary<Obstacle, int>();
    /// <summary>
    /// Scratch map from an assigned worker to its builder index, used by UpdateBuildersTargets.
    /// </summary>
    private readonly Dictionary<IWorker, int> _tempBuilders = new Dictionary<IWorker, int>();
    private readonly IUserHomeScene _homeScene;
    /// <summary>
    /// City area in model coordinates, from (0,0) to the configured city size and expanded by 3. It
    /// bounds flying obstacles, birds and spawn positions.
    /// </summary>
    private FRect _expandedCityRect;
    private readonly ArmyCampManager _unitsInCamps;
    /// <summary>
    /// Base delay in seconds between spawns from one production queue; Update adds a random extra.
    /// </summary>
    private const float UnitProductionDelay = 0.4f;

    /// <summary>
    /// Attaches no city; nothing is built until City is assigned.
    /// </summary>
    public UnitsHomeAnimation(Transform layer, IUserHomeScene scene)
    {
      _parentLayer = layer;
      _homeScene = scene;
      _unitsInCamps = new ArmyCampManager(scene);
    }

    public UnitsHomeAnimation(City city, Transform layer, IUserHomeScene scene) : this(layer, scene)
    {
      City = city;
    }

    /// <summary>
    /// The setter swaps event subscriptions only when the city actually changes, but it rebuilds
    /// heroes, units, obstacles, builders and birds on every assignment, so assigning the same city
    /// again refreshes everything. The old handlers are detached first, so events from a previous
    /// city no longer reach this instance.
    /// </summary>
    public City City
    {
      get { return _city; }
      set
      {
        if (_city != value)
        {
          if (_city != null)
          {
            _city.Weapons.WeaponChanged -= UnitsOnProducedRemoved;
            _city.Obstacles.Added -= ObstaclesOnAdded;
            _city.Obstacles.Removed -= ObstaclesOnRemoved;
            _city.Workers.OnChanged -= OnWorkersChanged;
            _city.Buildings.Changed -= OnBuildingChange;
          }

          _city = value;
          if (_city != null)
          {
            _city.Weapons.WeaponChanged += UnitsOnProducedRemoved;
            _city.Obstacles.Added += ObstaclesOnAdded;
            _city.Obstacles.Removed += ObstaclesOnRemoved;
            _city.Workers.OnChanged += OnWorkersChanged;
            _city.Buildings.Changed += OnBuildingChange;

            // границы города расширены наружу
            _expandedCityRect = FRect.FromCorners((FInt) 0, (FInt) 0, _city.Config.Building.CitySize.Width, _city.Config.Building.CitySize.Height).Expand(3);
          }
        }

        // With a null city, heroes, units and builders are cleared and tracked obstacles fly away,
        // but birds are still rolled and kept.
        RebuildHeroes();
        RebuildUnits();
        RebuildObstacles();
        RebuildBuilders();
        RebuildBirds();
      }
    }

    /// <summary>
    /// Fixed-step counterpart of Update; only flying obstacle containers have tick components
    /// driven here.
    /// </summary>
    public void Tick()
    {
      for (var i = 0; i < _obstacleContainers.Count; ++i)
      {
        _obstacleContainers[i].ObstacleContainer.GetAllOf(_tmpTick);
        // ReSharper disable once ForCanBeConvertedToForeach
        for (var j = 0; j < _tmpTick.Count; ++j)
        {
          _tmpTick[j].Tick();
        }
      }
    }

    /// <summary>
    /// Order matters in this per-frame step. Production queues create containers before the camp
    /// manager updates, and obstacles are updated before dying ones are collected and destroyed in
    /// the same frame.
    /// </summary>
    public void Update()
    {
      // heroes
      for (var i = 0; i < _allHeroesContainers.Count; ++i)
      {
        // Only the HeroHomeComponent of each hero container is updated.
        var hero = _allHeroesContainers[i].HeroContainer.Get<HeroHomeComponent>();
        if (hero != null)
        {
          hero.Update();
        }
      }

      // Birds
      for (var i = 0; i < _birdsContainers.Count; i++)
      {
        _birdsContainers[i].GetAllOf(_tmpUpdatable);

        // ReSharper disable once ForCanBeConvertedToForeach
        for (var j = 0; j < _tmpUpdatable.Count; ++j)
        {
          _tmpUpdatable[j].Update();
        }
      }

      // UnitsProductionQueues. Из очереди производства с задержкой спавним нового юнита.
      for (var i = 0; i < _unitsProductionQueues.Count; i++)
      {
        var oneQueue = _unitsProductionQueues[i];

        // Время еще не пришло
        if (oneQueue.NextProductionTime > Time.time)
        {
          continue;
        }

        // Спавним юнита
        var units = oneQueue.Units;
        var unitsCount = units.Count;
        if (unitsCount > 0)
        {
          // Takes the last element, the most recently created unit; removing from the end avoids
          // shifting the list.
          var unit = units[unitsCount - 1];
          units.RemoveAt(unitsCount - 1);
          AddDequeuedUnitToContainer(unit);
          // Random.Range with floats includes both ends, so the next spawn comes 0.6 to 0.8
          // seconds later.
          oneQueue.NextProductionTime = Time.time + UnitProductionDelay + Random.Range(0.2f, UnitProductionDelay);
        }
      }

      // обновить состояние лагеря
      _unitsInCamps.Update();

      // ReSharper disable once ForCanBeConvertedToForeach
      for (var i = 0; i < _unitsUpdatableComponents.Count; i++)
      {
        _unitsUpdatableComponents[i].Update();
      }

      // obstacles
      _tempRemove.Clear();
      for (var i = 0; i < _obstacleContainers.Count; ++i)
      {
        var obs = _obstacleContainers[i];
        // update
        obs.ObstacleContainer.GetAllOf(_tmpUpdatable);
        // ReSharper disable once ForCanBeConvertedToForeach
        for (var j = 0; j < _tmpUpdatable.Count; ++j)
        {
          _tmpUpdatable[j].Update();
        }

        // destroy
        obs.ObstacleContainer.GetAllOf(_tmpDeath);
        // ReSharper disable once ForCanBeConvertedToForeach
        for (var j = 0; j < _tmpDeath.Count; ++j)
        {
          // A container is destroyed as soon as any of its IShowDeath components reports
          // NeedDestroyContainer; the break keeps its index from being added twice.
          if (!_tmpDeath[j].NeedDestroyContainer)
          {
            continue;
          }

          _tempRemove.Add(i);
          break;
        }
      }

      // Walks the indices from last to first, so each RemoveAt leaves the indices still to be
      // processed unchanged.
      for (var i = _tempRemove.Count; i-- > 0;)
      {
        var index = _tempRemove[i];
        var obs = _obstacleContainers[index];
        DestroyableComponentUtils.DestroyAll(obs.ObstacleContainer);
        _obstacleContainers.RemoveAt(index);
      }

      // builders
      if (_needUpdateBuilders)
      {
        // Reassignment runs before the builder components update, so they act on fresh targets in
        // the same frame.
        UpdateBuildersTargets();
        _needUpdateBuilders = false;
      }

      // ReSharper disable once ForCanBeConvertedToForeach
      for (var i = 0; i < _allBuilderContainers.Count; i++)
      {
        _allBuilderContainers[i].BuilderContainer.GetAllOf(_tmpUpdatable);
        // ReSharper disable once ForCanBeConvertedToForeach
        for (var j = 0; j < _tmpUpdatable.Count; ++j)
        {
          _tmpUpdatable[j].Update();
        }
      }
    }

    /// <summary>
    /// Destroys every spawned group but keeps the city subscriptions; assigning City again rebuilds
    /// the groups.
    /// </summary>
    public void Clear()
    {
      ClearUnits();
      ClearBuilders();
      ClearObstacles();
      ClearBirds();
      ClearHeroes();
    }

    /// <summary>
    /// Passes the selection to every builder, and only while a city with workers is set.
    /// </summary>
    public void SelectCityObject(ICityObject obj)
    {
      if (City != null && City.Workers != null)
      {
        for (var i = 0; i < _allBuilderContainers.Count; i++)
        {
          var cont = _allBuilderContainers[i];
          cont.CityObjectSelected(obj);
        }
      }
    }

    public bool IsCityObjectSelected(ICityObject obj)
    {
      return SelectedCityObject() == obj;
    }

    public ICityObject SelectedCityObject()
    {
      return _homeScene.SelectedCityObject();
    }

    /// <summary>
    /// Finds the scene container for a building or obstacle and returns the root of its 3D model.
    /// Any other object type, or a container without a model, gives null; the second case also logs
    /// an error.
    /// </summary>
    public GameObject Get3DObjectModel(ICityObject target)
    {
      var cont = target is Building ? _homeScene.GetBuildingContainer((Building) target) : (target is Obstacle ? _homeScene.GetObstacleContainer((Obstacle) target) : null);
      if (cont == null)
      {
        return null;
      }

      var i3DModelComponent = cont.Get<I3DModelComponent>();
      if (i3DModelComponent == null)
      {
        Debug.LogError("No I3DModelComponent for building");
        return null;
      }

      return i3DModelComponent.Root;
    }

    /// <summary>
    /// Compares tracked flying obstacles with the city. Entries still present are dropped from the
    /// scratch map, new flying obstacles are created through ObstaclesOnAdded, and whatever is left
    /// in the map flies away. Ground obstacles are ignored.
    /// </summary>
    public void RebuildObstacles()
    {
      _tempObstacles.Clear();
      for (var i = 0; i < _obstacleContainers.Count; i++)
      {
        _tempObstacles.Add(_obstacleContainers[i].Obstacle, i);
      }

      if (City != null)
      {
        foreach (var obs in City.Obstacles)
        {
          if (!ObstacleUtils.IsFlyingObstacle(obs))
          {
            continue;
          }

          if (_tempObstacles.ContainsKey(obs))
          {
            _tempObstacles.Remove(obs);
          }
          else
          {
            // Appends to the list, so the indices already stored in _tempObstacles stay valid.
            ObstaclesOnAdded(obs);
          }
        }
      }

      // remove others
      foreach (var index in _tempObstacles.Values)
      {
        FlyAwayObstacle(_obstacleContainers[index].Obstacle);
      }
    }

    /// <summary>
    /// Spawns straight into camp every queued unit whose ProductionTime is at least 40 seconds
    /// older than Time.realtimeSinceStartup. Each queue is scanned from its oldest entry, and the
    /// scan stops at the first newer unit.
    /// </summary>
    public void ForceUnitsInQueueToCamp()
    {
      for (var i = 0; i < _unitsProductionQueues.Count; i++)
      {
        var queue = _unitsProductionQueues[i];
        var units = queue.Units;
        var unitsCount = units.Count;
        var newUnitsCount = -1;
        var time = Time.realtimeSinceStartup;
        // The post-increment compares the old value. With 3 units and none recent, newUnitsCount
        // ends at 3 and RemoveRange(0, 3) drops all of them. Stopping at index 1 leaves it at 1
        // and removes only the first unit, and an empty queue ends at 0.
        while (newUnitsCount++ < unitsCount - 1)
        {
          var unit = units[newUnitsCount];
          if (unit.ProductionTime > time - InstantParkingAfterInactiveTime)
          {
            break;
          }

          unit.AtCamp = true;
          AddDequeuedUnitToContainer(units[newUnitsCount]);
        }

        if (newUnitsCount >= 0)
        {
          units.RemoveRange(0, newUnitsCount);
        }
      }
    }

    /// <summary>
    /// Clears units, queues and camps, then registers every constructed camp before creating units,
    /// so the camp manager has places for them. The city's unit weapons are spawned straight to
    /// camp.
    /// </summary>
    public void RebuildUnits()
    {
      ClearUnits();

      if (City != null)
      {
        foreach (var camp in BuildingsUtils.ConstructedBuildings<CampBuilding>(City.Buildings))
        {
          _unitsInCamps.AddCamp(camp);
        }

        foreach (ProducedWeapon weapon in City.Weapons[WeaponType.Unit])
        {
          CreateUnits(weapon.DescriptionId, weapon.Count, true);
        }
      }
    }

    public global::Unity.Utils.Container<IComponent> GetObstacleContainer(Obstacle obstacle)
    {
      var index = FindObstacleIndex(obstacle);
      return index < 0 ? null : _obstacleContainers[index].ObstacleContainer;
    }

    /// <summary>
    /// Returns the first tracked obstacle with that description id.
    /// </summary>
    public global::Unity.Utils.Container<IComponent> GetObstacleContainer(int obstacleDescriptionId)
    {
      var index = FindObstacleIndex(obstacleDescriptionId);
      return index < 0 ? null : _obstacleContainers[index].ObstacleContainer;
    }

    /// <summary>
    /// Matches a clicked model to its obstacle, skipping obstacles already flying away.
    /// </summary>
    public Obstacle FindObstacleByModel(GameObject obj)
    {
      for (var i = 0; i < _obstacleContainers.Count; i++)
      {
        var modelComponent = _obstacleContainers[i].ObstacleContainer.Get<ObstacleModelComponent>();
        if (modelComponent != null && !modelComponent.Death && modelComponent.Model == obj)
        {
          return modelComponent.Obstacle;
        }
      }
      return null;
    }

    public FVector GetCityCenter()
    {
      return _expandedCityRect.Center;
    }

    /// <summary>
    /// Needs City to be set; flying obstacles are placed around this point.
    /// </summary>
    public FVector GetHqCenter()
    {
      return BuildingsUtils.Hq(City.Buildings).Position;
    }

    /// <summary>
    /// Builds a flying obstacle: a UnitObstacleAtHome with speed and radius from the graphics
    /// config for its name, a random start spot, a model under the layer, a home controller given
    /// this instance, and a position component. The obstacle is not yet in _obstacleContainers
    /// while its spot is chosen.
    /// </summary>
    private global::Unity.Utils.Container<IComponent> CreateContainerObstacleUnit(Obstacle obstacle)
    {
      var config = ConfigGraphics.GetUnitConfig(obstacle.Description.Name);
      var unit = new UnitObstacleAtHome(obstacle, config.UnitMoveSpeed, config.UnitRadius);
      SetRandomObstaclePosition(unit);

      const int initialCapacity = 2; // dimensions of container
      var cont = new global::Unity.Utils.Container<IComponent>(initialCapacity);
      var modelComponent = cont.Add(new ObstacleModelComponent(obstacle));
      // With worldPositionStays false the model keeps its local transform values under the layer.
      modelComponent.Root.transform.SetParent(_parentLayer, false);

      cont.Add(new ObstacleHomeControllerComponent(unit, this));
      cont.Add(new FlyingObstaclePositionAndRotationComponent(modelComponent.Root, unit, config));

      return cont;
    }

    private void ClearObstacles()
    {
      for (var i = 0; i < _obstacleContainers.Count; i++)
      {
        var obj = _obstacleContainers[i];
        DestroyableComponentUtils.DestroyAll(obj.ObstacleContainer);
      }
      _obstacleContainers.Clear();
    }

    /// <summary>
    /// Tries square rings around the HQ cell, starting at half-size 5 and growing by 2 up to 25. It
    /// picks a random cell on one edge of the ring and rejects it if the cell is within the
    /// combined radius of another flying obstacle, inside a building rect grown by one cell, or
    /// inside a ground obstacle's rect.
    /// </summary>
    private void SetRandomObstaclePosition(UnitObstacleAtHome unit)
    {
      var result = false;
      var distance = 5;
      var attempt = 2;
      var hqCenter = GetHqCenter();
      var leftBottomX = hqCenter.XInt;
      var leftBottomY = hqCenter.YInt;
      var newPos = FVector.Zero;

      while (!result && distance <= 25)
      {
        var randomX = 0;
        var randomY = 0;
        // Half the time x sits on the left or right edge and y is random along it, otherwise the
        // other way round. The int Random.Range leaves out the upper end; for example, distance 5
        // around y 20 gives y 15 to 24.
        if (Random.value > 0.5f)
        {
          randomX = Random.value > 0.5f ? leftBottomX + distance : leftBottomX - distance;
          randomY = Random.Range(leftBottomY - distance, leftBottomY + distance);
        }
        else
        {
          randomX = Random.Range(leftBottomX - distance, leftBottomX + distance);
          randomY = Random.value > 0.5f ? leftBottomY + distance : leftBottomY - distance;
        }

        newPos.X = randomX;
        newPos.Y = randomY;
        result = true;
        for (var i = 0; i < _obstacleContainers.Count; i++)
        {
          var oneObstacle = _obstacleContainers[i].ObstacleContainer.Get<ObstacleHomeControllerComponent>();
          if (oneObstacle != null && oneObstacle.Unit != unit)
          {
            var radius = oneObstacle.Unit.Radius + unit.Radius;
            // The squared distance, taken as an integer, is compared with the squared combined
            // radius, so no square root is needed.
            if ((oneObstacle.Unit.Position - newPos).SMagnitude.IntValue <= radius * radius)
            {
              result = false;
              break;
            }
          }
        }

        for (var i = 0; i < _city.Buildings.Count; i++)
        {
          var oneBuildingRect = _city.Buildings[i].Rect();

          // а) отступая на одну клетку
          var oneBuildingRectExtended = oneBuildingRect.Expand(1);
          if (oneBuildingRectExtended.Contains(newPos))
          {
            result = false;
          }
        }

        for (var i = 0; i < _city.Obstacles.Count; i++)
        {
          var obstacle = _city.Obstacles[i];
          if (ObstacleUtils.IsFlyingObstacle(obstacle))
          {
            continue;
          }

          if (!obstacle.Rect.Contains(newPos))
          {
            continue;
          }

          result = false;
        }

        distance += 2;

        // A spot found while distance is still below 15 after the increment (rings 5 to 11) is
        // kept at once. A spot on ring 13 or farther is thrown away and the search restarts at
        // ring 5, up to two times; the third such spot is kept. If no ring up to 25 passes, the
        // last candidate tried is still used.
        if (!result || distance < 15)
        {
          continue;
        }

        if (attempt-- <= 0)
        {
          continue;
        }

        result = false;
        distance = 5;
      }

      // check city borders
      if (newPos.X > _expandedCityRect.X2)
      {
        newPos.X = _expandedCityRect.X2;
      }
      else if (newPos.X < _expandedCityRect.X1)
      {
        newPos.X = _expandedCityRect.X1;
      }

      if (newPos.Y > _expandedCityRect.Y2)
      {
        newPos.Y = _expandedCityRect.Y2;
      }
      else if (newPos.Y < _expandedCityRect.Y1)
      {
        newPos.Y = _expandedCityRect.Y1;
      }

      unit.Position = newPos;
    }

    /// <summary>
    /// Ignores ground obstacles and ones already tracked. The new container is synced with the
    /// scene's progress state for that obstacle.
    /// </summary>
    private void ObstaclesOnAdded(Obstacle obstacle)
    {
      if (!(ObstacleUtils.IsFlyingObstacle(obstacle) && FindObstacleIndex(obstacle) < 0))
      {
        return;
      }

      var obj = CreateContainerObstacleUnit(obstacle);
      _obstacleContainers.Add(new ObstacleContainers {Obstacle = obstacle, ObstacleContainer = obj});

      _homeScene.SyncProgress(obj, obstacle);
    }

    /// <summary>
    /// When the city removes an obstacle, it flies away instead of vanishing, whatever the reward.
    /// </summary>
    private void ObstaclesOnRemoved(Obstacle obstacle, DateTime when, Cost reward)
    {
      FlyAwayObstacle(obstacle);
    }

    private int FindObstacleIndex(Obstacle obstacle)
    {
      for (var i = 0; i < _obstacleContainers.Count; i++)
      {
        if (_obstacleContainers[i].Obstacle == obstacle)
        {
          return i;
        }
      }
      return -1;
    }

    private int FindObstacleIndex(int obstacleDescriptionId)
    {
      for (var i = 0; i < _obstacleContainers.Count; i++)
      {
        if (_obstacleContainers[i].Obstacle.DescriptionId == obstacleDescriptionId)
        {
          return i;
        }
      }
      return -1;
    }

    /// <summary>
    /// Strips movement and control, clears the cached position component, and marks the model as
    /// dying, so Update destroys the container once an IShowDeath component reports it. A container
    /// without a model is destroyed and removed at once.
    /// </summary>
    private void FlyAwayObstacle(Obstacle obstacle)
    {
      var index = FindObstacleIndex(obstacle);
      if (index < 0)
      {
        return;
      }

      var one = _obstacleContainers[index];
      var cont = one.ObstacleContainer;
      cont.RemoveAllOf<ObstacleHomeControllerComponent>();
      cont.RemoveAllOf<FlyingObstaclePositionAndRotationComponent>();
      one.PositionComponent = null;
      var modelComponent = cont.Get<ObstacleModelComponent>();
      if (modelComponent != null)
      {
        modelComponent.Death = true;
      }
      else
      {
        DestroyableComponentUtils.DestroyAll(cont);
        _obstacleContainers.RemoveAt(index);
      }
    }

    /// <summary>
    /// Tests whether a flying obstacle may move to targetPoint. It checks, in order, the expanded
    /// city rect, the navigation map cell under the point, and then every other flying obstacle
    /// that occupies the point in view space. Side is written only by the last two checks; it stays
    /// unchanged on a border hit or when the other obstacle reports no position.
    /// </summary>
    public bool DoesObstacleCollide(Obstacle obstacle, FVector targetPoint, FVector position, FInt radius, ref ObstacleCollidionData collisionData)
    {
      collisionData.CityBorder = false;

      // обрезаем об границы города
      if (!_expandedCityRect.Contains(targetPoint))
      {
        collisionData.CityBorder = true;
        return true;
      }

      // обрезаем об другие препятствия
      var intX = targetPoint.XInt;
      var intY = targetPoint.YInt;
      // The expanded rect reaches below zero, so a point can pass the border check and still have
      // a negative cell; such cells skip the navigation map lookup.
      if (intX >= 0 && intY >= 0)
      {
        var co = _homeScene.NavigationMap.GetCityObj(intX, intY);
        if (co != null)
        {
          var wallCoord = co.Position;
          collisionData.Side = (targetPoint - position).VectorOrientation(wallCoord - position);
          return true;
        }
      }

      // Other obstacles are compared in view coordinates, the space AtPoint works in.
      var tempPosition = View.Model2View(targetPoint);
      for (var i = 0; i < _obstacleContainers.Count; i++)
      {
        var some = _obstacleContainers[i];
        if (some.Obstacle == obstacle)
        {
          continue;
        }

        if (!some.AtPoint(tempPosition))
        {
          continue;
        }

        var anotherUnitPosition = some.UnitPosition();
        if (anotherUnitPosition != FVector.Zero)
        {
          collisionData.Side = (targetPoint - position).VectorOrientation(anotherUnitPosition - position);
        }
        return true;
      }

      return false;
    }

    /// <summary>
    /// A building is returned only if the point, converted to model space, falls inside its rect;
    /// other objects from the navigation map are returned as found.
    /// </summary>
    public ICityObject GetCityObjectOverPoint(Vector3 point, bool ignoreWallsAndTraps = false)
    {
      var co = _homeScene.NavigationMap.GetCityObj(point, false, ignoreWallsAndTraps);
      var refBuilding = co as Building;
      if (refBuilding != null)
      {
        var worldPoint = View.View2Model(point);
        return !refBuilding.Rect().Contains(worldPoint) ? null : refBuilding;
      }

      return co;
    }

    /// <summary>
    /// With a producer and no instant flag, the units wait in that producer's queue and get their
    /// containers later in Update; otherwise the containers are made now, grouped by description
    /// id. Either way every new unit goes to the camp manager at once with the instant flag, so
    /// queued units are registered with camps before their containers exist.
    /// </summary>
    private void CreateUnits(int descriptionId, int count, bool instantlyToCamp = false, ProducerBuilding producer = null)
    {
      var config = City.Config;
      var unitDescription = config.Unit[descriptionId];
      var unitLevel = City.Research.UnitLevel(unitDescription);
      var units = new List<IUnitAtHome>();
      if (producer != null && !instantlyToCamp)
      {
        // One queue per producer, created on first use and kept even when it is empty.
        var queue = _unitsProductionQueues.Find(q => q.Producer == producer);
        if (queue == null)
        {
          queue = new UnitsProductionQueue
          {
            Producer = producer,
            Units = new List<UnitAtHome>()
          };
          _unitsProductionQueues.Add(queue);
        }

        // The loop uses up count; zero or a negative count creates nothing.
        while (count-- > 0)
        {
          var unit = new UnitAtHome(unitDescription, unitLevel, producer);
          units.Add(unit);
          queue.Units.Add(unit);
        }
      }
      else
      {
        var cont = _unitContainers.Find(c => c.DescriptionId == descriptionId);
        if (cont == null)
        {
          cont = new UnitContainers
          {
            DescriptionId = descriptionId,
            UnitsContainer = new List<global::Unity.Utils.Container<IComponent>>()
          };
          _unitContainers.Add(cont);
        }

        while (count-- > 0)
        {
          var unit = new UnitAtHome(unitDescription, unitLevel, producer) { AtCamp = instantlyToCamp };
          units.Add(unit);
          cont.UnitsContainer.Add(CreateContainerHomeUnit(unit));
        }
      }

      _unitsInCamps.AddUnits(units, instantlyToCamp);
    }

    /// <summary>
    /// Creates the container for a unit leaving a production queue and makes the description group
    /// if needed. The camp manager was already told about the unit in CreateUnits.
    /// </summary>
    private void AddDequeuedUnitToContainer(UnitAtHome unit)
    {
      var cont = _unitContainers.Find(c => c.DescriptionId == unit.Description.Id);
      if (cont == null)
      {
        cont = new UnitContainers
        {
          DescriptionId = unit.Description.Id,
          UnitsContainer = new List<global::Unity.Utils.Container<IComponent>>()
        };
        _unitContainers.Add(cont);
      }

      cont.UnitsContainer.Add(CreateContainerHomeUnit(unit));
    }

    /// <summary>
    /// Removes up to count units of one description, first from production queues (scanning each
    /// from its end) and then from spawned containers; the default count removes all of them.
    /// </summary>
    private void RemoveUnits(int descriptionId, int count = int.MaxValue)
    {
      if (count <= 0)
      {
        return;
      }

      for (var i = 0; i < _unitsProductionQueues.Count; i++)
      {
        var units = _unitsProductionQueues[i].Units;
        var unitsCount = units.Count;
        while (unitsCount-- > 0)
        {
          var unit = units[unitsCount];
          if (unit.Description.Id != descriptionId)
          {
            continue;
          }

          --count;
          units.RemoveAt(unitsCount);
          _unitsInCamps.RemoveUnit(unit);
          if (count <= 0)
          {
            return;
          }
        }
      }

      var cont = _unitContainers.Find(c => c.DescriptionId == descriptionId);
      if (cont == null)
      {
        return;
      }

      var list = cont.UnitsContainer;
      while (count-- > 0 && list.Count > 0)
      {
        // Prefers a unit whose model is not visible, so the removal is less noticeable. If every
        // unit is visible, or none has a model component, the last one is removed.
        var index = FindInvisibleUnitIndex(list);
        var unitCont = list[index];
        var unit = unitCont.Get<UnitAtHome>();
        if (unit != null)
        {
          _unitsInCamps.RemoveUnit(unit);
        }

        DestroyableComponentUtils.DestroyAll(unitCont);
        list.RemoveAt(index);
      }
    }

    /// <summary>
    /// Weapon change handler: a positive count creates units through the producer's queue and a
    /// negative count removes that many. Zero counts and weapons other than units are ignored.
    /// </summary>
    private void UnitsOnProducedRemoved(WeaponType type, int descriptionId, int count, ProducerBuilding producer)
    {
      if (type != WeaponType.Unit || count == 0)
      {
        return;
      }

      if (count > 0)
      {
        CreateUnits(descriptionId, count, producer: producer);
      }
      else
      {
        RemoveUnits(descriptionId, -count);
      }
    }

    /// <summary>
    /// Destroys spawned unit containers, drops queues and registered updatables, and clears the
    /// camp manager.
    /// </summary>
    private void ClearUnits()
    {
      _unitsUpdatableComponents.Clear();
      for (var i = 0; i < _unitContainers.Count; i++)
      {
        DestroyableComponentUtils.DestroyAll(_unitContainers[i].UnitsContainer);
      }
      _unitContainers.Clear();
      _unitsProductionQueues.Clear();
      _unitsInCamps.Clear();
    }

    /// <summary>
    /// Falls back to count - 1, which is -1 for an empty list; RemoveUnits calls it only while the
    /// list has items.
    /// </summary>
    private int FindInvisibleUnitIndex(List<global::Unity.Utils.Container<IComponent>> list)
    {
      var count = list.Count;
      for (var i = 0; i < count; i++)
      {
        var modelComponent = list[i].Get<I3DModelComponent>();
        if (modelComponent == null || modelComponent.ModelVisible())
        {
          continue;
        }

        return i;
      }
      return count - 1;
    }

    /// <summary>
    /// Components added here are updated every frame after the camp manager. Apart from ClearUnits,
    /// only RemoveFromUpdate takes them out of the list.
    /// </summary>
    public void AddToUpdate(IUpdatableComponent component)
    {
      _unitsUpdatableComponents.Add(component);
    }

    public void RemoveFromUpdate(IUpdatableComponent component)
    {
      _unitsUpdatableComponents.Remove(component);
    }

    /// <summary>
    /// Builds a unit container from three parts: an ObjectComponent whose common prefab is loaded
    /// with OnPrefabLoaded as callback, a position component given this instance, and the
    /// UnitAtHome itself as a component, so RemoveUnits can find it with Get&lt;UnitAtHome&gt;.
    /// </summary>
    private global::Unity.Utils.Container<IComponent> CreateContainerHomeUnit(UnitAtHome unit)
    {
      const int initialCapacity = 2; // dimensions of container
      var cont = new global::Unity.Utils.Container<IComponent>(initialCapacity);
      var fullComponent = new ObjectComponent(unit.ToString());
      Share.PrefabLinks.UnitLinks.LoadWeaponPrefab(WeaponType.Unit, unit.Description.Id, unit.Level, fullComponent.OnPrefabLoaded, UnitLinks.ModelType.Common);
      var modelComponent = cont.Add(fullComponent);

      // Lets the unit replace the model source later and get back the resulting model.
      unit.ChangeSource = (go) =>
      {
        fullComponent.Source = go;
        return fullComponent.Model;
      };
      var unitPositionComponent = new HomeUnitPositionAndRotationComponent(modelComponent.Root, modelComponent.Source, unit, this);
      modelComponent.Root.transform.SetParent(_parentLayer, false);
      // A low-poly level above zero means an alternative model exists; it is loaded into the
      // position component through OnFakePrefabLoaded.
      var fakeLevel = Share.PrefabLinks.UnitLinks.GetWeaponPrefabLevel(WeaponType.Unit, unit.DescriptionId, unit.Level, UnitLinks.ModelType.LowPoly);
      if (fakeLevel > 0)
      {
        Share.PrefabLinks.UnitLinks.LoadWeaponPrefab(WeaponType.Unit, unit.DescriptionId, fakeLevel, unitPositionComponent.OnFakePrefabLoaded, UnitLinks.ModelType.LowPoly);
      }
      cont.Add(unitPositionComponent);
      cont.Add(unit);
      return cont;
    }

    /// <summary>
    /// x is random within 4 of the midpoint between X1 and Y2 of the expanded rect, and z is its Y1
    /// edge. For X1 -3 and Y2 43 that gives x from 16 to 24 at z -3.
    /// </summary>
    public Vector3 GetUnitFreeSpawnPosition()
    {
      var leftBorder = _expandedCityRect.X1.ToFloat();
      var center = leftBorder + (_expandedCityRect.Y2.ToFloat() - leftBorder) * 0.5f;
      return new Vector3(Random.Range(center - 4, center + 4), 0, _expandedCityRect.Y1.ToFloat());
    }

    /// <summary>
    /// Returns null when the touch hits no bird, leaving the touch to other handlers. Otherwise the
    /// switcher pairs a click that hurts that bird with the camera mover, which is told whether the
    /// tutorial is running.
    /// </summary>
    public IInputState CreateInputState(global::Unity.GameEngine.Touch touch)
    {
      var container = GetBirdAtPosition(touch.Position);
      if (container == null)
        return null;
      Action<Vector2> onClick = _ => BirdOnClick(container);
      var isTutorial = QuestsUtils.InTutorial();
      return new InputStateSwitcher(_homeScene as SceneBase, onClick, Share.Graphics.MakeCameraMover(onClick, isTutorial));
    }
    
    private void BirdOnClick(global::Unity.Utils.Container<IComponent> birdContainer)
    {
      var bird = birdContainer.Get<BirdHomeComponent>();
      if (bird!=null)
        bird.Hurt();
    }

    /// <summary>
    /// Casts from the screen point to a collider and accepts it only if its parent object's name
    /// starts with "Baklan" and that parent has a parent of its own. That grandparent must be the
    /// model root of one of the bird containers.
    /// </summary>
    public global::Unity.Utils.Container<IComponent> GetBirdAtPosition(Vector2 screenPos)
    {
      if (_birdsContainers.Count > 0)
      {
        var col = Share.Graphics.Camera3D.ScreenToCollider(screenPos);
        if (col == null)
        {
          return null;
        }
        var modelParent = col.transform.parent == null ? null : col.transform.parent.gameObject;
        if (modelParent == null || modelParent.transform.parent == null || !modelParent.name.StartsWith("Baklan"))
        {
          return null;
        }
        var model = modelParent.transform.parent.gameObject;
        foreach (var birdHomeComponent in _birdsContainers)
        {
          var i3DModelComponent = birdHomeComponent.Get<I3DModelComponent>();
          if (i3DModelComponent != null && i3DModelComponent.Root == model)
          {
            return birdHomeComponent;
          }
        }
      }
      return null;
    }

    private void ClearBirds()
    {
      for (var i = 0; i < _birdsContainers.Count; i++)
      {
        DestroyableComponentUtils.DestroyAll(_birdsContainers[i]);
      }
      _birdsContainers.Clear();
    }

    /// <summary>
    /// Rolls 1 to 3 birds, since the int range leaves out 4. Containers beyond the roll are
    /// destroyed and removed before the survivors are reinitialised. When more birds are needed,
    /// the existing ones are reinitialised first and new ones are added after, so only the old ones
    /// get Init here.
    /// </summary>
    private void RebuildBirds()
    {
      var count = Random.Range(1, 4);
      if (count < _birdsContainers.Count)
      {
        for (var i = count; i < _birdsContainers.Count; i++)
        {
          _birdsContainers[i].GetAllOf(_tmpDestroyable);
          for (var j = 0; j < _tmpDestroyable.Count; j++)
          {
            _tmpDestroyable[j].Destroy();
          }
        }
        _birdsContainers.RemoveRange(count, _birdsContainers.Count-count);
        ReinitAllBirds();
      }
      else
      {
        ReinitAllBirds();
        while (_birdsContainers.Count < count)
        {
          _birdsContainers.Add(CreateContainerBird());
        }
      }
    }

    /// <summary>
    /// Uniform random point inside the expanded rect on the ground plane, y 0.
    /// </summary>
    public Vector3 GetCityRandomPosition()
    {
      float x1 = _expandedCityRect.X1.ToFloat();
      float x2 = _expandedCityRect.X2.ToFloat();
      float y1 = _expandedCityRect.Y1.ToFloat();
      float y2 = _expandedCityRect.Y2.ToFloat();
      return new Vector3(Random.Range(x1, x2), 0, Random.Range(y1, y2));
    }

    /// <summary>
    /// Draws up to 11 random city points and returns the first one at least distance away, or the
    /// 11th draw if none was.
    /// </summary>
    public Vector3 GetNextPositionForBird(Vector3 currentPosition, float distance)
    {
      Vector3 newPosition;
      var attemptsCount = 0;
      do
      {
        newPosition = GetCityRandomPosition();
        attemptsCount++;
      }
      while ((currentPosition - newPosition).sqrMagnitude < distance * distance && attemptsCount < 11);

      return newPosition;
    }

    private void ReinitAllBirds()
    {
      for (var i = 0; i < _birdsContainers.Count; i++)
      {
        var unit = _birdsContainers[i].Get<BirdHomeComponent>();
        if (unit != null)
        {
          unit.Init();
        }
      }
    }

    /// <summary>
    /// The bird prefab is available at once, unlike unit prefabs, which are loaded through a
    /// callback.
    /// </summary>
    private global::Unity.Utils.Container<IComponent> CreateContainerBird()
    {
      var bird = Share.PrefabLinks.Creatures.GetBirdPrefab();
      const int initialCapacity = 2; // dimensions of container
      var cont = new global::Unity.Utils.Container<IComponent>(initialCapacity);
      var modelComponent = cont.Add(new ObjectComponent("Bird", bird));
      modelComponent.Root.transform.SetParent(_parentLayer, false);
      cont.Add(new BirdHomeComponent(modelComponent.Root, this));

      return cont;
    }

    /// <summary>
    /// Spawns one hero for each HeroPlaceBuilding that has a hero assigned.
    /// </summary>
    private void RebuildHeroes()
    {
      ClearHeroes();

      // populate all container with heroes
      if (_city != null)
      {
        foreach (var building in _city.Buildings)
        {
          if (!(building is HeroPlaceBuilding))
          {
            continue;
          }

          AddHero(building as HeroPlaceBuilding);
        }
      }
    }

    private void AddHero(HeroPlaceBuilding building)
    {
      // Hero id 0 means an empty place, so nothing is spawned.
      if (building.Hero == 0)
      {
        return;
      }

      // A place already tracked keeps its existing hero container.
      var index = FindHeroIndex(building);
      if (index < 0)
      {
        var cont = CreateContainerHero(building);
        _allHeroesContainers.Add(
          new HeroContainers
          {
            HeroContainer = cont,
            HeroId = building.Hero,
            HeroPlace = building,
            Level = building.HeroLevel
          });
      }
    }

    private int FindHeroIndex(HeroPlaceBuilding building)
    {
      for (var i = 0; i < _allHeroesContainers.Count; i++)
      {
        if (_allHeroesContainers[i].HeroPlace == building)
        {
          return i;
        }
      }
      return -1;
    }

    /// <summary>
    /// The hero's unit description comes from the place using the user's config, and its prefab is
    /// loaded at the place's hero level.
    /// </summary>
    private global::Unity.Utils.Container<IComponent> CreateContainerHero(HeroPlaceBuilding heroPlace)
    {
      var initialCapacity = 2; // dimensions of container
      var cont = new global::Unity.Utils.Container<IComponent>(initialCapacity);

      var unitDescription = heroPlace.HeroUnit(Share.User.Config);
      var objectComponent = new ObjectComponent(unitDescription.ToString());
      Share.PrefabLinks.UnitLinks.LoadWeaponPrefab(WeaponType.Unit, unitDescription.Id, heroPlace.HeroLevel, objectComponent.OnPrefabLoaded, UnitLinks.ModelType.Common);

      var modelComponent = cont.Add(objectComponent);

      modelComponent.Root.transform.SetParent(_parentLayer, false);

      cont.Add(new HeroHomeComponent(modelComponent.Root, heroPlace, this));

      return cont;
    }

    private void ClearHeroes()
    {
      for (var i = 0; i < _allHeroesContainers.Count; i++)
      {
        var obj = _allHeroesContainers[i];
        DestroyableComponentUtils.DestroyAll(obj.HeroContainer);
      }
      _allHeroesContainers.Clear();
    }

    /// <summary>
    /// Recreates one builder per BuilderBuilding and teleports them straight to their current work,
    /// since the fresh builders are not walking anywhere yet.
    /// </summary>
    public void RebuildBuilders()
    {
      // clear
      ClearBuilders();

      if (City == null)
      {
        return;
      }

      // populate all container with ICityObject
      foreach (var cityObj in City.Buildings)
      {
        if (cityObj is BuilderBuilding )
        {
          AddBuilder(cityObj);
        }
      }

      UpdateBuildersTargets(true);
    }

    private void ClearBuilders()
    {
      for (var i = 0; i < _allBuilderContainers.Count; i++)
      {
        var obj = _allBuilderContainers[i];
        DestroyableComponentUtils.DestroyAll(obj.BuilderContainer);
      }
      _allBuilderContainers.Clear();
    }

    private global::Unity.Utils.Container<IComponent> CreateContainerBuilder(Building building)
    {
      var initialCapacity = 2; // dimensions of container
      var cont = new global::Unity.Utils.Container<IComponent>(initialCapacity);
      var componentRoot = cont.Add(new BuilderHomeControllerComponent("builder", Share.PrefabLinks.UnitLinks.UnitBuilderPrefab, building, this));
      componentRoot.Root.transform.SetParent(_parentLayer, false);

      return cont;
    }

    private int FindBuilderIndex(Building building)
    {
      for (var i = 0; i < _allBuilderContainers.Count; i++)
      {
        if (_allBuilderContainers[i].HomeBuilding == building)
        {
          return i;
        }
      }
      return -1;
    }

    /// <summary>
    /// Ignores a building that already has a builder.
    /// </summary>
    private void AddBuilder(Building building)
    {
      var index = FindBuilderIndex(building);
      if (index >= 0)
      {
        return;
      }

      var cont = CreateContainerBuilder(building);
      _allBuilderContainers.Add(
        new BuilderContainers
        {
          BuilderContainer = cont,
          HomeBuilding = building
        });
    }

    private void RemoveBuilder(Building building)
    {
      var index = FindBuilderIndex(building);
      if (index < 0)
      {
        return;
      }

      DestroyableComponentUtils.DestroyAll(_allBuilderContainers[index].BuilderContainer);
      _allBuilderContainers.RemoveAt(index);
    }

    private void OnWorkersChanged()
    {
      _needUpdateBuilders = true;
    }

    /// <summary>
    /// Transform of the building's 3D model root, or null if the building has no scene container or
    /// model yet.
    /// </summary>
    public Transform GetBuilderHomeTransform(Building building)
    {
      var cont = _homeScene.GetBuildingContainer(building);
      if (cont != null)
      {
        var comp = cont.Get<I3DModelComponent>();
        if (comp != null && comp.Root != null)
        {
          return comp.Root.transform;
        }
      }

      return null;
    }

    /// <summary>
    /// Matches builders to city workers in three passes. First it drops workers that no longer
    /// exist. Then each unassigned worker whose job lasts over one second gets the first idle
    /// builder. Finally it frees builders whose worker was recorded in the first pass but not met
    /// again. Workers beyond the number of idle builders get none, and teleportToTarget is passed
    /// to every SetTarget.
    /// </summary>
    public void UpdateBuildersTargets(bool teleportToTarget = false)
    {
      _tempBuilders.Clear();
      for (var i = 0; i < _allBuilderContainers.Count; i++)
      {
        var one = _allBuilderContainers[i];
        if (one.Working == null)
        {
          continue;
        }

        // Is still exists
        var contains = City.Workers.Contains(one.Working);
        if (!contains)
        {
          one.Working = null;
          one.SetTarget(null, teleportToTarget);
        }
        else
        {
          _tempBuilders.Add(one.Working, i);
        }
      }

      // update workers
      foreach (var worker in City.Workers)
      {
        if (_tempBuilders.ContainsKey(worker))
        {
          _tempBuilders.Remove(worker);
          continue;
        }

        // Jobs of one second or less get no builder; for example, a 0.5 s task is skipped.
        var seconds = (worker.FinishTime - worker.StartTime).TotalSeconds;
        if (seconds <= 1)
        {
          continue;
        }

        // find first free
        foreach (var oneBuilder in _allBuilderContainers)
        {
          if (oneBuilder.Working != null)
          {
            continue;
          }

          oneBuilder.Working = worker;
          oneBuilder.SetTarget(GetWorkerTargetObject(worker), teleportToTarget);
          break;
        }
      }

      // remove free workers about builders
      foreach (var index in _tempBuilders.Values)
      {
        var one = _allBuilderContainers[index];
        one.Working = null;
        one.SetTarget(null, teleportToTarget);
      }
    }

    /// <summary>
    /// Buildings and obstacles are the only worker targets; any other worker type yields null,
    /// which SetTarget receives as no target.
    /// </summary>
    private ICityObject GetWorkerTargetObject(IWorker worker)
    {
      ICityObject target;
      if (worker is WorkerBuilding)
      {
        target = (worker as WorkerBuilding).Building;
      }
      else if (worker is WorkerObstacle)
      {
        target = (worker as WorkerObstacle).Obstacle;
      }
      else
      {
        target = null;
      }
      return target;
    }

    /// <summary>
    /// The City setter hooks only OnBuildingChange to building events, so this method and
    /// OnBuildingRemoved run only when called from outside.
    /// </summary>
    public void OnBuildingAdded(Building building)
    {
      // builders
      if (building is BuilderBuilding)
      {
        AddBuilder(building);
      }
    }

    /// <summary>
    /// Only camp changes matter here; they go to the camp manager together with the reason.
    /// </summary>
    private void OnBuildingChange(Building building, BuildingChangeReason changeReason)
    {
      // camps
      if (building is CampBuilding)
      {
        _unitsInCamps.CampBuildingChanged(building as CampBuilding, changeReason);
      }
    }

    /// <summary>
    /// Builders and camps are handled independently; each check depends only on the building's
    /// type.
    /// </summary>
    public void OnBuildingRemoved(Building building)
    {
      // builders
      if (building is BuilderBuilding)
      {
        RemoveBuilder(building);
      }
      // camps
      var camp = building as CampBuilding;
      if (camp != null)
      {
        _unitsInCamps.RemoveCamp(camp);
      }
    }

    public void ShowEffectFromPool(GameObject effectPrefab, Vector3 position)
    {
      _homeScene.ShowPooledEffect(effectPrefab, position);
    }
  }
}
