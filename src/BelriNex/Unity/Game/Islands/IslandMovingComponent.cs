/*
 * Shows a moving-island model for a building at a given position while shrinking the building's
 * original island away, and reverses this when disabled. Enabled starts a scale animation that
 * Update advances each frame. When it finishes, the moving model's visibility follows Enabled, and
 * on disable the original island refreshes its environment.
 */
using Common.Geometry;
using BelriNex.Model.User;
using Unity.GameEngine;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Islands
{
public class IslandMovingComponent : ObjectComponent, BuildingGameObject.IComponentForBuilding, IUpdatableComponent
{
	private readonly IslandModelComponent _originalIsland;
	private ICityObject _position;

	private bool _doChangeScale;
	private Vector3 _resultScale;
	private const float ScaleDuration = 0.15f;

	public IslandMovingComponent(IBuilding building, IslandModelComponent originalIsland = null)
		: base("Moving island for " + building, null)
	{
		_originalIsland = originalIsland;
		Building = building;
		_position = building;
		UpdateModel();
		// Enabled starts false, so this starts shrinking the original island to zero.
		Enabled = true;
	}

	public IslandMovingComponent(IBuilding building, ICityObject position, IslandModelComponent originalIsland = null)
		: this(building, originalIsland)
	{
		_position = position;
		UpdateModel();
	}

	public bool Animating { get { return _doChangeScale; } }

	private bool _enabled;
	private IBuilding _building;

	public bool Enabled
	{
		get
		{
			return _enabled;
		}
		set
		{
			if (value != _enabled)
			{
				_enabled = value;
				if(Model != null)
				{
					Model.SetActive(true);
				}
				_doChangeScale = true;
				if (_originalIsland != null)
				{
					_resultScale = value ? Vector3.zero : Vector3.one;
				}
			}
		}
	}

	public IBuilding Building {
		get { return _building;
		}
		set
		{
			_building = value;
			// Setting Building resets the position to the building itself, dropping any separate
			// position given.
			_position = value;
		}
	}

	public FRect Rect
	{
		get { return Building.Rect(); }
	}

	public void UpdateModel()
	{
		if (Building == null)
		{
			return;
		}
		Source = GetIslandPrefab(Building);
		Root.transform.localPosition = View.Model2View(_position.Position);
	}

	public void Update()
	{
		if (_doChangeScale)
		{
			bool done;
			if(_originalIsland == null)
			{
				// Without an original island there is nothing to scale, so the change finishes at
				// once.
				done = true;
			}
			else
			{
				Transform tr = _originalIsland.Root.transform;
				// Moves up to deltaTime/0.15 in vector length per frame. From one to zero is about
				// 1.73, so at 60 fps each step is about 0.11 and the change takes about 16 frames.
				Vector3 r = Vector3.MoveTowards(tr.localScale, _resultScale, Time.deltaTime / ScaleDuration);
				tr.localScale = r;
				done = (r == _resultScale);
			}
			if (done)
			{
				_doChangeScale = false;
				if (Model != null)
				{
					Model.SetActive(Enabled);
				}
				if (!Enabled && _originalIsland != null)
				{
					_originalIsland.UpdateEnvironment();
				}
			}
		}
	}

	private static GameObject GetIslandPrefab(IBuilding building)
	{
		int size = building.Description.Width.IntValue;
		if (size <= 1)
		{
			return null;
		}
		return Share.PrefabLinks.GetMovingIslandBySize(size);
	}
}
}
