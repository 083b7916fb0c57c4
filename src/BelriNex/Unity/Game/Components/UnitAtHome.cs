/*
 * Holds the state of a produced unit while it is at home: description, level, producer, parking
 * values from the graphics config and the camp it parks in. The Camp, CampLocalPosition and
 * CampUnderConstraction setters raise their events only when the value actually changes.
 * Camp3DModelPositionChanged and Parked raise their events every time they are called. SetPosition
 * applies the camp, the local position, the optional parked notice and the construction flag in
 * that order.
 */
using System;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public class UnitAtHome : IComponent, IUnitAtHome
	{
		/// <summary>
		/// Leaves Description null and Index at 0, for subclasses that override DescriptionId.
		/// </summary>
		protected UnitAtHome()
		{
		}

		public UnitAtHome(UnitDescription desc, int level, ProducerBuilding producer)
		{
			Description = desc;
			Level = level;
			// Taken from a static counter shared by every instance, so units built through this
			// constructor get distinct, increasing numbers.
			Index = _lastId++;
			Producer = producer;

			ConfigGraphics.BattleUnitConfig graphicsConfig =
				ConfigGraphics.GetUnitConfig(Description.Name, level);
			ParkingRadius = graphicsConfig.ParkingRadius;
			ParkingType = graphicsConfig.ParkingType;
			ParkingHeight = graphicsConfig.CampParkingY;
			// Real time since startup, which Time.timeScale does not affect.
			ProductionTime = Time.realtimeSinceStartup;
		}

		public Func<GameObject, GameObject> ChangeSource;

		public event Action OnCampChanged;

		public event Action OnCampLocalPositionChanged;

		public event Action OnCamp3DModelPositionChanged;

		public event Action OnCampConstructionChanged;

		public event Action OnParked;

		public UnitDescription Description { get; private set; }

		public virtual int DescriptionId
		{
			get { return Description.Id; }
		}

		public int Level { get; private set; }

		public int Index { get; private set; }

		private CampBuilding _camp;

		public CampBuilding Camp
		{
			get { return _camp; }
			set
			{
				if (_camp != value)
				{
					_camp = value;
					if (OnCampChanged != null)
						OnCampChanged();
				}
			}
		}

		private UnityEngine.Vector3 _campLocalPosition;

		public UnityEngine.Vector3 CampLocalPosition
		{
			get { return _campLocalPosition; }
			set
			{
				if (_campLocalPosition != value)
				{
					_campLocalPosition = value;
					if (OnCampLocalPositionChanged != null)
						OnCampLocalPositionChanged();
				}
			}
		}

		bool _campUnderConstraction;

		public bool CampUnderConstraction
		{
			get { return _campUnderConstraction; }
			set
			{
				if (_campUnderConstraction != value)
				{
					_campUnderConstraction = value;
					if (OnCampConstructionChanged != null)
						OnCampConstructionChanged();
				}
			}
		}

		public void Camp3DModelPositionChanged()
		{
			if (OnCamp3DModelPositionChanged != null)
				OnCamp3DModelPositionChanged();
		}

		public void Parked()
		{
			if (OnParked != null)
				OnParked();
		}

		public bool AtCamp { get; set; }

		/// <summary>
		/// Listeners see the camp change before the position change, and Parked fires only when
		/// inst is true. Construction state is read from camp last, so camp must not be null.
		/// </summary>
		public void SetPosition(CampBuilding camp, UnityEngine.Vector3 localPos, bool inst)
		{
			Camp = camp;
			CampLocalPosition = localPos;
			if (inst)
				Parked();
			CampUnderConstraction = camp.UnderConstruction;
		}

		public ProducerBuilding Producer { get; private set; }
		public ConfigGraphics.UnitParkingType ParkingType { get; set; }
		public float ParkingRadius { get; private set; }
		public float ParkingHeight { get; private set; }
		public float ProductionTime { get; private set; }

		public override string ToString()
		{
			return string.Format("[UnitAtHome id={0}]", Description.Id);
		}

		/// <summary>
		/// Counter behind Index; the shown code never resets it.
		/// </summary>
		private static int _lastId;
	}
}
