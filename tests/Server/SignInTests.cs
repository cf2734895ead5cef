using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using TalreRia;
using UnityEngine;
using Xunit;

// Signs in against the game server's stand-in (started in-process on a free port) through the game's
// own OAuth2Client, then loads the config and the player through LoginMessages and NetMsg, as
// AutoSignInPanel does, and sells a crew to see NetMsg apply the server's delete.
public class SignInTests : IDisposable
{
    sealed class Host : MonoBehaviour { }

    readonly GameServer.Server server;

    public SignInTests()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "server-tests-" + Guid.NewGuid()));
        EngineLoop.Reset();
        NetMsg.Reset();
        Account.FullReset();
        ConfigFromServer.Reset();
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = new GameServer.Server(port) { Log = TextWriter.Null };
        server.Start();
        Config.Init();
        Config.SetString("server", $"http://127.0.0.1:{port}/");
        Config.SetString("platform", $"http://127.0.0.1:{port}/");
    }

    public void Dispose() => server.Stop();

    static void Wait(Func<bool> done) => Assert.True(EngineLoop.RunUntil(done, 10f), string.Join("\n", EngineLoop.Exceptions));

    [Fact]
    public void GuestSignsInAndLoadsThePlayer()
    {
        var host = new GameObject("host").AddComponent<Host>();
        AccessToken token = null;
        new OAuth2Client(host, Config.GetString("platform"), Config.GetString("client_id"))
            .ProvisionGuest(t => token = t, r => throw new Exception("sign-in refused: " + r.rawRequest.error));
        Wait(() => token != null);
        Assert.False(token.IsExpired);
        AccessToken.SaveInstance(token);

        bool config = false, player = false;
        LoginMessages.Config(r => config = true, r => throw new Exception("config refused"));
        Wait(() => config);
        LoginMessages.Player(r => player = true, r => throw new Exception("player refused"));
        Wait(() => player);

        // A guest is a new player: the stock one's copy under its own dbid, before the tutorial.
        var account = Account.Instance;
        Assert.NotEqual(1001, account.dbid);
        Assert.Equal(5000, account.money);
        Assert.False(account.npe_complete);
        Assert.Equal("Captain " + account.dbid, account.character.display_name);
        Assert.Equal(4, account.character.crew.Count);
        Assert.Equal(2, account.friendInfo.friends.Count);
        Assert.Equal(1L, ConfigFromServer.Instance.platform.realm.cid);

        // The sale comes back as NetMsg's child-most delete plus the new currencies.
        bool sold = false;
        CrewMessages.Sell(103, r => sold = true, r => throw new Exception("sale refused"));
        Wait(() => sold);
        Assert.Equal(3, account.character.crew.Count);
        Assert.Null(account.character.crew.Find(c => c.id == 103));
        Assert.Equal(5050, account.money);
    }
}
