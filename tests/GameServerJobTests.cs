/*
 * Walks whole client flows against the server from GameServerFixture: creating and securing a
 * profile, signing in by each method, saves, friends and gifts, server-granted rewards,
 * notifications, timers, promotions, config and time sync. Each test uses one GameServer and
 * switches the signed-in profile by creating another or signing in again, so the order of calls
 * matters. Data the client cannot create itself, such as rewards, info notes, promotions and
 * config, is put on the server with Grant. The collection attribute stops these tests running
 * alongside the rule tests that share the fixture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityStandIn;
using Xunit;
using Zenlara;
using EAuth = Zenlara.GameServer.EAuthMethod;
using NType = Zenlara.GameServerNotification.EType;

// GameServer and ServerTimer called as a game script calls them, against the stand-in.
[Collection("GameServer")]
public class GameServerJobTests : GameServerTest
{
    public GameServerJobTests(GameServerFixture fixture) : base(fixture)
    {
    }

    [Fact]
    public void ProfileIsCreatedSecuredAndSignedInAgainByEachMethod()
    {
        GameServer gs = Init();
        // A fresh tag keeps the email and social ids from matching accounts made by other tests.
        string tag = Guid.NewGuid().ToString("N");
        Ok(gs.CreateProfile("Alice"));
        Ok(gs.SetProfileDetails("Alicia", null, "Alice", "f"));
        // The mixed-case email is expected back lower-cased, in the property and in PlayerPrefs.
        Ok(gs.SecureProfileEmail(tag + "@Mail.TEST", "pw"));
        Ok(gs.SecureProfileFacebook("fb" + tag));
        Ok(gs.SecureProfileGoogle("gg" + tag));
        Ok(gs.SaveGame("{}"));
        Ok(gs.GetMySaveGame(false));
        Assert.Equal(tag + "@mail.test", gs.Email);
        Assert.Equal(tag + "@mail.test", PlayerPrefs.GetString("SHIGSEmail"));
        Assert.Equal("Alicia", PlayerPrefs.GetString("SHIGSNick"));
        // Google was secured last, so it is the stored sign-in method.
        Assert.Equal((int)EAuth.GOOGLE, PlayerPrefs.GetInt("SHIGSAuthMethod"));
        string id = gs.UserId;

        gs.DeleteProfile();
        // After DeleteProfile a wrong password is refused with INVALID_PASSWORD.
        Assert.Equal(GameServerRequest.EErrorCode.INVALID_PASSWORD, Done(gs.AuthEmail(tag + "@mail.test", "bad")).ErrorCode);
        var signIns = new Func<GameServerRequest>[] { () => gs.AuthEmail(tag + "@mail.test", "pw"),
            () => gs.AuthFacebook("fb" + tag), () => gs.AuthGoogle("gg" + tag) };
        for (int i = 0; i < signIns.Length; i++)
        {
            gs.DeleteProfile();
            Ok(signIns[i]());
            // The loop index maps to the method: index 0 (email) expects 1, index 1 (Facebook)
            // expects 2, index 2 (Google) expects 3.
            Assert.Equal((EAuth)(i + 1), gs.AuthMethod);
            Assert.Equal(id, PlayerPrefs.GetString("SHIGSId"));
            // Each sign-in must reach the same profile, with its nickname and both social ids.
            Assert.Equal(new[] { "Alicia", "fb" + tag, "gg" + tag }, new[] { gs.Nickname, gs.FacebookId, gs.GoogleId });
        }
    }

    [Fact]
    public void SavesAreUploadedAndDownloadedForOneselfFriendsAndStrangers()
    {
        GameServer gs = Init();
        Ok(gs.CreateProfile("Bob"));
        string bobId = gs.UserId, bobCode = gs.FriendCode;
        Ok(gs.SaveGame("bob-save", new Dictionary<string, object> { { "score", 7 } }));
        // Creating a second profile switches the client to Alice, while Bob's save stays on the
        // server.
        Ok(gs.CreateProfile("Alice"));
        Ok(gs.SaveGame("alice-save"));

        Assert.Equal("alice-save", Ok(gs.GetMySaveGame(true)).ResponseDatas["rawData"]);
        // Passing false leaves the raw save out of the answer.
        Assert.False(Ok(gs.GetMySaveGame(false)).ResponseDatas.ContainsKey("rawData"));
        Assert.Equal("bob-save", Ok(gs.GetFriendGameByCode(bobCode)).ResponseDatas["rawData"]);
        Ok(gs.AddFriend(bobCode));
        var friendGame = Ok(gs.GetFriendGame(bobId)).ResponseDatas;
        // The meta score 7 comes back as a long, 7L.
        Assert.Equal(new object[] { "bob-save", 7L }, new[] { friendGame["rawData"], ((Dictionary<string, object>)friendGame["meta"])["score"] });
        var random = Ok(gs.GetRandomGame()).ResponseDatas;
        // The random game must belong to another profile.
        Assert.NotEqual(gs.UserId, ((Dictionary<string, object>)random["profile"])["id"]);
        Assert.NotNull(random["rawData"]);
    }

    [Fact]
    public void FriendsAreAddedListedRemovedAndGiftedAndAFacebookRequestBefriends()
    {
        GameServer gs = Init();
        string bobFacebook = NewProfile(gs, "Bob");
        string bobId = gs.UserId, bobCode = gs.FriendCode;
        string aliceFacebook = NewProfile(gs, "Alice");
        Assert.Null(gs.GetFriend(bobId));

        Ok(gs.AddFriend(bobCode));
        Assert.Equal("Bob", gs.GetFriend(bobId).Nickname);
        Ok(gs.SendSocialPoint(bobId));
        Ok(gs.SendWeakMoney(bobId, 25));
        Ok(gs.SendGameMessage(bobId, new Dictionary<string, object> { { "gift", "apple" } }));
        Ok(gs.RemoveFriend(bobId));
        Assert.Empty(gs.Friends);
        // Processing the request between the two Facebook ids makes Bob a friend again, and
        // GetFriends reloads the list.
        Ok(gs.ProcessFBAppRequest(aliceFacebook, bobFacebook));
        Ok(gs.GetFriends());

        GameServerFriend bob = Assert.Single(gs.Friends);
        // A social score of 1 is expected, matching the one social point sent earlier.
        Assert.Equal(new object[] { bobId, bobCode, 1 }, new object[] { bob.UserId, bob.FriendCode, bob.SocialScore });
    }

    [Fact]
    public void RewardsGrantedByTheServerAreListedAndAcknowledged()
    {
        GameServer gs = Init();
        Ok(gs.CreateProfile("Alice"));
        string weak = Grant(new { kind = "reward", profileId = gs.UserId, rewardType = "weak", rewardData = "5" });
        Grant(new { kind = "reward", profileId = gs.UserId, rewardType = "item", rewardData = "sword" });

        Ok(gs.GetRewards());
        // The reward data "5" is read as a value of 5.
        Assert.Equal(5, gs.GetReward(weak).rewardValue);
        Assert.Equal(2, gs.Rewards.Count);
        Ok(gs.AckReward(weak));
        // Acknowledging removes the reward locally at once; the refetch then lists only the sword.
        Assert.Null(gs.GetReward(weak));
        Ok(gs.GetRewards());
        Assert.Equal("sword", Assert.Single(gs.Rewards).rewardData);
    }

    [Fact]
    public void NotificationsOfCashInfoAndGameMessagesAreReadAndAcknowledged()
    {
        GameServer gs = Init();
        string bobFacebook = NewProfile(gs, "Bob");
        string bobId = gs.UserId, bobCode = gs.FriendCode;
        Grant(new { kind = "info", profileId = bobId, title = "News", caption = "Hello" });
        Ok(gs.CreateProfile("Alice"));
        Ok(gs.AddFriend(bobCode));
        Ok(gs.SendWeakMoney(bobId, 25));
        Ok(gs.SendGameMessage(bobId, new Dictionary<string, object> { { "gift", "apple" } }));
        // Signing back in as Bob lets the client read the notifications sent to him.
        Ok(gs.AuthFacebook(bobFacebook));

        Ok(gs.GetNotifications());
        // ToDictionary throws on a repeated type, so each of the three types must appear once.
        var byType = gs.Notifications.ToDictionary(n => n.notifType);
        Assert.Equal(new object[] { "News", "Hello" }, new object[] { byType[NType.INFO].title, byType[NType.INFO].caption });
        Assert.Equal(new object[] { 25, "Alice" }, new object[] { byType[NType.CASH].amount, byType[NType.CASH].fromName });
        Assert.Equal("apple", byType[NType.GENERIC].generic["gift"]);
        Ok(gs.AckNotification(byType[NType.CASH].id));
        Assert.Null(gs.GetNotification(byType[NType.CASH].id));
        Ok(gs.GetNotifications());
        // The acknowledged cash note is gone, leaving the info note and the message.
        Assert.Equal(2, gs.Notifications.Count);
    }

    [Fact]
    public void ServerTimerRunsIsSavedRestoredFinishedAndDeleted()
    {
        GameServer gs = Init();
        Ok(gs.CreateProfile("Alice"));
        int calls = 0;
        var timer = new ServerTimer(TimeSpan.FromSeconds(1)) { Handler = t => calls++ };
        timer.Run();
        Assert.True(EngineHost.RunUntil(() => timer.state == ServerTimer.EState.RUNNING, 60));
        var chunk = new SaveChunk();
        // Saved while running, before the one-second duration has passed.
        timer.Serialize(chunk);

        // Waits past the one-second duration; Refresh(true) then asks the server at once.
        Thread.Sleep(1100);
        timer.Refresh(true);
        Assert.True(EngineHost.RunUntil(() => timer.state == ServerTimer.EState.FINISHED, 60));

        // A timer restored from the running save must reach FINISHED too, under the same id.
        var restored = new ServerTimer(chunk) { Handler = t => calls++ };
        Assert.True(EngineHost.RunUntil(() => restored.state == ServerTimer.EState.FINISHED, 60));
        // The test expects three handler calls across both timers.
        Assert.Equal(new object[] { timer.id, 3 }, new object[] { restored.id, calls });
        restored.Delete();
        // Delete leaves the timer IDLE with an empty id.
        Assert.Equal(new object[] { ServerTimer.EState.IDLE, "" }, new object[] { restored.state, restored.id });
    }

    [Fact]
    public void PushTokenPromotionsConfigTimeAndPingAnswer()
    {
        GameServer gs = Init();
        Ok(gs.CreateProfile("Alice"));
        Ok(gs.SetPushToken("push-token"));
        Grant(new { kind = "promotion", profileId = gs.UserId, name = "spring", duration = 60 });
        Grant(new { kind = "config", key = "level", value = 3 });

        // Promotions come back as a raw list holding the one granted promotion.
        var promotion = (Dictionary<string, object>)Assert.Single((List<object>)Ok(gs.GetPromotions()).RawResponseDatas);
        Assert.Equal("spring", promotion["name"]);
        // The config value 3 is read as a long.
        Assert.Equal(3L, Ok(gs.GetAppConfig()).ResponseDatas["level"]);
        DateTime now = GameServer.DecodeDateFromServer((string)Ok(gs.TimeSync()).ResponseDatas["date"]);
        // The server time must lie within five seconds of the UTC clock.
        Assert.InRange((DateTime.UtcNow - now).TotalSeconds, -5, 5);
        bool? reached = null;
        gs.Ping(ok => reached = ok);
        Assert.True(EngineHost.RunUntil(() => reached != null, 10));
        // The logs serve as the failure message.
        Assert.True(reached, string.Join("\n", EngineHost.Logs));
    }
}
