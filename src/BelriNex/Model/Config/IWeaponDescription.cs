/*
 * A weapon description with type, id, producer and production time. WeaponLevel returns per-level
 * data, and IWeaponLevel exposes only its Cost.
 */
using Common.Nexus;
using BelriNex.Model.Types;
using System;

namespace BelriNex.Model.Config
{
	public interface IWeaponDescription
	{
		WeaponType Type { get; }
		int Id { get; }
		TimeSpan ProduceTime { get; }
		int Producer { get; }
		int ProducerLevel { get; }
		string Name { get; }
		int MaxLevel { get; }
		int Weight { get; }
		IWeaponLevel WeaponLevel(int level);
	}

	public interface IWeaponLevel
	{
		Cost Cost { get; }
	}
}
