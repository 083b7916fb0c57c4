using System.Linq;
using BelriNex.Model.Types;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using GameServer;
using UnityEngine;
using Xunit;

namespace Game.Tests.Screens
{
    public class ShopScreenTests
    {
        [Fact]
        public void TheShopsShieldBoughtForGemsShieldsTheBase()
        {
            using (var world = ScreenWorld.Home())
            {
                int gems = Share.City.Resources.Value.Gems;

                Share.PrimaryScenes.HomeScene.Layer.ShieldController.OnBuyShield();
                world.RunUntil(() => Share.Scenes.TopScene is ShopScene);
                var layer = Object.FindObjectOfType<ShopLayer>();
                layer.CategoryContent.content.GetComponentInChildren<ShopButton>().OnClick();
                Object.FindObjectOfType<MessageBoxLayer>().OnAction();
                world.RunUntil(() => Share.User.Shield > Share.User.Now);

                Assert.Equal(gems - 100, (int)Share.City.Resources.Value.Gems);
                Assert.False(Share.Scenes.TopScene is ShopScene);
            }
        }
    }
}
