/*
 * Tests a room with the scene as host and the test's LiteNetLib peer as a second player: NetIDs,
 * marker layout, spawning with labels, click-to-walk, relaying of positions and animators,
 * teardown on leaving, and rejection of a wrong key and bad messages. RequestSpawn carries owner
 * NetID, model, name and icon. SetPosition carries owner NetID, object id, a position array and an
 * x, y, z, w rotation array. Every wait goes through RunUntil, which runs frames and polls the
 * peer.
 */
using System.Linq;
using LiteNetLib;
using LiteNetLib.Utils;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class RoomTests : SceneTest
{
    /// <summary>
    /// Drops the height and scales the rest to length 1, so a direction toward the target can be
    /// compared with a transform's forward whatever their heights.
    /// </summary>
    static Vector3 Flat(Vector3 v)
    {
        v.y = 0;
        return v * (1 / v.magnitude);
    }

    static void Near(Vector3 expected, Vector3 actual, float within = 0.01f)
    {
        Assert.True((expected - actual).magnitude < within, $"expected {expected}, got {actual}");
    }

    /// <summary>
    /// Markers come in scene root order, which the tests use to tell the peer's marker from the
    /// scene's own.
    /// </summary>
    NetClient[] Markers => Live<NetClient>().ToArray();

    void CreateAndJoin()
    {
        BuildScene();
        telMee.CreateRoom();
        telMee.JoinRoom();
        // Done once the own avatar exists and carries a NavMeshAgent, which the walking tests
        // need.
        Assert.True(RunUntil(() => OwnAvatar != null && OwnAvatar.GetComponent<NavMeshAgent>() != null));
    }

    // The test's player connects and gets its NetID.
    int PeerConnects()
    {
        ConnectPeer();
        Assert.True(RunUntil(() => Received(TelMee.NetMessage.SetNetID).Any()));
        // Only the first SetNetID message is read; the int after its type is the peer's NetID.
        return Received(TelMee.NetMessage.SetNetID)[0].GetInt();
    }

    // The test's player spawns an avatar of model 1; returns that avatar in the scene.
    NetIdentity PeerJoins(int id)
    {
        // Fields in order are owner NetID, model 1, name and icon 1. The model picks the prefab,
        // as Avatar1(Clone) shows in the spawn test.
        PeerSend(TelMee.NetMessage.RequestSpawn, w => { w.Put(id); w.Put(1); w.Put("Peer"); w.Put(1); });
        Assert.True(RunUntil(() => Live<NetIdentity>().Any(ni => ni.OwnerNetID == id)));
        return Live<NetIdentity>().Single(ni => ni.OwnerNetID == id);
    }

    void PeerSetsPosition(NetIdentity avatar, float[] pos, float[] rot)
    {
        PeerSend(TelMee.NetMessage.SetPosition, w => { w.Put(avatar.OwnerNetID); w.Put(avatar.NetObjectID); w.PutArray(pos); w.PutArray(rot); });
    }

    [Fact]
    public void CreatedRoomSendsNetIDsLaysOutMarkersAndRelays()
    {
        BuildScene();
        telMee.CreateRoom();
        // The peer connects before the scene joins its own room, so the scene's marker is the
        // second.
        int id = PeerConnects();
        telMee.JoinRoom();
        Assert.True(RunUntil(() => telMee.NetID >= 0 && Markers.Length == 2));

        Assert.NotEqual(id, telMee.NetID);
        Vector3[] places = Markers.Select(m => m.transform.position).ToArray();
        // The markers sit 4 apart on the x axis, the first at -2 and the second at 2, and each
        // faces the target across the floor.
        Near(new Vector3(-2, 0, 0), places[0]);
        Near(new Vector3(2, 0, 0), places[1]);
        foreach (NetClient marker in Markers)
        {
            Near(Flat(telMee.target.position - marker.transform.position), marker.transform.forward);
        }

        // 41 and 42 name no owner or avatar, yet the test expects the message back at the peer,
        // passed on as it was sent.
        PeerSend(TelMee.NetMessage.SetAnimator, w => { w.Put(41); w.Put(42); });
        // Each GetInt moves the reader on, so the pair reads the first and then the second int of
        // the body.
        Assert.True(RunUntil(() => Received(TelMee.NetMessage.SetAnimator).Any(r => r.GetInt() == 41 && r.GetInt() == 42)));
    }

    [Fact]
    public void JoinedPlayerSpawnsWithLabelAndGetsTheAvatarsAlreadyThere()
    {
        // The saved name, icon 2 and model 0 decide the own avatar's prefab, label text and sprite
        // checked below.
        PlayerPrefs.SetString("UserName", "Alice");
        PlayerPrefs.SetInt("IconID", 2);
        PlayerPrefs.SetInt("ModelID", 0);
        BuildScene();
        telMee.CreateRoom();
        int id = PeerConnects();
        PeerSend(TelMee.NetMessage.RequestSpawn, w => { w.Put(id); w.Put(1); w.Put("Bob"); w.Put(3); });
        Assert.True(RunUntil(() => Received(TelMee.NetMessage.Spawn).Any()));
        telMee.JoinRoom();
        Assert.True(RunUntil(() => OwnAvatar != null && OwnAvatar.GetComponent<NavMeshAgent>() != null));

        NetIdentity avatar = OwnAvatar;
        Assert.Equal("Avatar0(Clone)", avatar.name);
        Near(Vector3.one * 0.6f, avatar.transform.localScale);
        Assert.NotNull(avatar.GetComponent<ClientLogic>());
        Assert.NotNull(avatar.GetComponent<NetTransform>());
        IconLogic label = avatar.GetComponentInChildren<IconLogic>();
        Assert.Equal("Alice", label.avatarName.text);
        // The label's sprite must be the very object shown on icon button 2, not merely an equal
        // one.
        Assert.Same(telMee.AvatarIconButtons[2].GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite, label.avatarIcon.sprite);
        // The label faces away from the target, the opposite of the markers.
        Near(-Flat(telMee.target.position - label.transform.position), label.transform.forward);

        // Bob's avatar was spawned before this player joined.
        NetIdentity earlier = Live<NetIdentity>().Single(ni => ni.OwnerNetID == id);
        Assert.Equal("Avatar1(Clone)", earlier.name);
        // The peer's avatar carries no ClientLogic.
        Assert.Null(earlier.GetComponent<ClientLogic>());
        Assert.Equal("Bob", earlier.GetComponentInChildren<IconLogic>().avatarName.text);
        Assert.Same(telMee.AvatarIconButtons[3].GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite, earlier.GetComponentInChildren<IconLogic>().avatarIcon.sprite);
    }

    [Fact]
    public void ClickWalksTheOwnAvatarThereWithItsSpeedCapped()
    {
        CreateAndJoin();
        Transform avatar = OwnAvatar.transform;
        Animator animator = avatar.GetComponent<Animator>();
        float fastest = 0;

        // The main camera maps the screen point (3, 4) to the floor point (3, 0, 4), which is 5
        // units from the origin.
        Host.PressMouse(3, 4);
        Assert.True(RunUntil(() =>
        {
            fastest = System.Math.Max(fastest, animator.GetFloat(Animator.StringToHash("Speed_f")));
            return (avatar.position - new Vector3(3, 0, 4)).magnitude < 0.01f;
        }));
        // A further 0.1 s gives the speed time to drop to 0 after arrival.
        Run(0.1);

        // The highest Speed_f seen over the whole walk must be exactly 0.49, the cap.
        Assert.Equal(0.49f, fastest);
        Assert.Equal(0, animator.GetFloat(Animator.StringToHash("Speed_f")));
    }

    [Fact]
    public void PositionsAndAnimatorsPassThroughTheHost()
    {
        CreateAndJoin();
        int id = PeerConnects();
        // The values come right behind the Spawn, so they reach the avatar before its first frame.
        PeerSend(TelMee.NetMessage.RequestSpawn, w => { w.Put(id); w.Put(1); w.Put("Peer"); w.Put(1); });
        // The object id is the own avatar's plus one, which the test expects the peer's new avatar
        // to get. The body is Speed_f 0.25, Grounded true and Animation_int 7.
        PeerSend(TelMee.NetMessage.SetAnimator, w => { w.Put(id); w.Put(OwnAvatar.NetObjectID + 1); w.Put(0.25f); w.Put(true); w.Put(7); });
        int Shown(NetIdentity avatar) => avatar.GetComponent<Animator>().GetInteger(Animator.StringToHash("Animation_int"));
        Assert.True(RunUntil(() => Live<NetIdentity>().Any(ni => ni.OwnerNetID == id && Shown(ni) == 7)));
        NetIdentity peerAvatar = Live<NetIdentity>().Single(ni => ni.OwnerNetID == id);
        Animator animator = peerAvatar.GetComponent<Animator>();
        Assert.Equal(0.25f, animator.GetFloat(Animator.StringToHash("Speed_f")));
        Assert.True(animator.GetBool(Animator.StringToHash("Grounded")));

        Host.PressMouse(1, 1);
        // After the click, the scene must send the peer its own avatar's SetPosition, then a
        // SetAnimator with Speed_f 0.49.
        Assert.True(RunUntil(() => Received(TelMee.NetMessage.SetPosition).Any(r => r.GetInt() == telMee.NetID && r.GetInt() == OwnAvatar.NetObjectID)));
        Assert.True(RunUntil(() => Received(TelMee.NetMessage.SetAnimator).Any(r => r.GetInt() == telMee.NetID && r.GetInt() == OwnAvatar.NetObjectID && r.GetFloat() == 0.49f)));

        PeerSetsPosition(peerAvatar, new float[] { 5, 0, 6 }, new float[] { 0, 1, 0, 0 });
        // Waits for the exact x before the looser Near check.
        Assert.True(RunUntil(() => peerAvatar.transform.position.x == 5));
        Near(new Vector3(5, 0, 6), peerAvatar.transform.position);
        // The rotation array is read as x, y, z, w.
        Assert.Equal(new Quaternion(0, 1, 0, 0), peerAvatar.transform.localRotation);
    }

    [Fact]
    public void PartsWaitForTheConnectionAndAWebCamWithoutVideoSendsBlankFrames()
    {
        BuildScene();
        // Built before any room exists: the prop with object id 99 and the NetVideo must wait for
        // a connection without failing, and the webcam has no video player.
        GameObject prop = Object.Instantiate(telMee.clientPrefabs[0]);
        prop.AddComponent<NetIdentity>().NetObjectID = 99;
        prop.AddComponent<NetAnimator>();
        prop.SetActive(true);
        GameObject video = new GameObject("Video");
        video.AddComponent<NetVideo>();
        telMee.webCam.vp = null;
        Run(0.3);
        Object.Destroy(video);

        telMee.CreateRoom();
        ConnectPeer();
        telMee.JoinRoom();
        telMee.panelLogic.ToggleVideoSending();
        // Owner 0 is the prop's unset OwnerNetID; its animator is expected to go out once the room
        // is connected.
        Assert.True(RunUntil(() => Received(TelMee.NetMessage.SetAnimator).Any(r => r.GetInt() == 0 && r.GetInt() == 99)));
        // With no video player, the first board must show frames of the webcam's own width.
        Assert.True(RunUntil(() => telMee.boardTexs[0].width == telMee.webCam.WCWidth));
        // log holds what the frame loop caught, so any exception during the waits fails here.
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void LeavingRemovesMarkersAndAvatars()
    {
        BuildScene();
        telMee.CreateRoom();
        int id = PeerConnects();
        telMee.JoinRoom();
        Assert.True(RunUntil(() => OwnAvatar != null && Markers.Length == 2));
        NetIdentity peerAvatar = PeerJoins(id);
        // The scene joined after the peer connected, so its marker is the second.
        NetClient ownMarker = Markers[1];

        peer.DisconnectAll();
        Assert.True(RunUntil(() => Markers.Length == 1));
        Assert.Same(ownMarker, Markers[0]);
        // The remaining marker moves to the first place, at x = -2.
        Near(new Vector3(-2, 0, 0), ownMarker.transform.position);
        Assert.DoesNotContain(peerAvatar, Live<NetIdentity>());

        telMee.ExitRoom();
        Assert.Null(telMee.Server);
        Assert.False(telMee.IsServer);
        Assert.Empty(Markers);
        Assert.Empty(Live<NetIdentity>());
        Assert.True(telMee.panelLogic.uiStartPanel.activeSelf);
        Assert.False(telMee.panelLogic.uiExitPanel.activeSelf);
    }

    [Fact]
    public void RoomRulesHold()
    {
        BuildScene();
        telMee.CreateRoom();
        // Any key but the default SomeConnectionKey is expected to be refused.
        ConnectPeer("WrongKey");
        DisconnectReason? refused = null;
        // Registered after connecting, yet nothing is missed, because the listener's events fire
        // only in PollEvents inside RunUntil.
        peerListener.PeerDisconnectedEvent += (server, info) => refused = info.Reason;
        Assert.True(RunUntil(() => refused != null));
        Assert.Equal(DisconnectReason.ConnectionRejected, refused);
        Assert.Empty(Markers);
        peer.Stop();

        telMee.JoinRoom();
        Assert.True(RunUntil(() => OwnAvatar != null && OwnAvatar.GetComponent<NavMeshAgent>() != null));
        // A fresh peer connects with the right key and spawns an avatar.
        NetIdentity peerAvatar = PeerJoins(PeerConnects());
        int avatars = Live<NetIdentity>().Count();

        // A Spawn whose prefab id is out of range is skipped, and what comes after it is still handled.
        PeerSend(TelMee.NetMessage.RequestSpawn, w => { w.Put(peerAvatar.OwnerNetID); w.Put(2); w.Put("Peer"); w.Put(1); });
        PeerSetsPosition(peerAvatar, new float[] { 1, 0, 1 }, new float[] { 0, 0, 0, 1 });
        // Reaching x = 1 shows that the message after the bad Spawn was still handled.
        Assert.True(RunUntil(() => peerAvatar.transform.position.x == 1, 0.5));
        Assert.Equal(avatars, Live<NetIdentity>().Count());

        // Too short arrays and updates about the scene's own avatar change nothing.
        PeerSetsPosition(peerAvatar, new float[] { 5, 0, 6 }, new float[] { 0, 0, 1 });
        PeerSetsPosition(OwnAvatar, new float[] { 5, 0, 6 }, new float[] { 0, 0, 0, 1 });
        PeerSend(TelMee.NetMessage.SetAnimator, w => { w.Put(telMee.NetID); w.Put(OwnAvatar.NetObjectID); w.Put(0.25f); w.Put(true); w.Put(7); });
        Run(0.3);
        // The 3-value rotation left the whole SetPosition unapplied, so the position stays at (1,
        // 0, 1).
        Near(new Vector3(1, 0, 1), peerAvatar.transform.position);
        Near(Vector3.zero, OwnAvatar.transform.position);
        Assert.Equal(0, OwnAvatar.GetComponent<Animator>().GetInteger(Animator.StringToHash("Animation_int")));
    }
}
