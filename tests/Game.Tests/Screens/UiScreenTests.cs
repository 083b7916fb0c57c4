using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui.Home;
using Xunit;

namespace Game.Tests.Screens
{
    public class UiScreenTests
    {
        [Fact]
        public void TheRenameWindowRenamesThePlayerThroughTheCityService()
        {
            using (var world = new ScreenWorld())
            {
                var layer = ScreenWorld.Screen<RenameUserLayer>();
                layer.gameObject.SetActive(false);
                layer.Input.text = "  Newton ";

                layer.RenameUser();

                Assert.Equal("Newton", Share.User.Name);
            }
        }
    }
}
