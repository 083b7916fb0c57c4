/*
 * Checks the clan chat tab and the journal's mail while other players act as further clients from
 * world.Another, all served by the same world. Actions go through client calls, mostly with empty
 * callbacks. The tests then wait with RunUntil until the result shows, because replies and
 * broadcasts arrive over later frames. Row finds a chat line by its ending, and Mail opens the
 * journal on its mail tab; several tests share both.
 */
using System.Linq;
using BelriNex.Model.Clan;
using BelriNex.Model.Messages;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui.Scroll;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests.Screens
{
    public class ClanChatTests
    {
        // The clan tab's row whose text ends so, once it shows.
        private static ChatMessage Row(ScreenWorld world, string end)
        {
            // The search is a local function so it can be run again after the wait; LastOrDefault
            // picks the newest matching row when earlier lines end the same way.
            ChatMessage Found() => Share.PrimaryScenes.Chat.ClanMessagesContent.GetComponentsInChildren<ChatMessage>().LastOrDefault(r => r.MessageText.text.EndsWith(end));
            world.RunUntil(() => Found() != null);
            return Found();
        }

        // The journal's mail tab, opened from the home.
        private static JournalLayer Mail()
        {
            Object.FindObjectOfType<HomeSceneLayer>().OnJournal();
            var journal = Object.FindObjectOfType<JournalLayer>();
            // The toggle is set on and its handler called as well, so the mail tab is marked and
            // filled before the journal is returned.
            journal.MailButton.isOn = true;
            journal.OnMail(true);
            return journal;
        }

        [Fact]
        public void AClanLineReachesAMateWhoJoinsLaterAndShowsAgainAfterANewStart()
        {
            using (var world = ScreenWorld.Home())
            {
                world.Client.Clan.Create(new ClanOptions { Name = "Red Fox", Icon = 2, Open = true }, r => { });
                // Creating takes a round trip, so the test waits until the user's clan is valid
                // before writing to it.
                world.RunUntil(() => Share.User.Clan.Valid);
                world.Client.Clan.ChatMessage("muster at dawn");
                Row(world, "muster at dawn");

                var mate = world.Another();
                // The mate joins after the line was sent and must still receive it in his copy of
                // the chat.
                mate.Clan.Join(Share.User.Clan, 0, r => { });
                world.RunUntil(() => mate.Clan.Chat.Any(m => m.Header.Text == "muster at dawn"));

                // After the restart the line must come back into the clan tab from what was kept.
                world.Restart();
                Assert.Equal("muster at dawn", Row(world, "dawn").MessageText.text);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void JoinsRankChangesLeavesAndADismissalShowAsLinesAndTheReasonInTheJournal()
        {
            using (var world = ScreenWorld.Home())
            {
                var leader = world.Another();
                leader.Clan.Create(new ClanOptions { Name = "Red Fox", Icon = 2, Open = true }, r => { });
                world.RunUntil(() => leader.User.Clan.Valid);
                // This player joins an open clan made by another client, and a third client joins
                // after, giving a join line to wait on.
                world.Client.Clan.Join(leader.User.Clan, 0, r => { });
                var third = world.Another();
                third.Clan.Join(leader.User.Clan, 0, r => { });
                Row(world, "joined the clan.");

                // Each action by the others shows as its own line, and each is awaited before the
                // next.
                leader.Clan.ChangeRank(Share.User.Id, ClanRank.Elder, r => { });
                Row(world, " is now Elder.");
                third.Clan.Leave(r => { });
                Row(world, "left the clan.");

                leader.Clan.Dismiss(Share.User.Id, "too quiet", r => { });
                // A dismissal both empties this player's clan and sends a mail, so both are
                // awaited before the journal opens.
                world.RunUntil(() => Share.User.Clan.Empty && world.Client.Mail.Generic.Any());
                var journal = Mail();
                // Two frames let the journal's list lay out its rows.
                world.Frames(2);
                var row = journal.ScrollOptimizer.GetComponentInChildren<JournalMessagePanelElements>();
                Assert.Equal("You were dismissed from the clan. Reason: too quiet", row.Message.text);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void AnInvitationInTheJournalIsRejectedWithTheInviterToldAndAnotherAcceptedIntoAClosedClan()
        {
            using (var world = ScreenWorld.Home())
            {
                SocialScreenTests.BunkerBuilt(world);
                var owl = world.Another();
                var fox = world.Another();
                // Neither clan is made open, so joining one needs an invitation.
                owl.Clan.Create(new ClanOptions { Name = "Grey Owl", Icon = 3 }, r => { });
                fox.Clan.Create(new ClanOptions { Name = "Red Fox", Icon = 2 }, r => { });
                world.RunUntil(() => owl.User.Clan.Valid && fox.User.Clan.Valid);
                // The reply starts as a failure, so only a real Success reply can pass the check
                // below.
                var invited = ClanReply.ServerFailure;
                owl.Clan.Invite(Share.User.Id, "join us", r => invited = r);
                fox.Clan.Invite(Share.User.Id, "join us", r => { });
                // Each invitation arrives as a mail; waiting for two makes sure both are in.
                world.RunUntil(() => world.Client.Mail.Generic.Count() == 2);
                Assert.Equal(ClanReply.Success, invited);

                var journal = Mail();
                // Each row shows once its clan's name has come.
                JournalClanInvitePanelElements From(BelriNex.Client.Net.Client inviter) =>
                    journal.ScrollOptimizer.GetComponentsInChildren<JournalClanInvitePanelElements>().SingleOrDefault(r => r.Content.Message.Value.Header.From == inviter.User.Id);
                world.RunUntil(() => From(owl) != null && From(fox) != null);
                Assert.Equal("You are invited to join the clan Red Fox: join us", From(fox).Text.text);

                // Rejecting tells the inviter through a mail of the invite-rejected type.
                From(owl).OnReject();
                world.RunUntil(() => owl.Mail.Generic.Any());
                Assert.Equal((int)MessageType.MailInviteRejected, owl.Mail.Generic.Single().Header.Type);
                // A second reject of the same invitation is refused with a notice shown on screen.
                From(owl).OnReject();
                bool Refused() => Object.FindObjectsOfType<TextMeshProUGUI>().Any(t => t.text == "This invitation is no longer valid.");
                world.RunUntil(Refused);
                Assert.True(Refused());
                // Accepting the other invitation puts this player into the closed clan that sent
                // it.
                From(fox).OnAccept();
                world.RunUntil(() => Share.User.Clan.Valid);
                Assert.Equal(fox.User.Clan, Share.User.Clan);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void AJoinRequestToAClosedClanShowsInItsChatWhereItIsAcceptedOrRejected()
        {
            using (var world = ScreenWorld.Home())
            {
                world.Client.Clan.Create(new ClanOptions { Name = "Red Fox", Icon = 2 }, r => { });
                world.RunUntil(() => Share.User.Clan.Valid);
                var asked = ClanReply.ServerFailure;
                var owl = world.Another();
                // A join to a closed clan is answered InvitationRequired and shows in the leader's
                // chat as a request row with accept and reject buttons.
                owl.Clan.Join(Share.User.Clan, 0, r => asked = r);
                var row = Row(world, "wants to join the clan.");
                Assert.Equal(ClanReply.InvitationRequired, asked);
                Assert.True(row.JoinRequestButtons.activeSelf);
                row.OnAcceptButtonClick();
                world.RunUntil(() => owl.User.Clan.Valid);
                Assert.Equal(Share.User.Clan, owl.User.Clan);
                // Only the join line, which tells who accepted, is left.
                string[] Lines() => Share.PrimaryScenes.Chat.ClanMessagesContent.GetComponentsInChildren<ChatMessage>().Select(r => r.MessageText.text).ToArray();
                world.RunUntil(() => Lines().Length == 1 && Lines()[0].StartsWith("was accepted by"));
                Assert.StartsWith("was accepted by", Lines().Single());

                var bat = world.Another();
                bat.Clan.Join(Share.User.Clan, 0, r => { });
                row = Row(world, "wants to join the clan.");
                // Rejecting the second asker hides every row's request buttons, leaves him with no
                // clan and rewrites the row to name who rejected it.
                row.OnRejectButtonClick();
                world.RunUntil(() => !Share.PrimaryScenes.Chat.ClanMessagesContent.GetComponentsInChildren<ChatMessage>().Any(r => r.JoinRequestButtons.activeSelf));
                Assert.True(bat.User.Clan.Empty);
                Assert.StartsWith("The request was rejected by", row.MessageText.text);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void ARaidSharedFromTheJournalShowsInTheClanChatAndPlaysFromThere()
        {
            using (var world = ScreenWorld.Home())
            {
                world.Client.Clan.Create(new ClanOptions { Name = "Red Fox", Icon = 2 }, r => { });
                world.RunUntil(() => Share.User.Clan.Valid);
                // The raid from Raided is what the journal's battle row shares.
                var raid = BattleScreenTests.Raided(world, world.Another());
                // The dialog is made before Share is pressed, and its input and action are then
                // used to send the line.
                var dialog = MessageBoxLayer.Instantiate();
                // The cancel button's label, as its prefab holds it.
                new GameObject("Text").AddComponent<TextMeshProUGUI>().transform.SetParent(dialog.CancelButton.transform, false);
                Object.FindObjectOfType<JournalLayer>().ScrollOptimizer.GetComponentInChildren<JournalBattlePanelElements>().OnShare();
                dialog.InputField.text = "see this";
                dialog.OnAction();

                var row = Row(world, "see this");
                // A shared raid's row has its button enabled; pressing it opens the battle scene,
                // awaited until its battle has passed tick 0.
                Assert.True(row.Button.interactable);
                row.OnButtonClick();
                var scene = Share.PrimaryScenes.BattleScene;
                world.RunUntil(() => Share.Scenes.TopScene == scene && scene.Battle?.CurrentTick > 0);
                // The battle being played is the shared raid.
                Assert.Equal(raid.Id, scene.Battle.Id);
                Assert.Empty(world.Exceptions);
            }
        }
    }
}
