/*
 * Covers the home city's ambient life and its navigation map. A live home screen must show
 * villagers moving. A map built from a few buildings must allow a walk across a gap only when
 * jumping is allowed, whether the gap is abyss or a wall.
 */
using System.Linq;
using BelriNex.Model.Config;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.UserScenes;
using Common.Geometry;
using Game.Tests.Model;
using GameServer;
using UnityEngine;
using Xunit;

namespace Game.Tests.Screens
{
	public class BaseAmbienceTests
	{
		/// <summary>
		/// The least scene the map needs. The mass center is the origin and Root is null.
		/// </summary>
		private class Scene : IUserScene
		{
			public Scene() { NavigationMap = new CityNavigationMap(this); }
			public CityNavigationMap NavigationMap { get; private set; }
			public FVector BuildingsMassCenter() { return FVector.Zero; }
			public bool TeslaVisibleOnStart() { return true; }
			public GameObject Root { get { return null; } }
		}

		private static DefenderBuilding Building(int id, float x, float y)
		{
			return new DefenderBuilding { DescriptionId = id, Position = new FVector(x, y), Rotation = Rotation.R0 };
		}

		[Fact]
		public void AVillagerOfTheHomeCityWalksAboutItsIslands()
		{
			using (var world = ScreenWorld.Home())
			{
				var people = Share.PrimaryScenes.HomeScene.Root.transform.Find("People").GetComponentsInChildren<Villager>();
				var start = people.Select(v => v.transform.position).ToArray();

				world.Frames(150);

				Assert.NotEmpty(people);
				// After 150 frames the villagers' positions must differ from where they started.
				Assert.NotEqual(start, people.Select(v => v.transform.position).ToArray());
			}
		}

		[Fact]
		public void IslandsJoinOnlyByJumpingAcrossOneAbyssNodeOrAWall()
		{
			var config = ModelWorld.MakeConfig();
			var scene = new Scene();
			var map = scene.NavigationMap;
			// HQ at 10 and barracks at 14.5 leave cell (12, 10) between them as abyss. Walking
			// cannot cross it, but a jump can, and the jump path goes through that cell.
			map.Init(new Defender { Buildings = new[] { Building(PlainConfig.Hq, 10f, 10f), Building(PlainConfig.Barracks, 14.5f, 10.5f) } }, config, false);

			Assert.True(map.IsAbyss(12, 10));
			Assert.Null(map.GetPath(new Vector(9, 10), new Vector(14, 10), false));
			Assert.Contains(new Vector(12, 10), map.GetPath(new Vector(9, 10), new Vector(14, 10), true));
			// The HQ entrance is one cell below its center.
			Assert.Equal(new FVector(10, 9), map.HqEnterencePos());

			// Placing a wall in the gap makes that cell a wall cell. Walking still fails and
			// jumping still crosses, but a target at x 20 stays unreachable even with jumping.
			map.Init(new Defender { Buildings = new[] { Building(PlainConfig.Hq, 10f, 10f), Building(PlainConfig.Wall, 12.5f, 10.5f), Building(PlainConfig.Barracks, 14.5f, 10.5f) } }, config, false);

			Assert.True(map.IsWallCell(12, 10, false));
			Assert.Null(map.GetPath(new Vector(9, 10), new Vector(14, 10), false));
			Assert.NotNull(map.GetPath(new Vector(9, 10), new Vector(14, 10), true));
			Assert.Null(map.GetPath(new Vector(9, 10), new Vector(20, 10), true));
		}
	}
}
