/*
 * Runs players and clans through create, help request, donation, read and report steps, often
 * restarting the world so that later checks read kept state rather than the screen's memory. Other
 * players come from world.Another and ClanWithMate. Results are awaited with RunUntil, as replies
 * arrive over frames, and several checks read both this client and the other one so both sides
 * agree.
 */
using System.Linq;
using BelriNex.Model.Clan;
using BelriNex.Model.Messages;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui.Scroll;
using GameServer;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests.Screens
{
    /// <summary>
    /// What the server stand-in keeps on its copy of the players and clans: costs, donations,
    /// read marks and complaints.
    /// </summary>
    public class ClanCostsTests
    {
        [Fact]
        public void TheClansCostAndTheHelpRequestsCostAndCooldownHoldAfterANewStart()
        {
            using (var world = ScreenWorld.Home())
            {
                // The resources are read before the clan is made, so the checks after the restart
                // can subtract the clan's cost and the gem price from them.
                var resources = Share.City.Resources.Value;
                world.Client.Clan.Create(new ClanOptions { Name = "Red Fox", Icon = 2 }, r => { });
                world.RunUntil(() => Share.User.Clan.Valid);
                var asked = ClanReply.ServerFailure;
                world.Client.Clan.RequestHelp("need archers", false, r => asked = r, true);
                world.RunUntil(() => asked == ClanReply.Success);
                // Again at once, paid for in gems.
                var cost = Share.City.Weapons.ImmediateRequestHelpCost();
                asked = ClanReply.ServerFailure;
                world.Client.Clan.RequestHelp("need more", true, r => asked = r, true);
                world.RunUntil(() => asked == ClanReply.Success);

                world.Restart();
                Assert.Equal(resources.Gold - Share.ConfigCity.Misc.ClanCost.Value, (int)Share.City.Resources.Value.Gold);
                Assert.Equal(resources.Gems - cost.Value, (int)Share.City.Resources.Value.Gems);
                // The cooldown outlives the restart: NextRequest is still ahead, and a request
                // made at once is answered TooEarly directly, with no callback.
                Assert.True(Share.City.Weapons.ClanUnits.NextRequest > Share.City.Now);
                Assert.Equal(ClanReply.TooEarly, world.Client.Clan.RequestHelp("and more", false, null, false));
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void ADonationShowsTheRequestsProgressToEveryMemberAndCountsForTheDonor()
        {
            using (var world = ScreenWorld.Home())
            {
                var mate = SocialScreenTests.ClanWithMate(world);
                // The service calls take the barracks' index; one melee unit is produced and
                // finished at once, giving this player a troop to donate.
                var barracks = Share.City.Buildings.IndexOf(world.Built<ProducerBuilding>(PlainConfig.Barracks));
                Share.CityService.Produce(barracks, Share.ConfigCity.Unit[PlainConfig.Melee], 1, true);
                Share.CityService.ImmediateComplete(barracks);
                ClanMember donor = null;
                // The handler keeps the latest member change that concerns this player, which
                // carries the donated count.
                mate.Clan.MemberChanged += m => donor = m.User == Share.User.Id ? m : donor;
                mate.Clan.RequestHelp("need one", true, null, true);
                ChatMessage Row() => Share.PrimaryScenes.Chat.ClanMessagesContent.GetComponentsInChildren<ChatMessage>().FirstOrDefault(r => r.MessageText.text == "need one");
                world.RunUntil(() => Row() != null);

                Row().OnButtonClick();
                // The first troop panel in the chooser makes the donation.
                Object.FindObjectOfType<ChooseTroopsForHelpLayer>().Content.GetChild(0).GetComponent<WeaponPanelScript>().OnButton();
                var weight = Share.ConfigCity.Unit[PlainConfig.Melee].Weight;
                int Used(BelriNex.Client.Net.Client client) => client.Clan.Chat.Select(m => m.Body).OfType<RequestHelpMessageBody>().Single().Used;
                // The wait covers both clients and the member change, since each arrives on its
                // own.
                world.RunUntil(() => Used(world.Client) == weight && Used(mate) == weight && donor != null);

                // The row shows the weight used out of 10, so a weight of 2 would read 2/10.
                Assert.Equal($"{weight}/10", Row().TroopsDonated.text);
                Assert.Equal(weight, Used(mate));
                Assert.Equal(weight, donor.Donated);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void MailAndClanLinesStayUnreadOrReadAfterANewStart()
        {
            using (var world = ScreenWorld.Home())
            {
                var mate = SocialScreenTests.ClanWithMate(world);
                // At once, each call sending to the other player; then the mate's join line and his line.
                world.Client.Clan.Mail("muster at dawn", r => { });
                mate.Clan.ChatMessage("on my way");
                world.RunUntil(() => world.Client.Clan.Chat.Count() == 2 && world.Client.Mail.Generic.Any());
                // Before any viewing, one mail and both chat lines are unread, and the restart
                // keeps these counts.
                Assert.Equal((1, 2), (world.Client.Mail.Generic.Unread, world.Client.Clan.Chat.Unread));
                world.Restart();
                world.RunUntil(() => world.Client.Mail.Generic.Any() && world.Client.Clan.Chat.Count() == 2);
                Assert.Equal((1, 2), (world.Client.Mail.Generic.Unread, world.Client.Clan.Chat.Unread));

                // Opening the journal's mail and the clan tab marks both read.
                Object.FindObjectOfType<HomeSceneLayer>().OnJournal();
                Object.FindObjectOfType<JournalLayer>().OnMail(true);
                Share.PrimaryScenes.Chat.OnClanChatTabValueChanged(true);
                Assert.Equal((0, 0), (world.Client.Mail.Generic.Unread, world.Client.Clan.Chat.Unread));
                // The last line is kept to compare with the read mark after the restart.
                var line = world.Client.Clan.Chat.LastMessage;

                world.Restart();
                world.RunUntil(() => world.Client.Mail.Generic.Any());
                Assert.Equal((0, 0), (world.Client.Mail.Generic.Unread, world.Client.Clan.Chat.Unread));
                // The clan chat's mark (its list 3), from which its unread count starts at the enter.
                Assert.Equal(line, Share.User.Chat.LastRead(3));
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void AComplaintAboutAPlayerIsAnsweredAndASecondOneRefused()
        {
            using (var world = ScreenWorld.Home())
            {
                var other = world.Another();
                other.Chat.Enter(0, 0);
                // The other player must have entered chat, which a known maximum message length
                // shows, before it can post.
                world.RunUntil(() => other.Chat.MaxMessageLen > 0);
                other.Chat.Message("rude words");
                var list = Share.PrimaryScenes.Chat.GlobalMessagesContent.GetComponent<ChatMessagesScrollOptimizer>();
                world.RunUntil(() => list.GetComponentInChildren<ChatMessage>() != null);

                void Report(string answer)
                {
                    list.GetComponentInChildren<ChatMessage>().GetComponentInChildren<UserLabelScript>().OnUserLabelClick();
                    // The box is made before the report button is pressed, and its action confirms
                    // the report.
                    var dialog = MessageBoxLayer.Instantiate();
                    Object.FindObjectOfType<UserLabelMenuLayer>().OnReportButtonClick();
                    dialog.OnAction();
                    bool Answered() => Object.FindObjectsOfType<TextMeshProUGUI>().Any(t => t.text == answer);
                    world.RunUntil(Answered);
                    Assert.True(Answered());
                }

                // The first report is thanked, and the same player reported again is refused.
                Report("Thank you, your report was sent.");
                Report("You have already reported this player.");
                Assert.Empty(world.Exceptions);
            }
        }
    }
}
