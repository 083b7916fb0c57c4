/*
 * Keeps each battle object's components in a Container keyed by object id, plus flat lists of tick
 * and updatable components so Tick and Update run them without walking the containers. When a
 * battle object is removed, its IShowDeath components are flagged and kept alive. Update destroys
 * their container only after every one of them reports NeedDestroyContainer. ContainerAdd and
 * ContainerDel register and unregister containers and keep the flat lists in step with _objects.
 */
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.BuildingGameObject;
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components.Battle
{
	public class BattleContainers
	{
		private readonly Dictionary<int, Container<IComponent>> _objects = new Dictionary<int, Container<IComponent>>(128);

		private readonly List<ITickComponent> _allTickComponents = new List<ITickComponent>(128);

		private readonly List<IUpdatableComponent> _allUpdatableComponents = new List<IUpdatableComponent>(128);

		/// <summary>
		/// One entry per container that had IShowDeath components when added through ContainerAdd,
		/// keyed by that container's id.
		/// </summary>
		private readonly List<KeyValuePair<int, List<IShowDeath>>> _allNeedDestroyComponents = new List<KeyValuePair<int, List<IShowDeath>>>(128);

		private readonly List<IShowDeath> _tmpShowDeath = new List<IShowDeath>(4);

		private readonly List<IShowDestroyed> _tmpShowDestroyed = new List<IShowDestroyed>(4);

		private readonly List<IComponentForCityObject> _tmpCityObject = new List<IComponentForCityObject>(4);

		private readonly List<int> _toDeleteList = new List<int>(8);

		private readonly List<BuildingModelComponent> _tmpBuilding = new List<BuildingModelComponent>(4);

		/// <summary>
		/// Delegate created on first need and then reused for every matching unit death.
		/// </summary>
		private static BattleUnitShoterComponent.SpecialDeath _airDirectDeath;

		private static BattleUnitShoterComponent.SpecialDeath _momentoMoreDeath;

		public void Tick()
		{
			// Count is read once, so components registered during a pass are first ticked on the
			// next pass.
			for (int i = 0, count = _allTickComponents.Count; i < count; i++)
			{
				_allTickComponents[i].Tick();
			}
		}

		public void Update()
		{
			for (int i = 0, count = _allUpdatableComponents.Count; i < count; i++)
			{
				_allUpdatableComponents[i].Update();
			}
			_toDeleteList.Clear();
			// Ids are collected first and deleted afterwards because ContainerDel removes entries
			// from the list being scanned.
			for (int j = 0; j < _allNeedDestroyComponents.Count; j++)
			{
				List<IShowDeath> value = _allNeedDestroyComponents[j].Value;
				bool flag = true;
				for (int k = 0; k < value.Count; k++)
				{
					if (!value[k].NeedDestroyContainer)
					{
						flag = false;
						break;
					}
				}
				if (flag)
				{
					_toDeleteList.Add(_allNeedDestroyComponents[j].Key);
				}
			}
			for (int l = 0; l < _toDeleteList.Count; l++)
			{
				ContainerDel(_toDeleteList[l]);
			}
		}

		public bool Contains(int id)
		{
			return _objects.ContainsKey(id);
		}

		public T GetComponent<T>(int id) where T : class
		{
			if (_objects.TryGetValue(id, out var value))
			{
				return value.Get<T>();
			}
			return null;
		}

		/// <summary>
		/// Adds only to an existing id, and updatable components get one Update right away. An
		/// IShowDeath added here is logged as an error and is not put in the death-wait list, so it
		/// never delays destruction.
		/// </summary>
		public bool AddComponent(int id, IComponent component)
		{
			if (_objects.TryGetValue(id, out var value))
			{
				value.Add(component);
				if (component is ITickComponent item)
				{
					_allTickComponents.Add(item);
				}
				if (component is IUpdatableComponent updatableComponent)
				{
					_allUpdatableComponents.Add(updatableComponent);
					updatableComponent.Update();
				}
				if (component is IShowDeath)
				{
					Debug.LogError("Dynamically add IShowDeath component=" + component + " in battle");
				}
				return true;
			}
			// For an unknown id the component is destroyed if it can be, so the caller must not
			// reuse it after a false result.
			Debug.LogWarning("AddComponent=" + component + " to undefined Battle object id=" + id);
			if (component is IDestroyableComponent)
			{
				((IDestroyableComponent)component).Destroy();
			}
			return false;
		}

		/// <summary>
		/// Returns false for an unknown id. Example with id 42 holding a death-showing view and a
		/// tickable extra: the view gets Death set and moves to a new container under -42, which
		/// Update later destroys, and the rest of container 42 is destroyed now.
		/// </summary>
		public bool OnBattleObjectRemoved(BattleObject obj)
		{
			int id = obj.Id;
			if (!_objects.TryGetValue(id, out var value))
			{
				return false;
			}
			value.GetAllOf(_tmpShowDeath);
			if (_tmpShowDeath.Count > 0)
			{
				BattleUnitShoterComponent.SpecialDeath specialDeath = GetSpecialDeath(obj);
				for (int i = 0; i < _tmpShowDeath.Count; i++)
				{
					if (specialDeath != null && _tmpShowDeath[i] is BattleUnitShoterComponent)
					{
						((BattleUnitShoterComponent)(object)_tmpShowDeath[i]).ShowSpecialDeath = specialDeath;
					}
					_tmpShowDeath[i].Death = true;
				}
				// When every component shows death, the whole container stays under its own id and
				// waits in the death list.
				if (_tmpShowDeath.Count == value.Count)
				{
					return true;
				}
				Container<IComponent> container = new Container<IComponent>(2);
				for (int j = 0; j < _tmpShowDeath.Count; j++)
				{
					IShowDeath showDeath = _tmpShowDeath[j];
					// Untracked before ContainerAdd re-registers them, so they are not listed
					// twice in the tick and update lists.
					value.Remove(showDeath, false);
					Untrack(showDeath);
					container.Add(showDeath);
				}
				ContainerAdd(-id, container);
			}
			ContainerDel(id);
			return true;
		}

		public void Clear()
		{
			foreach (KeyValuePair<int, Container<IComponent>> @object in _objects)
			{
				DestroyableComponentUtils.DestroyAll(@object.Value);
			}
			_objects.Clear();
			_allTickComponents.Clear();
			_allUpdatableComponents.Clear();
			_allNeedDestroyComponents.Clear();
		}

		public void PrepareForBattle()
		{
			foreach (Container<IComponent> value in _objects.Values)
			{
				value.GetAllOf(_tmpShowDestroyed);
				for (int i = 0; i < _tmpShowDestroyed.Count; i++)
				{
					_tmpShowDestroyed[i].PrepareForBattle();
				}
			}
		}

		/// <summary>
		/// A null container is ignored. A duplicate id makes Dictionary.Add throw after the
		/// components have already been put into the flat lists.
		/// </summary>
		public void ContainerAdd(int id, Container<IComponent> container)
		{
			if (container == null)
			{
				return;
			}
			IList<IComponent> allComponents = container.GetAllComponents();
			List<IShowDeath> list = null;
			for (int i = 0; i < allComponents.Count; i++)
			{
				IComponent component = allComponents[i];
				if (component is ITickComponent item)
				{
					_allTickComponents.Add(item);
				}
				if (component is IUpdatableComponent updatableComponent)
				{
					_allUpdatableComponents.Add(updatableComponent);
					updatableComponent.Update();
				}
				if (component is IShowDeath item2)
				{
					if (list == null)
					{
						list = new List<IShowDeath>(2);
					}
					list.Add(item2);
				}
			}
			if (list != null)
			{
				_allNeedDestroyComponents.Add(new KeyValuePair<int, List<IShowDeath>>(id, list));
			}
			_objects.Add(id, container);
		}

		/// <summary>
		/// The id must exist, because the indexer throws KeyNotFoundException otherwise. Only the
		/// first matching death-list entry is removed.
		/// </summary>
		public void ContainerDel(int id)
		{
			for (int i = 0; i < _allNeedDestroyComponents.Count; i++)
			{
				KeyValuePair<int, List<IShowDeath>> keyValuePair = _allNeedDestroyComponents[i];
				if (keyValuePair.Key == id)
				{
					_allNeedDestroyComponents.RemoveAt(i);
					break;
				}
			}
			Container<IComponent> container = _objects[id];
			_objects.Remove(id);
			IList<IComponent> allComponents = container.GetAllComponents();
			int count = allComponents.Count;
			for (int j = 0; j < count; j++)
			{
				Untrack(allComponents[j]);
			}
			DestroyableComponentUtils.DestroyAll(container);
		}

		private void Untrack(IComponent component)
		{
			if (component is ITickComponent item)
			{
				_allTickComponents.Remove(item);
			}
			if (component is IUpdatableComponent item2)
			{
				_allUpdatableComponents.Remove(item2);
			}
		}

		/// <summary>
		/// Returns the first matching building in dictionary enumeration order, or null when none
		/// matches.
		/// </summary>
		public FVector? FindDefenderBuildingPos(SpecialBuilding type)
		{
			foreach (KeyValuePair<int, Container<IComponent>> @object in _objects)
			{
				@object.Value.GetAllOf(_tmpBuilding);
				for (int i = 0; i < _tmpBuilding.Count; i++)
				{
					BuildingModelComponent buildingModelComponent = _tmpBuilding[i];
					if (buildingModelComponent.Building != null && buildingModelComponent.Building.Description.SpecialType == type)
					{
						return buildingModelComponent.Building.Position;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Lazily yields through one shared buffer, so two enumerations must not overlap. Changing
		/// _objects while iterating makes the dictionary enumerator throw.
		/// </summary>
		public IEnumerable<IComponentForCityObject> AllComponentForCityObject
		{
			get
			{
				foreach (Container<IComponent> value in _objects.Values)
				{
					value.GetAllOf(_tmpCityObject);
					for (int i = 0; i < _tmpCityObject.Count; i++)
					{
						yield return _tmpCityObject[i];
					}
				}
			}
		}

		/// <summary>
		/// Only units killed by a building named trap_air_direct or trap_momento_more get a special
		/// death. Every other case returns null.
		/// </summary>
		private static BattleUnitShoterComponent.SpecialDeath GetSpecialDeath(BattleObject obj)
		{
			if (obj is BattleUnit)
			{
				BattleUnit battleUnit = (BattleUnit)obj;
				if (battleUnit.Killer is BattleBuilding)
				{
					BattleBuilding battleBuilding = (BattleBuilding)battleUnit.Killer;
					if (battleBuilding.Description.Name == "trap_air_direct")
					{
						if (_airDirectDeath == null)
						{
							_airDirectDeath = TrapAirDirectEffect.ShowAirDirectDeathEffect;
						}
						return _airDirectDeath;
					}
					if (battleBuilding.Description.Name == "trap_momento_more")
					{
						if (_momentoMoreDeath == null)
						{
							_momentoMoreDeath = TrapMomentoMoreEffect.ShowMomentoMoreDeathEffect;
						}
						return _momentoMoreDeath;
					}
				}
			}
			return null;
		}
	}
}
