// Stand-in for the game server's methods and its in-memory state (see Server.cs for the protocol, the
// error rules and the tester-only method).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public partial class Server
    {
        private class Profile
        {
            public string Id;
            public string Name = "";
            public string Email = "";
            public string Password;
            public string FriendCode;
            public string FacebookId = "";
            public string GoogleId = "";
            public readonly Dictionary<string, string> Details = new Dictionary<string, string>();
            public readonly HashSet<string> Tokens = new HashSet<string>();
            public readonly List<string> Friends = new List<string>();
            public long SocialScore;
            public SaveGame Save;
            public string PushToken, PushOs, PushVersion;
            public readonly List<Reward> Rewards = new List<Reward>();
            public readonly List<Notification> Notifications = new List<Notification>();
            public readonly Dictionary<string, ServerTimer> Timers = new Dictionary<string, ServerTimer>();
        }

        private class SaveGame
        {
            public string RawData;
            public string Hash;
            public JsonObject Meta;
            public long Counter;
            public DateTime Updated;
        }

        private class Reward
        {
            public string Id, Type, Data, Source;
            public DateTime Created;
            public bool Acknowledged;
        }

        private class Notification
        {
            public string Id, Type, FromName, Message;
            public JsonObject Data;
            public DateTime Created;
        }

        private class ServerTimer
        {
            public string Id;
            public DateTime Start;
            public JsonNode Data;
        }

        private class Promotion
        {
            public string Id, ProfileId, Name;
            public JsonNode Data;
            public DateTime Start;
            public DateTime? End;
        }

        private static readonly string[] RewardTypes = { "weak", "strong", "item" };
        private static readonly string[] RewardSources = { "self", "flurry", "skyrocket" };
        private const string FriendCodeLetters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        private readonly object gate = new object();
        private Dictionary<string, Profile> profiles;
        private List<Promotion> promotions;
        private JsonObject settings;
        private Dictionary<string, Func<Call, JsonNode>> methods;

        private void InitState()
        {
            profiles = new Dictionary<string, Profile>();
            promotions = new List<Promotion>();
            settings = new JsonObject();
            methods = new Dictionary<string, Func<Call, JsonNode>>
            {
                ["createProfile"] = CreateProfile,
                ["setProfileDetails"] = SetProfileDetails,
                ["auth"] = AuthEmail,
                ["fbAuth"] = call => AuthIdentity(call, p => p.FacebookId),
                ["googleAuth"] = call => AuthIdentity(call, p => p.GoogleId),
                ["secureProfile"] = SecureProfile,
                ["secureProfileByFb"] = call => SecureIdentity(call, "facebookId", p => p.FacebookId, (p, v) => p.FacebookId = v),
                ["secureProfileByGoogle"] = call => SecureIdentity(call, "googleId", p => p.GoogleId, (p, v) => p.GoogleId = v),
                ["processFBAppRequest"] = ProcessFBAppRequest,
                ["setPushToken"] = SetPushToken,
                ["saveGame"] = SaveGameMethod,
                ["getMySaveGame"] = GetMySaveGame,
                ["addFriend"] = AddFriend,
                ["removeFriend"] = RemoveFriend,
                ["getFriends"] = GetFriends,
                ["getFriendGame"] = GetFriendGame,
                ["getFriendGameByFriendCode"] = GetFriendGameByFriendCode,
                ["getRandomGame"] = GetRandomGame,
                ["sendSocialPoint"] = SendSocialPoint,
                ["sendCash"] = SendCash,
                ["sendGameMessage"] = SendGameMessage,
                ["getMyRewards"] = GetMyRewards,
                ["ackReward"] = AckReward,
                ["getNotifications"] = GetNotifications,
                ["ackNotification"] = AckNotification,
                ["getActivPromotions"] = GetActivPromotions,
                ["createTimer"] = CreateTimer,
                ["checkTimer"] = CheckTimer,
                ["deleteTimer"] = DeleteTimer,
                ["getAppConfig"] = call => settings.DeepClone(),
                ["timeSync"] = TimeSync,
                ["testerGrant"] = TesterGrant
            };
        }

        private JsonNode Dispatch(Call call)
        {
            Func<Call, JsonNode> method;
            if (!methods.TryGetValue(call.Method, out method))
                throw new RpcException(ErrorCode.SERVICE_UNKNOWN_ERROR, "unknown method '" + call.Method + "'");
            return method(call);
        }

        // --- Profiles and identities ---

        private Profile RequireProfile(Call call)
        {
            string id = Str(call.Custom, "id");
            string token = Str(call.Custom, "token");
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(token))
                throw new RpcException(ErrorCode.CLIENT_NOT_AUTHENTICATED, "no profile id and token");
            Profile profile;
            if (!profiles.TryGetValue(id, out profile))
                throw new RpcException(ErrorCode.PROFILE_ID_NOT_FOUND, "no profile " + id);
            if (!profile.Tokens.Contains(token))
                throw new RpcException(ErrorCode.CLIENT_NOT_AUTHENTICATED, "wrong token");
            return profile;
        }

        private Profile FindProfile(Func<Profile, string> key, string value)
        {
            return profiles.Values.FirstOrDefault(p => string.Equals(key(p), value, StringComparison.Ordinal));
        }

        private static string RandomHex(int bytes)
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
        }

        private static string NewId()
        {
            return RandomHex(12);
        }

        private string NewFriendCode()
        {
            while (true)
            {
                var code = new StringBuilder();
                for (int i = 0; i < 8; i++)
                    code.Append(FriendCodeLetters[RandomNumberGenerator.GetInt32(FriendCodeLetters.Length)]);
                if (FindProfile(p => p.FriendCode, code.ToString()) == null)
                    return code.ToString();
            }
        }

        private static string NormalizeEmail(string email)
        {
            return email.Trim().ToLowerInvariant();
        }

        // What OnAuthHandler reads; a new token each sign-in (earlier ones stay valid).
        private static JsonObject AuthAnswer(Profile profile)
        {
            string token = RandomHex(24);
            profile.Tokens.Add(token);
            var answer = OwnProfile(profile);
            answer["token"] = token;
            return answer;
        }

        private static JsonObject OwnProfile(Profile profile)
        {
            return new JsonObject
            {
                ["id"] = profile.Id,
                ["name"] = profile.Name,
                ["email"] = profile.Email,
                ["friendCode"] = profile.FriendCode,
                ["facebookId"] = profile.FacebookId,
                ["googleId"] = profile.GoogleId
            };
        }

        // What GameServerFriend.Deserialize reads; score is the number "score" of the player's save meta.
        private static JsonObject PublicProfile(Profile profile)
        {
            long score = 0;
            var meta = profile.Save == null ? new JsonObject() : (JsonObject)profile.Save.Meta.DeepClone();
            var value = meta["score"] as JsonValue;
            if (value != null && value.GetValueKind() == JsonValueKind.Number && !value.TryGetValue(out score))
                score = (long)value.GetValue<double>();
            return new JsonObject
            {
                ["id"] = profile.Id,
                ["name"] = profile.Name,
                ["friendCode"] = profile.FriendCode,
                ["facebookId"] = profile.FacebookId,
                ["score"] = score,
                ["socialScore"] = profile.SocialScore,
                ["meta"] = meta
            };
        }

        private JsonNode CreateProfile(Call call)
        {
            var profile = new Profile
            {
                Id = NewId(),
                Name = Str(call.Params, "name") ?? "",
                FriendCode = NewFriendCode()
            };
            profiles[profile.Id] = profile;
            return AuthAnswer(profile);
        }

        private JsonNode SetProfileDetails(Call call)
        {
            var profile = RequireProfile(call);
            string name = Str(call.Params, "name");
            if (name != null)
                profile.Name = name;
            foreach (string key in new[] { "firstName", "gender", "birthdate", "single", "favoriteColor" })
            {
                string value = Str(call.Params, key);
                if (value != null)
                    profile.Details[key] = value;
            }
            var answer = new JsonObject { ["id"] = profile.Id, ["name"] = profile.Name };
            foreach (var detail in profile.Details)
                answer[detail.Key] = detail.Value;
            return answer;
        }

        private JsonNode AuthEmail(Call call)
        {
            string email = NormalizeEmail(NeedStr(call.Params, "email"));
            string password = Str(call.Params, "password") ?? "";
            var profile = FindProfile(p => p.Email, email);
            if (profile == null)
                throw new RpcException(ErrorCode.AUTH_NOT_FOUND, "no profile has the email " + email);
            if (password != profile.Password)
                throw new RpcException(ErrorCode.INVALID_PASSWORD, "wrong password");
            return AuthAnswer(profile);
        }

        private JsonNode AuthIdentity(Call call, Func<Profile, string> identity)
        {
            string token = NeedStr(call.Params, "token");
            var profile = FindProfile(identity, token);
            if (profile == null)
                throw new RpcException(ErrorCode.AUTH_NOT_FOUND, "no profile is secured by this account");
            return AuthAnswer(profile);
        }

        private JsonNode SecureProfile(Call call)
        {
            var profile = RequireProfile(call);
            string email = NormalizeEmail(NeedStr(call.Params, "email"));
            string password = NeedStr(call.Params, "password");
            var owner = FindProfile(p => p.Email, email);
            if (owner != null && owner != profile)
                throw new RpcException(ErrorCode.IDENTITY_ALREADY_EXIST, "the email " + email + " is another profile's");
            profile.Email = email;
            profile.Password = password;
            return OwnProfile(profile);
        }

        private JsonNode SecureIdentity(Call call, string what, Func<Profile, string> identity, Action<Profile, string> setIdentity)
        {
            var profile = RequireProfile(call);
            string token = NeedStr(call.Params, "token");
            var owner = FindProfile(identity, token);
            if (owner != null && owner != profile)
                throw new RpcException(ErrorCode.IDENTITY_ALREADY_EXIST, "this " + what + " is another profile's");
            setIdentity(profile, token);
            return OwnProfile(profile);
        }

        private JsonNode SetPushToken(Call call)
        {
            var profile = RequireProfile(call);
            profile.PushToken = NeedStr(call.Params, "token");
            profile.PushOs = Str(call.Params, "os") ?? Str(call.Custom, "os") ?? "";
            profile.PushVersion = Str(call.Params, "version") ?? "";
            return new JsonObject { ["token"] = profile.PushToken, ["os"] = profile.PushOs, ["version"] = profile.PushVersion };
        }

        // --- Saves ---

        private static string Sha1Upper(string text)
        {
            return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(text)));
        }

        private JsonNode SaveGameMethod(Call call)
        {
            var profile = RequireProfile(call);
            string rawData = Str(call.Params, "rawData");
            if (rawData == null)
                throw new RpcException(ErrorCode.SERVICE_UNKNOWN_ERROR, "missing parameter 'rawData'");
            string hash = Sha1Upper(rawData);
            if (hash != Str(call.Params, "hash"))
                throw new RpcException(ErrorCode.SERVICE_UNKNOWN_ERROR, "the hash does not match rawData");
            var meta = call.Params["meta"] as JsonObject;
            profile.Save = new SaveGame
            {
                RawData = rawData,
                Hash = hash,
                Meta = meta == null ? new JsonObject() : (JsonObject)meta.DeepClone(),
                Counter = profile.Save == null ? 1 : profile.Save.Counter + 1,
                Updated = DateTime.UtcNow
            };
            return new JsonObject
            {
                ["hash"] = hash,
                ["saveCounter"] = profile.Save.Counter,
                ["updateDate"] = Date(profile.Save.Updated)
            };
        }

        private static JsonObject GameAnswer(Profile owner, JsonObject profileInfo, bool withRawData)
        {
            if (owner.Save == null)
                throw new RpcException(ErrorCode.GAMESAVE_NOT_FOUND, "profile " + owner.Id + " has no save");
            var answer = new JsonObject
            {
                ["profile"] = profileInfo,
                ["hash"] = owner.Save.Hash,
                ["saveCounter"] = owner.Save.Counter,
                ["updateDate"] = Date(owner.Save.Updated),
                ["meta"] = owner.Save.Meta.DeepClone()
            };
            if (withRawData)
                answer["rawData"] = owner.Save.RawData;
            return answer;
        }

        private JsonNode GetMySaveGame(Call call)
        {
            var profile = RequireProfile(call);
            return GameAnswer(profile, OwnProfile(profile), Bool(call.Params, "sendRawData"));
        }

        private Profile RequireFriend(Profile profile, string friendId)
        {
            if (friendId == profile.Id)
                throw new RpcException(ErrorCode.PROFILE_FRIEND_HIMSELF, "that is the player's own id");
            if (!profile.Friends.Contains(friendId))
                throw new RpcException(ErrorCode.PROFILE_FRIEND_ID_UNKNOWN, "no friend " + friendId);
            return profiles[friendId];
        }

        private Profile RequireFriendCode(Profile profile, string friendCode)
        {
            var other = FindProfile(p => p.FriendCode, friendCode.Trim().ToUpperInvariant());
            if (other == null)
                throw new RpcException(ErrorCode.FRIEND_CODE_NOT_FOUND, "no profile has the friend code " + friendCode);
            if (other == profile)
                throw new RpcException(ErrorCode.PROFILE_FRIEND_HIMSELF, "that is the player's own friend code");
            return other;
        }

        private JsonNode GetFriendGame(Call call)
        {
            var profile = RequireProfile(call);
            var friend = RequireFriend(profile, NeedStr(call.Params, "friendId"));
            return GameAnswer(friend, PublicProfile(friend), true);
        }

        private JsonNode GetFriendGameByFriendCode(Call call)
        {
            var profile = RequireProfile(call);
            var other = RequireFriendCode(profile, NeedStr(call.Params, "friendCode"));
            return GameAnswer(other, PublicProfile(other), true);
        }

        private JsonNode GetRandomGame(Call call)
        {
            var profile = RequireProfile(call);
            var others = profiles.Values.Where(p => p != profile && p.Save != null).ToList();
            if (others.Count == 0)
                throw new RpcException(ErrorCode.GAMESAVE_NOT_FOUND, "no other player has a save");
            var other = others[Random.Shared.Next(others.Count)];
            return GameAnswer(other, PublicProfile(other), true);
        }

        // --- Friends (both ways) ---

        private static JsonNode Befriend(Profile profile, Profile other)
        {
            if (profile.Friends.Contains(other.Id))
                throw new RpcException(ErrorCode.PROFILE_ALREADY_FRIEND, other.Id + " is already a friend");
            profile.Friends.Add(other.Id);
            other.Friends.Add(profile.Id);
            return PublicProfile(other);
        }

        private JsonNode AddFriend(Call call)
        {
            var profile = RequireProfile(call);
            return Befriend(profile, RequireFriendCode(profile, NeedStr(call.Params, "friendCode")));
        }

        private JsonNode ProcessFBAppRequest(Call call)
        {
            var profile = RequireProfile(call);
            string token = NeedStr(call.Params, "token");
            string requestId = NeedStr(call.Params, "reqid");
            if (token != profile.FacebookId)
                throw new RpcException(ErrorCode.AUTH_NOT_FOUND, "this Facebook account does not secure the profile");
            var sender = FindProfile(p => p.FacebookId, requestId);
            if (sender == null)
                throw new RpcException(ErrorCode.ENTITY_NOT_FOUND, "no app request " + requestId);
            if (sender == profile)
                throw new RpcException(ErrorCode.PROFILE_FRIEND_HIMSELF, "the request is the player's own");
            return Befriend(profile, sender);
        }

        private JsonNode RemoveFriend(Call call)
        {
            var profile = RequireProfile(call);
            var friend = RequireFriend(profile, NeedStr(call.Params, "profileId"));
            profile.Friends.Remove(friend.Id);
            friend.Friends.Remove(profile.Id);
            return new JsonObject { ["id"] = friend.Id };
        }

        private JsonNode GetFriends(Call call)
        {
            var profile = RequireProfile(call);
            var list = new JsonArray();
            foreach (string id in profile.Friends)
                list.Add(PublicProfile(profiles[id]));
            return list;
        }

        // --- Gifts and messages to friends ---

        private static Notification Notify(Profile to, string type, string fromName)
        {
            var notification = new Notification { Id = NewId(), Type = type, FromName = fromName, Created = DateTime.UtcNow };
            to.Notifications.Add(notification);
            return notification;
        }

        private JsonNode SendSocialPoint(Call call)
        {
            var profile = RequireProfile(call);
            var friend = RequireFriend(profile, NeedStr(call.Params, "to"));
            friend.SocialScore++;
            return new JsonObject { ["to"] = friend.Id, ["socialScore"] = friend.SocialScore };
        }

        private JsonNode SendCash(Call call)
        {
            var profile = RequireProfile(call);
            var friend = RequireFriend(profile, NeedStr(call.Params, "to"));
            long? amount = Long(call.Params, "amount");
            if (amount == null || amount <= 0 || amount > int.MaxValue)
                throw new RpcException(ErrorCode.SERVICE_UNKNOWN_ERROR, "parameter 'amount' must be a positive integer");
            var notification = Notify(friend, "gift_cash", profile.Name);
            notification.Data = new JsonObject { ["amount"] = amount.Value };
            return new JsonObject { ["id"] = notification.Id, ["to"] = friend.Id };
        }

        private JsonNode SendGameMessage(Call call)
        {
            var profile = RequireProfile(call);
            var friend = RequireFriend(profile, NeedStr(call.Params, "to"));
            string message = Str(call.Params, "message");
            if (message != null && !Convert.TryFromBase64String(message, new byte[message.Length], out _))
                throw new RpcException(ErrorCode.SERVICE_UNKNOWN_ERROR, "parameter 'message' is not base64");
            var notification = Notify(friend, "generic", profile.Name);
            notification.Message = message;
            return new JsonObject { ["id"] = notification.Id, ["to"] = friend.Id };
        }

        // --- Rewards, notifications, promotions ---

        private static JsonObject RewardAnswer(Reward reward)
        {
            return new JsonObject
            {
                ["id"] = reward.Id,
                ["rewardType"] = reward.Type,
                ["rewardData"] = reward.Data,
                ["rewardSource"] = reward.Source,
                ["ackReward"] = reward.Acknowledged,
                ["creationDate"] = Date(reward.Created)
            };
        }

        // Every reward of the player, acknowledged ones flagged (GameServer keeps the others).
        private JsonNode GetMyRewards(Call call)
        {
            var profile = RequireProfile(call);
            return new JsonArray(profile.Rewards.Select(r => (JsonNode)RewardAnswer(r)).ToArray());
        }

        private JsonNode AckReward(Call call)
        {
            var profile = RequireProfile(call);
            string id = NeedStr(call.Params, "id");
            var reward = profile.Rewards.FirstOrDefault(r => r.Id == id);
            if (reward == null)
                throw new RpcException(ErrorCode.ENTITY_NOT_FOUND, "no reward " + id);
            reward.Acknowledged = true;
            return new JsonObject { ["id"] = reward.Id };
        }

        private static JsonObject NotificationAnswer(Notification notification)
        {
            var answer = new JsonObject
            {
                ["id"] = notification.Id,
                ["type"] = notification.Type,
                ["fromName"] = notification.FromName,
                ["creationDate"] = Date(notification.Created)
            };
            if (notification.Type == "generic")
                answer["message"] = notification.Message;
            if (notification.Data != null)
                answer["data"] = notification.Data.DeepClone();
            return answer;
        }

        // The notifications not yet acknowledged; acknowledging one removes it.
        private JsonNode GetNotifications(Call call)
        {
            var profile = RequireProfile(call);
            return new JsonArray(profile.Notifications.Select(n => (JsonNode)NotificationAnswer(n)).ToArray());
        }

        private JsonNode AckNotification(Call call)
        {
            var profile = RequireProfile(call);
            string id = NeedStr(call.Params, "id");
            var notification = profile.Notifications.FirstOrDefault(n => n.Id == id);
            if (notification == null)
                throw new RpcException(ErrorCode.ENTITY_NOT_FOUND, "no notification " + id);
            profile.Notifications.Remove(notification);
            return new JsonObject { ["id"] = notification.Id };
        }

        private JsonNode GetActivPromotions(Call call)
        {
            var profile = RequireProfile(call);
            var now = DateTime.UtcNow;
            var list = new JsonArray();
            foreach (var promotion in promotions)
            {
                if (promotion.ProfileId != null && promotion.ProfileId != profile.Id)
                    continue;
                if (now < promotion.Start || (promotion.End.HasValue && now >= promotion.End.Value))
                    continue;
                var answer = new JsonObject
                {
                    ["id"] = promotion.Id,
                    ["name"] = promotion.Name,
                    ["data"] = Copy(promotion.Data),
                    ["startDate"] = Date(promotion.Start)
                };
                if (promotion.End.HasValue)
                    answer["endDate"] = Date(promotion.End.Value);
                list.Add(answer);
            }
            return list;
        }

        // --- Timers ---

        private JsonNode CreateTimer(Call call)
        {
            var profile = RequireProfile(call);
            long? start = Long(call.Params, "timestamp");
            var timer = new ServerTimer
            {
                Id = NewId(),
                Start = start.HasValue ? DateTimeOffset.FromUnixTimeSeconds(start.Value).UtcDateTime : DateTime.UtcNow,
                Data = Copy(call.Params["data"])
            };
            profile.Timers[timer.Id] = timer;
            return new JsonObject { ["id"] = timer.Id };
        }

        private static ServerTimer RequireTimer(Profile profile, Call call)
        {
            ServerTimer timer;
            string id = NeedStr(call.Params, "id");
            if (!profile.Timers.TryGetValue(id, out timer))
                throw new RpcException(ErrorCode.ENTITY_NOT_FOUND, "no timer " + id);
            return timer;
        }

        private JsonNode CheckTimer(Call call)
        {
            var timer = RequireTimer(RequireProfile(call), call);
            long diff = Math.Max(0, (long)Math.Floor((DateTime.UtcNow - timer.Start).TotalSeconds));
            var answer = new JsonObject { ["id"] = timer.Id, ["diff"] = diff };
            if (timer.Data != null)
                answer["data"] = timer.Data.DeepClone();
            return answer;
        }

        private JsonNode DeleteTimer(Call call)
        {
            var profile = RequireProfile(call);
            var timer = RequireTimer(profile, call);
            profile.Timers.Remove(timer.Id);
            return new JsonObject { ["id"] = timer.Id };
        }

        // --- Time ---

        private JsonNode TimeSync(Call call)
        {
            var now = DateTime.UtcNow;
            return new JsonObject { ["time"] = new DateTimeOffset(now).ToUnixTimeSeconds(), ["date"] = Date(now) };
        }

        // --- Tester-only: what comes from the server's side (see Server.cs) ---

        private Profile TesterProfile(Call call)
        {
            Profile profile;
            string id = NeedStr(call.Params, "profileId");
            if (!profiles.TryGetValue(id, out profile))
                throw new RpcException(ErrorCode.PROFILE_ID_NOT_FOUND, "no profile " + id);
            return profile;
        }

        private JsonNode TesterGrant(Call call)
        {
            string kind = NeedStr(call.Params, "kind");
            switch (kind)
            {
                case "reward":
                {
                    var profile = TesterProfile(call);
                    string type = NeedStr(call.Params, "rewardType").ToLowerInvariant();
                    if (!RewardTypes.Contains(type))
                        throw new RpcException(ErrorCode.SERVICE_UNKNOWN_ERROR, "rewardType must be weak, strong or item");
                    string data = Str(call.Params, "rewardData") ?? "";
                    if (type != "item" && !int.TryParse(data, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
                        throw new RpcException(ErrorCode.SERVICE_UNKNOWN_ERROR, "rewardData must be an integer amount");
                    string source = (Str(call.Params, "rewardSource") ?? "self").ToLowerInvariant();
                    if (!RewardSources.Contains(source))
                        throw new RpcException(ErrorCode.SERVICE_UNKNOWN_ERROR, "rewardSource must be self, flurry or skyrocket");
                    var reward = new Reward { Id = NewId(), Type = type, Data = data, Source = source, Created = DateTime.UtcNow };
                    profile.Rewards.Add(reward);
                    return new JsonObject { ["id"] = reward.Id };
                }
                case "promotion":
                {
                    string profileId = null;
                    if (Str(call.Params, "profileId") != null)
                        profileId = TesterProfile(call).Id;
                    long startsIn = Long(call.Params, "startsIn") ?? 0;
                    long? duration = Long(call.Params, "duration");
                    if (duration.HasValue && duration.Value <= 0)
                        throw new RpcException(ErrorCode.SERVICE_UNKNOWN_ERROR, "duration must be positive");
                    var start = DateTime.UtcNow.AddSeconds(startsIn);
                    var promotion = new Promotion
                    {
                        Id = NewId(),
                        ProfileId = profileId,
                        Name = NeedStr(call.Params, "name"),
                        Data = Copy(call.Params["data"]),
                        Start = start,
                        End = duration.HasValue ? start.AddSeconds(duration.Value) : (DateTime?)null
                    };
                    promotions.Add(promotion);
                    return new JsonObject { ["id"] = promotion.Id };
                }
                case "info":
                {
                    var profile = TesterProfile(call);
                    var notification = Notify(profile, "info", Str(call.Params, "fromName") ?? "");
                    notification.Data = new JsonObject
                    {
                        ["title"] = Str(call.Params, "title") ?? "",
                        ["caption"] = Str(call.Params, "caption") ?? ""
                    };
                    return new JsonObject { ["id"] = notification.Id };
                }
                case "config":
                {
                    string key = NeedStr(call.Params, "key");
                    var value = call.Params["value"];
                    if (value == null)
                        settings.Remove(key);
                    else
                        settings[key] = value.DeepClone();
                    return settings.DeepClone();
                }
                default:
                    throw new RpcException(ErrorCode.SERVICE_UNKNOWN_ERROR, "kind must be reward, promotion, info or config");
            }
        }
    }
}
