using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using GameServerStandIn;
using UnityStandIn;
using Xunit;
using Zenlara;

// One game server stand-in on a free loopback port for all the GameServer tests.
public sealed class GameServerFixture : IDisposable
{
    public readonly Server Server = new Server(GameServerTest.FreePort());

    public GameServerFixture()
    {
        Server.Start();
    }

    public void Dispose()
    {
        Server.Stop();
    }
}

[CollectionDefinition("GameServer")]
public class GameServerCollection : ICollectionFixture<GameServerFixture>
{
}

// GameServer as a game script calls it: Initialize, a request, frames until it ends.
public abstract class GameServerTest : EngineTest
{
    static readonly HttpClient Http = new HttpClient();
    protected readonly GameServerFixture Fixture;

    protected GameServerTest(GameServerFixture fixture)
    {
        Fixture = fixture;
    }

    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    protected GameServer Init(string url = null)
    {
        GameServer gs = Singleton<GameServer>.Instance;
        gs.Initialize("appId", "1.0.0", url ?? Fixture.Server.Url);
        return gs;
    }

    protected static GameServerRequest Done(GameServerRequest req)
    {
        Assert.True(EngineHost.RunUntil(() => req.State == GameServerRequest.EState.SUCCESS
            || req.State == GameServerRequest.EState.ERROR, 300), "request " + req.Method + " never ended");
        return req;
    }

    protected static GameServerRequest Ok(GameServerRequest req)
    {
        Assert.True(Done(req).State == GameServerRequest.EState.SUCCESS, req.Method + ": " + req.ErrorMessage);
        return req;
    }

    // A new profile secured by a Facebook token of its own (returned), so that it can sign in again.
    protected static string NewProfile(GameServer gs, string name)
    {
        string facebook = "fb-" + Guid.NewGuid().ToString("N");
        Ok(gs.CreateProfile(name));
        Ok(gs.SecureProfileFacebook(facebook));
        return facebook;
    }

    // The server's side: the tester-only method, by a raw POST. Returns the granted entity's id.
    protected string Grant(object parameters)
    {
        string body = JsonSerializer.Serialize(new { jsonrpc = "2.0", method = "testerGrant", id = "t", @params = parameters });
        var content = new StringContent(body, Encoding.UTF8, "application/json");
        string answer = Http.PostAsync(Fixture.Server.Url, content).Result.Content.ReadAsStringAsync().Result;
        using (var doc = JsonDocument.Parse(answer))
        {
            JsonElement result = doc.RootElement.GetProperty("result");
            Assert.True(result.GetProperty("success").GetBoolean(), answer);
            JsonElement id;
            return result.GetProperty("data").TryGetProperty("id", out id) ? id.GetString() : null;
        }
    }
}
