using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a fresh scene, an empty persistent folder and a new game server
/// stand-in, which the game reaches through the proxy setting; static singletons outlive a scene,
/// so the tests run one at a time.
/// </summary>
public abstract class GameTest : IDisposable
{
    static readonly string Data = Path.Combine(Path.GetTempPath(), "toma-tests-" + Environment.ProcessId);
    static readonly int Port = FreePort();
    protected readonly GameServerStandIn server;

    static GameTest()
    {
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Port);
    }

    protected GameTest()
    {
        PlayerLoop.Reset();
        UnityEngine.Random.InitState(1);
        if (Directory.Exists(Data)) Directory.Delete(Data, true);
        Application.persistentDataPath = Data;
        server = GameServerStandIn.Start(Port);
        ResetStatics();
    }

    /// <summary>Static state of the game that outlives a scene, as a new process starts it.</summary>
    static void ResetStatics()
    {
        System.Reflection.BindingFlags all = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
        typeof(VKController).GetProperty("IsAuntificated", all).SetValue(null, false);
        typeof(Room.PostingManager).GetField("isActive", all)?.SetValue(null, false);
        typeof(Room.PostingManager).GetProperty("isActive", all)?.SetValue(null, false);
        foreach (string e in new[] { "OnStarted", "OnFinished" }) typeof(Room.PostingManager).GetField(e, all).SetValue(null, null);
        GameManager.isTutorial = false;
        GameManager.PlayerBonus1 = GameManager.PlayerBonus2 = GameManager.PlayerBonus3 = Match3_PlayerBonus.None;
        DataLoader.LoadedProgressData = null;
        MessageManager.OnClickButtonOk = MessageManager.OnClickButtonCancel = null;
    }

    public virtual void Dispose()
    {
        PlayerLoop.Reset();
        server.Stop();
    }

    static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>Boots to the menu and lets the server's progress load.</summary>
    protected static void Boot()
    {
        Player.Boot();
        PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 1);
        PlayerLoop.RunFor(0.1f);
        PlayerLoop.RunUntil(() => !NetManager.Instance.isCoroutineLoadWorking, 5);
    }

    /// <summary>Enters the room with this progress, as Play does once the tutorial is finished.</summary>
    protected static void EnterRoom(ProgressData progress = null)
    {
        Boot();
        if (progress == null) DataLoader.LoadDefaultProgress(out progress);
        progress.tutorial1Finished = true;
        DataLoader.LoadedProgressData = progress;
        SceneManager.LoadScene("Match3_Room");
        PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Match3_Room", 1);
        PlayerLoop.RunFor(0.5f);
    }

    /// <summary>Default progress (500 coins, 15 crystals, level 1, Toma1) with these changes.</summary>
    protected static ProgressData Save(Action<ProgressData> edit) { DataLoader.LoadDefaultProgress(out ProgressData p); edit(p); return p; }

    /// <summary>Switches the round's root on, as RoomManager.SetMatch3Mode does before it loads a map.</summary>
    protected static Match3.Match3_Manager Match3Mode()
    {
        MiniGameHelper.SetGameObjectVisible(Room.RoomManager.Instance.rootMatch3.gameObject, true);
        return Match3.Match3_Manager.Instance;
    }

    protected static T Find<T>() { return PlayerLoop.FindAll<T>().First(); }

    protected static string Run(string line) { return Player.Execute(line); }

    /// <summary>Waits out a popup's show: its tween starts at the end of the first frame.</summary>
    protected static T Shown<T>() where T : ManagerBase
    {
        T popup = Find<T>();
        PlayerLoop.Frame();
        Assert.True(PlayerLoop.RunUntil(() => popup.isVisible, 5), typeof(T).Name);
        return popup;
    }

    /// <summary>The message popup once shown, with the text of that key when one is given.</summary>
    protected static MessageManager Message(string key = null)
    {
        MessageManager message = Shown<MessageManager>();
        if (key != null) Assert.Equal(LocalizationManager.Instance.GetText(key), Field<UILabel>(message, "_labelText").text);
        return message;
    }

    /// <summary>Runs until no board item moves or hides.</summary>
    protected static void Settle()
    {
        Assert.True(PlayerLoop.RunUntil(() => Match3.Match3_Item.MovingItemsCount == 0 && Match3.Match3_Item.HidingItemsCount == 0, 10));
    }

    protected static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(owner);
    }
}
