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

		private static HumanComponent Villager(PeopleAnimation people)
		{
			var go = new GameObject("villager");
			var villager = go.AddComponent<Villager>();
			villager.BodyRoot = new GameObject("body").transform;
			villager.BodyRoot.SetParent(go.transform, false);
			return new HumanComponent(go, people, false, false);
		}

		[Fact]
		public void AVillagerOfTheHomeCityWalksAboutItsIslands()
		{
			var user = ModelWorld.NewUser(ModelWorld.MakeConfig());
			var scene = new Scene();
			scene.NavigationMap.Init(user.City);
			var human = Villager(new PeopleAnimation(new GameObject("people").transform, scene));
			var start = human.RootTransform.position;
			Assert.NotNull(scene.NavigationMap.GetBuilding(start));

			var moved = false;
			for (var i = 0; i < 600; i++)
			{
				FrameLoop.Step(0.05f);
				human.Update();
				moved |= human.RootTransform.position != start;
			}

			Assert.True(moved);
			Assert.False(human.Disabled);
		}

		[Fact]
		public void IslandsJoinOnlyByJumpingAcrossOneAbyssNodeOrAWall()
		{
			var config = ModelWorld.MakeConfig();
			var scene = new Scene();
			var map = scene.NavigationMap;
			map.Init(new Defender { Buildings = new[] { Building(PlainConfig.Hq, 10f, 10f), Building(PlainConfig.Barracks, 14.5f, 10.5f) } }, config, false);

			Assert.True(map.IsAbyss(12, 10));
			Assert.Null(map.GetPath(new Vector(9, 10), new Vector(14, 10), false));
			Assert.Contains(new Vector(12, 10), map.GetPath(new Vector(9, 10), new Vector(14, 10), true));
			Assert.Equal(new FVector(10, 9), map.HqEnterencePos());

			map.Init(new Defender { Buildings = new[] { Building(PlainConfig.Hq, 10f, 10f), Building(PlainConfig.Wall, 12.5f, 10.5f), Building(PlainConfig.Barracks, 14.5f, 10.5f) } }, config, false);

			Assert.True(map.IsWallCell(12, 10, false));
			Assert.Null(map.GetPath(new Vector(9, 10), new Vector(14, 10), false));
			Assert.NotNull(map.GetPath(new Vector(9, 10), new Vector(14, 10), true));
			Assert.Null(map.GetPath(new Vector(9, 10), new Vector(20, 10), true));
		}
	}
}
