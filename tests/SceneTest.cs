using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using LiteNetLib;
using LiteNetLib.Utils;
using UnityEngine;
using Xunit;

// TelMee, VideoStreamManager and the stand-in are singletons, and a room takes UDP 7777.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the example's scene in a folder of its own, with the test's own LiteNetLib peer as another
/// player where one is needed, and tears both down afterwards.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected TelMee telMee;
    protected NetManager peer;
    protected NetPeer peerServer;
    protected readonly EventBasedNetListener peerListener = new EventBasedNetListener();
    protected readonly List<byte[]> received = new List<byte[]>();
    // What the scene printed, exceptions that the frame loop caught included.
    protected readonly StringWriter log = new StringWriter();

    protected SceneTest()
    {
        string folder = Path.Combine(Path.GetTempPath(), "telmee-tests", GetType().Name);
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
        Directory.CreateDirectory(folder);
        Directory.SetCurrentDirectory(folder);
        Console.SetOut(log);
        peerListener.PeerConnectedEvent += server => peerServer = server;
        peerListener.NetworkReceiveEvent += (from, reader, channel, method) => received.Add(reader.GetRemainingBytes());
    }

    protected void BuildScene()
    {
        telMee = Scene.Build();
        Host.RunFrame();
    }

    /// <summary>The test's player connects to the room on this machine.</summary>
    protected void ConnectPeer(string key = "SomeConnectionKey")
    {
        peer = new NetManager(peerListener);
        peer.Start();
        peer.Connect("127.0.0.1", 7777, key);
    }

    protected void PeerSend(TelMee.NetMessage type, Action<NetDataWriter> body)
    {
        var writer = new NetDataWriter();
        writer.Put((int)type);
        body(writer);
        peerServer.Send(writer, DeliveryMethod.ReliableOrdered);
    }

    /// <summary>The messages of one type that the test's player received, each read past its type.</summary>
    protected List<NetDataReader> Received(TelMee.NetMessage type)
    {
        return received.ToArray().Select(data => new NetDataReader(data)).Where(reader => reader.GetInt() == (int)type).ToList();
    }

    /// <summary>Runs frames until done or the time-out; returns done.</summary>
    protected bool RunUntil(Func<bool> done, double seconds = 5)
    {
        var watch = Stopwatch.StartNew();
        while (!done() && watch.Elapsed.TotalSeconds < seconds)
        {
            Host.RunFrame();
            peer?.PollEvents();
            Thread.Sleep(5);
        }
        return done();
    }

    protected void Run(double seconds) => RunUntil(() => false, seconds);

    protected static IEnumerable<T> Live<T>() => Host.Roots.Where(go => go.activeSelf).Select(go => go.GetComponent<T>()).Where(c => c != null);

    protected NetIdentity OwnAvatar => Live<NetIdentity>().FirstOrDefault(ni => ni.OwnerNetID == telMee.NetID);

    public void Dispose()
    {
        peer?.Stop();
        telMee?.ExitRoom();
        foreach (GameObject root in Host.Roots) UnityEngine.Object.Destroy(root);
    }
}
