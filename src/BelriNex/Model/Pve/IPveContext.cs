/*
 * Extends IPveContextBase with the name, config, clock, ship, seed and HQ level. It also adds five
 * events and calls that mark the map, campaigns and quests as modified.
 */
using Common.Geometry;
using BelriNex.Model.Config;
using Common.Nexus;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using System;

namespace BelriNex.Model.Pve {
	public interface IPveContext : IPveContextBase {
		string Name { get; }
		Config.Config Config { get; }
		DateTime Now { get; }
		ShipLevel Ship { get; }
		int Seed { get; }
		int HqLevel { get; }
		event Action<WeaponType, int, int> Researched;
		event Action WeaponsChanged;
		event Action BuildingConstructed;
		event Action NameChanged;
		event Action StatisticsChanged;

		void SetMapModified();
		void SetCampaignsModified();
		void SetQuestsModified();
		/// <summary>
		/// Resources is passed by ref, so the implementation can change the caller's value; like
		/// TakeUnits, it takes a doIt flag and returns a bool.
		/// </summary>
		bool AddResource(ref Resources resources, bool doIt);
		bool TakeUnits(Weapon[] units, Weapon[] clanUnits, bool paid, bool doIt);
		void Revealed();
		bool HasRevealed();
		AttackResult CheckAttack(bool shipArmy);
		int LearnedLevel(WeaponType type, int descriptionId);
		bool CanPay(Cost cost);
		void Pay(Cost cost);
		void ResetTutorialGraves();
	}
}
