using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using TalreRia;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

// The game as `./start` plays it: the server stand-in (in-process, on a free port), the host's first scene, sign-in,
// then the host's console commands, whose output a test reads.
public sealed class Game : IDisposable
{
    public readonly GameServer.Server Server;
    readonly StringWriter log = new StringWriter();

    // A returning player (a token the server did not hand out is the stock player's) or a brand-new guest; data: the
    // server's data folder when not its own.
    public Game(bool returning = true, string data = null)
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid()));
        NewProcess();
        LanguageManager.SetLanguage("en");   // a new process speaks the default language until the player's is read
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Server = new GameServer.Server(port, data) { Log = TextWriter.Synchronized(log) };   // written from the server's threads
        Server.Start();
        Config.Init();
        foreach (var key in new[] { "server", "platform", "asset_server" }) Config.SetString(key, $"http://127.0.0.1:{port}/");
        if (returning) AccessToken.SaveInstance(new AccessToken("from-an-earlier-start", "refresh", 3600000));
        Load();
    }

    public void Dispose() => Server.Stop();

    // A copy of the server's data folder with one of its files changed, for a game on other data (new Game(data: ...)).
    public static string Data(string file, Action<JsonNode> change)
    {
        var data = Path.Combine(Path.GetTempPath(), "jobs-data-" + Guid.NewGuid());
        Directory.CreateDirectory(data);
        foreach (var f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data"))) File.Copy(f, Path.Combine(data, Path.GetFileName(f)));
        var path = Path.Combine(data, file + ".json");
        var json = JsonNode.Parse(File.ReadAllText(path));
        change(json);
        File.WriteAllText(path, json.ToJsonString());
        return data;
    }

    // A returning player's game at the HUD, the message of the day closed.
    public static Game AtTheHud()
    {
        var game = new Game();
        game.Do("click MOTDPanel/content/btnClose", "panel HUD");
        return game;
    }

    // The player quits and starts the game again: the same persistent data (PlayerPrefs, the token), the same server; the
    // commands given are run on the sign-in screen while the game loads.
    public void Restart(params string[] whileLoading)
    {
        Application.Quit();
        NewProcess();
        Config.Init();
        Load(whileLoading);
    }

    // What a new process holds of the game's statics: none of the last game's; it shows the world, whatever the last game
    // left on top (the sector map); and no token until the game loads the saved one (the game never sets it back to none).
    static void NewProcess()
    {
        EngineLoop.Reset();
        NetMsg.Reset();
        Account.FullReset();
        ConfigFromServer.Reset();
        RenderingStack.Reset();
        typeof(AccessToken).GetField("_tokenInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        typeof(ItemArchetypeCache).GetField("_sInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    // The first scene, run until the HUD is entered.
    void Load(params string[] whileLoading)
    {
        Host.Scene.Load();
        // Each once what it acts on shows and takes it (the UI is locked while signing in: a click is then disabled).
        foreach (var command in whileLoading) Assert.DoesNotContain("> ", Again(() => Run(command), s => !s.Contains("> ")));
        Until(() => Object.FindObjectOfType<HUD>()?.Entered == true, 40f);
    }

    // The server's log: each route it answered.
    public string ServerLog { get { lock (Server.Log) return log.ToString(); } }   // the synchronized writer locks itself

    // Runs a console command and answers what it printed; a wait runs the game that long.
    public string Run(string command)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        float wait;
        try { wait = Host.Commands.Run(command); }
        finally { Console.SetOut(console); }
        if (wait > 0) EngineLoop.RunUntil(() => false, wait);
        return output.ToString();
    }

    public string Screen() => Run("screen");

    // Runs the game until the condition holds, failing with the game's exceptions when it doesn't.
    public void Until(Func<bool> done, float seconds = 10f) =>
        Assert.True(EngineLoop.RunUntil(done, seconds), "timed out; exceptions:\n" + string.Join("\n", EngineLoop.Exceptions.Select(e => e.ToString())) + "\nserver:\n" + ServerLog + "\nscreen:\n" + Screen());

    // Runs a command that acts on a path (click, type, toggle, slide, choose) once that path shows, then the game until
    // the screen shows the text; answers that screen.
    public string Do(string command, string shows)
    {
        var said = Again(() => Run(command), s => !s.Contains("> no "));   // what it acts on isn't showing yet: nothing was done
        Assert.True(!said.Contains("> no ") && !said.Contains("> several ") && !said.Contains("> error"), said);
        EngineLoop.RunFrame();   // what it opened starts (its Start adds its buttons' listeners) before anyone looks at it
        return Shows(shows);
    }

    // The path of the list row (a path up to its last "#N") whose lines on the screen show each of the texts, once
    // one does.
    public string Row(params string[] texts)
    {
        string[] lines = null;
        var row = Again(() =>
        {
            lines = Screen().Split('\n');
            return lines.Select(l => Regex.Match(l, @"^>\s+\w+\s+(\S*#\d+)/")).Where(m => m.Success).Select(m => m.Groups[1].Value).Distinct()
                .FirstOrDefault(r => texts.All(t => lines.Any(l => l.Contains(r + "/") && l.Contains(t))));
        }, r => r != null);
        Assert.True(row != null, "no row shows " + string.Join(", ", texts) + "\n" + string.Join("\n", lines));
        return row;
    }

    // Runs the game until the screen shows the text (looked at four times a second); answers that screen.
    public string Shows(string text, float seconds = 10f)
    {
        var screen = Again(Screen, s => s.Contains(text), seconds);
        Assert.True(screen.Contains(text), "not shown: " + text + "\nexceptions:\n" + string.Join("\n", EngineLoop.Exceptions) + "\nscreen:\n" + screen);
        return screen;
    }

    // Looks (a command's output, the screen) four times a second, running the game between, until what it saw is done
    // or the seconds have passed; answers what it saw last.
    static T Again<T>(Func<T> look, Func<T, bool> done, float seconds = 10f)
    {
        var seen = look();
        for (float waited = 0; !done(seen) && waited < seconds; waited += 0.25f)
        {
            EngineLoop.RunUntil(() => false, 0.25f);
            seen = look();
        }
        return seen;
    }
}
