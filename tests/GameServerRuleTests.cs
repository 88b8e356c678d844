/*
 * Covers how the client reads each kind of answer, including a port where nothing listens, what
 * PlayerPrefs hold across a restart and after failed requests, when ServerTimer goes back to the
 * server, and how friend, reward, notification and date values are parsed. Keys names every
 * sign-in PlayerPrefs key. The parsing tests call Deserialize and DecodeDateFromServer directly
 * and use no server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityStandIn;
using Xunit;
using Zenlara;
using Code = Zenlara.GameServerRequest.EErrorCode;
using TState = Zenlara.ServerTimer.EState;

// The rules, branches and error paths that the GameServer and ServerTimer jobs rest on.
[Collection("GameServer")]
public class GameServerRuleTests : GameServerTest
{
    /// <summary>
    /// Every key the client keeps its sign-in under; two tests check all of them together.
    /// </summary>
    static readonly string[] Keys = { "SHIGSNick", "SHIGSId", "SHIGSToken", "SHIGSFriendCode", "SHIGSFBId", "SHIGSGGId",
        "SHIGSEmail", "SHIGSAuthMethod" };

    public GameServerRuleTests(GameServerFixture fixture) : base(fixture)
    {
    }

    // An answer from a server of the test's own: each way the client reads an answer.
    [Theory]
    [InlineData("{\"result\":{\"data\":{\"time\":1}}}", Code.NONE, "")]
    [InlineData("{\"result\":{\"success\":false,\"error\":{\"code\":19}}}", Code.VERSION_ERROR, "VERSION_ERROR")]
    [InlineData("{\"result\":{\"success\":false}}", Code.SERVICE_UNKNOWN_ERROR, "SERVICE_UNKNOWN_ERROR")]
    [InlineData("Service Unavailable", Code.INVALID_RESPONSE, "INVALID_RESPONSE")]
    [InlineData("{\"answer\":{}}", Code.INVALID_RESPONSE, "INVALID_RESPONSE")]
    [InlineData("{\"result\":{}}", Code.INVALID_RESPONSE, "INVALID_RESPONSE")]
    public void AnAnswerSetsStateErrorCodeAndMessage(string body, Code code, string message)
    {
        // Rows: data gives SUCCESS with NONE and an empty message; success false with an error
        // code gives that code, and without one SERVICE_UNKNOWN_ERROR; a body that is not JSON,
        // lacks result, or has a result with neither data nor success gives INVALID_RESPONSE. Each
        // error message is the code's name.
        int port = FreePort();
        using (var listener = new HttpListener())
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // GetContext blocks, so the single request is served on another task, which answers
            // once with the row's body and closes.
            Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            });
            GameServer gs = Init("http://127.0.0.1:" + port + "/");
            int handled = 0;

            GameServerRequest req = Done(gs.TimeSync(r => handled++));

            Assert.Equal(code == Code.NONE ? GameServerRequest.EState.SUCCESS : GameServerRequest.EState.ERROR, req.State);
            // The handler must run exactly once, on success and on every error.
            Assert.Equal(new object[] { code, message, 1 }, new object[] { req.ErrorCode, req.ErrorMessage, handled });
            Assert.Equal(code == Code.VERSION_ERROR, gs.CompatibilityIssue);
        }
    }

    [Fact]
    public void AServerThatIsNotThereGivesHttpErrorAndAnInvalidRunningTimer()
    {
        // Nothing listens on this free port, so the request cannot connect.
        GameServer gs = Init("http://127.0.0.1:" + FreePort() + "/service/json");
        GameServerRequest req = Done(gs.CreateProfile("Alice"));
        var timer = new ServerTimer(TimeSpan.FromHours(1));
        timer.Run();

        Assert.Equal(Code.HTTP_ERROR, req.ErrorCode);
        Assert.NotEmpty(req.ErrorMessage);
        Assert.False(gs.HasServerAccount);
        Assert.True(EngineHost.RunUntil(() => timer.state == TState.RUNNING, 60));
        // Without a reachable server the timer still reaches RUNNING, under the id "invalid".
        Assert.Equal("invalid", timer.id);
    }

    [Fact]
    public void NothingIsRequestedBeforeInitializeWithAnAppId()
    {
        GameServer gs = Singleton<GameServer>.Instance;
        // Initialize is called directly with an empty app id.
        gs.Initialize("", "1.0.0", Fixture.Server.Url);
        bool? reached = null;

        gs.Ping(ok => reached = ok);

        // A request then throws a plain Exception, and Ping reports false.
        Assert.Throws<Exception>(() => gs.CreateProfile("Alice"));
        Assert.False(reached);
    }

    [Fact]
    public void PlayerPrefsKeepTheSignInAcrossARestartUntilDeleteProfile()
    {
        GameServer gs = Init();
        Ok(gs.CreateProfile("Carol"));
        string id = gs.UserId;
        // The auth method is 0 after CreateProfile; the -1 default shows the key was written.
        Assert.Equal(new object[] { "Carol", id, gs.FriendCode, 0 }, new object[] { PlayerPrefs.GetString("SHIGSNick"),
            PlayerPrefs.GetString("SHIGSId"), PlayerPrefs.GetString("SHIGSFriendCode"), PlayerPrefs.GetInt("SHIGSAuthMethod", -1) });
        UnityEngine.Object.Destroy(gs.gameObject);
        // Destroy takes effect at the end of a frame, so one frame runs before the next Init.
        EngineHost.Frame();

        gs = Init();
        Assert.True(gs.HasServerAccount);
        Assert.Equal(new[] { id, "Carol" }, new[] { gs.UserId, gs.Nickname });
        Ok(gs.GetFriends());
        gs.DeleteProfile();

        // DeleteProfile removes every key, drops the friend list and leaves requests
        // unauthenticated.
        Assert.DoesNotContain(Keys, PlayerPrefs.HasKey);
        Assert.Null(gs.Friends);
        Assert.Equal(Code.CLIENT_NOT_AUTHENTICATED, Done(gs.GetFriends()).ErrorCode);
    }

    [Fact]
    public void AFailedRequestLeavesTheSignInAsItWas()
    {
        GameServer gs = Init();
        string email = Guid.NewGuid().ToString("N") + "@mail.test";
        Ok(gs.CreateProfile("Eve"));
        Ok(gs.SecureProfileEmail(email, "pw"));
        NewProfile(gs, "Dan");
        // Each key is read both as a string and as an int, so a change of either kind shows.
        string[] prefs = Keys.Select(k => PlayerPrefs.GetString(k) + PlayerPrefs.GetInt(k)).ToArray();

        Assert.Equal(Code.INVALID_PASSWORD, Done(gs.AuthEmail(email, "bad")).ErrorCode);
        // Eve's email is already taken, so Dan cannot secure his profile with it.
        Assert.Equal(Code.IDENTITY_ALREADY_EXIST, Done(gs.SecureProfileEmail(email, "pw")).ErrorCode);
        Assert.Equal(Code.FRIEND_CODE_NOT_FOUND, Done(gs.AddFriend("NOCODE00")).ErrorCode);

        Assert.Equal(prefs, Keys.Select(k => PlayerPrefs.GetString(k) + PlayerPrefs.GetInt(k)).ToArray());
        Assert.Null(gs.Friends);
    }

    [Fact]
    public void ServerTimerChecksTheServerOnlyWhenDueAndTrustsItsSave()
    {
        GameServer gs = Init();
        Ok(gs.CreateProfile("Alice"));
        int calls = 0;
        var timer = new ServerTimer(TimeSpan.FromHours(1)) { Handler = t => calls++ };
        timer.Run();
        Assert.True(EngineHost.RunUntil(() => timer.state == TState.RUNNING, 60));
        // Two hand-made saves: one FINISHED under the running timer's id, one RUNNING with a
        // duration but no id.
        var finished = new SaveChunk { { "id", timer.id }, { "st", (int)TState.FINISHED } };
        var invalid = new SaveChunk { { "st", (int)TState.RUNNING }, { "du", 10L } };
        // The server timer is deleted, so any later check finds it gone.
        Ok(gs.DeleteTimer(timer.id));

        // Not yet due, so Refresh(false) does not go to the server.
        timer.Refresh(false);
        new ServerTimer(finished) { Handler = t => calls++ };
        // The FINISHED save is taken as it is, without a check, so calls must not pass 1 within a
        // second.
        Assert.False(EngineHost.RunUntil(() => calls > 1, 1));
        // A RUNNING save without an id is refused, logged and left IDLE.
        Assert.Equal(TState.IDLE, new ServerTimer(invalid).state);
        Assert.Contains(EngineHost.Logs, l => l.Contains("Invalid saved timer"));
        // A zero delay makes the next Refresh(false) due, so it finds the deleted timer and
        // finishes, giving the second call.
        timer.refreshDelay = TimeSpan.Zero;
        timer.Refresh(false);
        Assert.True(EngineHost.RunUntil(() => timer.state == TState.FINISHED, 60));
        Assert.Equal(2, calls);
    }

    [Fact]
    public void FriendsRewardsAndNotificationsAreReadByTheirRules()
    {
        var friend = new GameServerFriend();
        // A friend needs an id; its long scores are read as ints.
        Assert.False(new GameServerFriend().Deserialize(new Dictionary<string, object> { { "name", "Bob" } }));
        Assert.True(friend.Deserialize(new Dictionary<string, object> { { "id", "b1" }, { "name", "Bob" }, { "score", 9L }, { "socialScore", 2L } }));
        Assert.Equal(new object[] { "Bob", 9, 2 }, new object[] { friend.Nickname, friend.Score, friend.SocialScore });

        // A reward needs an id; its type ignores case, Strong parses its data as a value while an
        // item keeps the text with value 0, an unknown type is INVALID, and an unreadable date
        // leaves a creation time near now.
        Assert.False(new GameServerReward().Deserialize(new Dictionary<string, object> { { "rewardType", "weak" } }));
        GameServerReward strong = Reward("Strong", "12", false, null);
        GameServerReward item = Reward("item", "sword", true, "yesterday");
        GameServerReward unknown = Reward("bonus", "3", false, null);
        Assert.Equal(new object[] { GameServerReward.EType.STRONG, 12, false }, new object[] { strong.rewardType, strong.rewardValue, strong.acknowledged });
        Assert.Equal(new object[] { GameServerReward.EType.ITEM, 0, "sword", true }, new object[] { item.rewardType, item.rewardValue, item.rewardData, item.acknowledged });
        Assert.InRange((DateTime.Now - item.creationDate).TotalSeconds, 0, 60);
        Assert.Equal(new object[] { GameServerReward.EType.INVALID, 0 }, new object[] { unknown.rewardType, unknown.rewardValue });

        // A notification needs an id; a generic message is Base64 JSON and one that is not Base64
        // gives a null generic; GIFT_CASH reads amount from data; pushonly is PUSH and an unknown
        // type INVALID.
        Assert.False(new GameServerNotification().Deserialize(new Dictionary<string, object> { { "type", "info" } }));
        string json = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"gift\":\"apple\"}"));
        Assert.Equal("apple", Notification("generic", json, null).generic["gift"]);
        Assert.Null(Notification("generic", "%%not base64%%", null).generic);
        Assert.Equal(25, Notification("GIFT_CASH", null, new Dictionary<string, object> { { "amount", 25L } }).amount);
        Assert.Equal(GameServerNotification.EType.PUSH, Notification("pushonly", null, null).notifType);
        Assert.Equal(GameServerNotification.EType.INVALID, Notification("letter", "hi", null).notifType);
    }

    [Fact]
    public void ServerDatesAreReadAsTheirClockTimeAndOthersRefused()
    {
        // A time with a +00:00 offset comes back as the same clock time, unconverted; a string
        // with no time part throws.
        Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), GameServer.DecodeDateFromServer("2026-01-02T03:04:05+00:00"));
        Assert.ThrowsAny<Exception>(() => GameServer.DecodeDateFromServer("2026-01-02"));
    }

    static GameServerReward Reward(string type, string data, bool acknowledged, string date)
    {
        var reward = new GameServerReward();
        var fields = new Dictionary<string, object> { { "id", "r1" }, { "rewardType", type }, { "rewardData", data }, { "ackReward", acknowledged } };
        // creationDate is added only when given, so the default can be checked.
        if (date != null)
        {
            fields["creationDate"] = date;
        }
        Assert.True(reward.Deserialize(fields));
        return reward;
    }

    static GameServerNotification Notification(string type, string message, Dictionary<string, object> data)
    {
        var notification = new GameServerNotification();
        // Message and data are passed even when null, and Deserialize must still succeed.
        Assert.True(notification.Deserialize(new Dictionary<string, object> { { "id", "n1" }, { "type", type }, { "message", message }, { "data", data } }));
        return notification;
    }
}
