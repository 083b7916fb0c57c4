using System.Collections.Generic;
using System.Linq;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui.Pve;
using Common.Geometry;
using GameServer;
using UnityEngine;
using Xunit;
using Touch = Unity.GameEngine.Touch;

namespace Game.Tests.Screens
{
    public class PveScreenTests
    {
        [Fact]
        public void ThePickersMaxAndOkLoadTheClanTroopsOntoTheShip()
        {
            using (var world = ScreenWorld.Home())
            {
                world.Client.Debug.AddClanUnits(Share.ConfigCity.Unit[PlainConfig.Melee], 1, 3);
                world.RunUntil(() => Share.City.Weapons.ClanUnits.Weight > 0);
                var done = false;
                Share.PrimaryScenes.ShowPveArmyPickerScene(() => done = true);
                world.RunUntil(() => Share.Scenes.TopScene == Share.PrimaryScenes.PveArmyPickerScene);
                var picker = Share.PrimaryScenes.PveArmyPickerScene.Layer;

                picker.OnMax();
                picker.OnOk();

                Assert.True(done);
                Assert.Equal(3, Share.User.Pve.Map.Ship.ClanUnits.Sum(u => u.Count));
                Assert.Equal(0, Share.City.Weapons.ClanUnits.Weight);
            }
        }

        [Fact]
        public void APathDrawnToTheTreasureSailsOnStartAndImmediateBringsTheTreasureAboard()
        {
            using (var world = ScreenWorld.Home())
            {
                world.Client.Debug.AddClanUnits(Share.ConfigCity.Unit[PlainConfig.Archer], 1, 5);
                world.RunUntil(() => Share.City.Weapons.ClanUnits.Weight > 0);
                var scene = OpenSea(world);
                var map = Share.User.Pve.Map;

                Touch(scene, PlainConfig.PveHq, TouchPhase.Began);
                foreach (var cell in new[] { new Vector(0, 1), new Vector(1, 1), new Vector(2, 1), PlainConfig.PveTreasure })
                    Touch(scene, cell, TouchPhase.Moved);
                Touch(scene, PlainConfig.PveTreasure, TouchPhase.Ended);
                scene.Layer.OnClickButtonStart();
                // The ship sails short of troops, so the picker comes first and its OK sets sail.
                world.RunUntil(() => Share.Scenes.TopScene == Share.PrimaryScenes.PveArmyPickerScene);
                Share.PrimaryScenes.PveArmyPickerScene.Layer.OnMax();
                Share.PrimaryScenes.PveArmyPickerScene.Layer.OnOk();

                Assert.True(map.Path.Sailing);
                Assert.Equal(PlainConfig.PveTreasure, map.Path.Points.Last());
                scene.Layer.OnClickButtonImmediate();
                Assert.Equal(PlainConfig.PveTreasure, map.Path.Position);
                Assert.Equal(100, map.Ship.Hold.Gold.Value);
            }
        }

        /// <summary>
        /// The sea map as the home scene's button opens it, once it takes a finger: the taken
        /// quests' events played, the camera still and the first two seconds' animation pause over.
        /// </summary>
        private static PveScene OpenSea(ScreenWorld world)
        {
            Share.PrimaryScenes.ShowPveScene(true);
            var scene = Share.PrimaryScenes.PveScene;
            world.RunUntil(() => Share.Scenes.TopScene == scene && Share.PveAnimator.EditMode && !Share.Graphics.Camera3D.Moving && Time.time > 2);
            return scene;
        }

        // A finger on a map cell: cells are four units wide on the sea plane.
        private static void Touch(PveScene scene, Vector cell, TouchPhase phase)
        {
            var at = Share.Graphics.Camera3D.CameraRaw.WorldToScreenPoint(new Vector3(cell.X + 0.5f, 0, cell.Y + 0.5f) * 4);
            scene.OnTouch(new List<Touch> { new Touch { Position = at, Phase = phase } });
        }
    }
}
