/*
 * Spawns and drives a crowd of human objects under one root transform, sized from the buildings of
 * a city or of a battle's defender, walls excluded. Init chooses the mode and calls Spawn, which
 * always clears the previous crowd first. Update, SelectBuilding and StartFlighting then forward
 * to every HumanComponent, and each of those gets this object as shared context. Only the battle
 * mode allows flight.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using UnityEngine;

namespace BelriNex.Unity.Game.UserScenes
{
	/// <summary>
	/// The villagers walking about a city, one for every two of its buildings other than walls (at
	/// most MaxPeople). In a battle they fly to the town hall when the fight starts.
	/// </summary>
	public class PeopleAnimation
	{
		private const int MaxPeople = 20;
		private const float PeopleNumBase = 10f;

		public static readonly Vector2 SpeedRange = new Vector2(0.6f, 0.9f);
		public static readonly Vector2 FlightingSpeedRange = new Vector2(2.5f, 3.5f);
		public static readonly Vector2 DelayRange = new Vector2(1f, 4f);
		public static readonly Vector2 DelayInBuildingRange = new Vector2(0.5f, 2f);

		private readonly Transform _root;
		private readonly List<HumanComponent> _people = new List<HumanComponent>();

		public PeopleAnimation(Transform root, IUserScene scene)
		{
			_root = root;
			Scene = scene;
		}

		public IUserScene Scene { get; private set; }
		public FInt PeopleRadius { get { return (FInt)0.3f; } }
		/// <summary>
		/// Crowd size relative to ten people, e.g. 20 people give 2.0 and 5 give 0.5.
		/// </summary>
		public float PeopleNumCoef { get { return _people.Count / PeopleNumBase; } }
		public float LastSmokeAnimStartTime { get; set; }
		public bool CanFlight { get; private set; }
		public bool Flighting { get; private set; }

		public void Init(City city)
		{
			// CanFlight must be set before Spawn, because each HumanComponent receives its value
			// when it is created.
			CanFlight = false;
			Spawn(city.Buildings.Count(b => b.Description.SpecialType != SpecialBuilding.Wall));
		}

		public void Init(Battle battle)
		{
			CanFlight = true;
			var buildings = battle.Defender.Buildings;
			// A defender with no building list gets no people, though the old crowd is still
			// cleared.
			Spawn(buildings == null ? 0 : buildings.Count(b => battle.Config.Building[b.DescriptionId].SpecialType != SpecialBuilding.Wall));
		}

		private void Spawn(int buildings)
		{
			Clear();
			var creatures = Share.PrefabLinks.Creatures;
			// One person per two counted buildings, capped at MaxPeople: 25 buildings give 12
			// people, 60 give 20.
			for (int i = 0; i < Mathf.Min(buildings / 2, MaxPeople); i++)
			{
				var prefab = creatures == null ? null : creatures.GetHumanPrefab();
				// Spawning stops at the first missing prefab and keeps the people already made.
				if (prefab == null)
					return;
				var go = Object.Instantiate(prefab, _root, false);
				_people.Add(new HumanComponent(go, this, CanFlight, true));
			}
		}

		public void Update()
		{
			foreach (var human in _people)
				human.Update();
		}

		public void Clear()
		{
			foreach (var human in _people)
				Object.Destroy(human.RootTransform.gameObject);
			_people.Clear();
			HumanComponent.ResetIds();
			// Resetting Flighting lets a later crowd start flying again.
			Flighting = false;
		}

		public void SelectBuilding(Building building)
		{
			foreach (var human in _people)
				human.SelectBuilding(building);
		}

		public void StartFlighting()
		{
			// Flight starts at most once per spawned crowd, and never in a city.
			if (!CanFlight || Flighting)
				return;
			Flighting = true;
			foreach (var human in _people)
				human.StartFlighting();
		}
	}
}
