/*
 * Drives three UI layers the way a tap would and checks the effect on shared game state: renaming
 * through the rename layer, picking a language from the settings menu, and sending a line to the
 * global chat. Each test builds a ScreenWorld in a using block so it is disposed when the test
 * ends, and reads the result back through Share or Lang rather than from the layer.
 */
using System.Linq;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;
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
                // RenameUser is called directly, so the layer never needs to be shown. The padded
                // text checks that the stored name comes out trimmed: "  Newton " becomes
                // "Newton".
                layer.Input.text = "  Newton ";

                layer.RenameUser();

                Assert.Equal("Newton", Share.User.Name);
            }
        }

        [Fact]
        public void TheSettingsLanguageMenuKeepsTheTappedLanguageAsThePlayersChoice()
        {
            using (var world = ScreenWorld.Home())
            {
                // Cleared first, so the value checked afterwards can only come from the tap.
                Lang.UserSelectedLanguage = "";
                // The menu is reached through home, then settings, then language, because each
                // layer opens the next one.
                Object.FindObjectOfType<HomeSceneLayer>().OnSettings();
                Object.FindObjectOfType<SettingsLayer>().OnLang();
                var menu = Object.FindObjectOfType<LangMenuLayer>();

                menu.Button.GetComponent<Button>().onClick.Invoke();

                // The first known language is expected, so the menu's Button stands for that
                // entry. The tap must also close the menu and log no exception.
                Assert.Equal(Lang.Instance.KnownLangs()[0], Lang.UserSelectedLanguage);
                Assert.False(menu.Active);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void TheChatLayerSendsWhatIsTypedToTheGlobalChat()
        {
            using (var world = new ScreenWorld())
            {
                var chat = ScreenWorld.Screen<ChatLayer>();
                // Before Init, both message lists get a scroll optimizer wired to a new ScrollRect
                // whose content is that list.
                foreach (var content in new[] { chat.GlobalMessagesContent, chat.ClanMessagesContent })
                {
                    var list = content.gameObject.AddComponent<ChatMessagesScrollOptimizer>();
                    list.ScrollRect = content.gameObject.AddComponent<ScrollRect>();
                    list.ScrollRect.content = content;
                }
                chat.Init();
                Share.Client.Chat.Enter(0, 0);
                // Entering the chat is answered by the server. Waiting for a maximum message
                // length above zero shows the answer has come before the test subscribes and
                // sends.
                world.RunUntil(() => Share.Client.Chat.MaxMessageLen > 0);
                chat.Subscribe();
                chat.OnGlobalChatTabValueChanged(true);
                chat.InputField.text = "hello all";

                chat.OnSendMessageClick();
                // Sending clears the input field at once. The line is then awaited among the
                // chat's messages by its header text.
                world.RunUntil(() => Share.Client.Chat.Messages.Any(m => m.Header.Text == "hello all"));

                Assert.Contains(Share.Client.Chat.Messages, m => m.Header.Text == "hello all");
                Assert.Equal(string.Empty, chat.InputField.text);
            }
        }
    }
}
