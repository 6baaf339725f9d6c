/*
 * Runs one scene as a room host, a joining client or both over LiteNetLib on port 7777, and
 * mirrors each participant as an avatar with a name label, a webcam board and voice. The host side
 * gives each connecting peer an ID and turns spawn requests into numbered Spawn broadcasts. It
 * keeps a record of those spawns for late joiners and rebroadcasts position, animation, video and
 * voice packets to every peer. The client side requests its spawn after SetNetID, builds avatars
 * on Spawn and applies incoming state only to objects it does not own. Network events fire only
 * while Update polls, which starts in CreateRoom or JoinRoom and stops in ExitRoom.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LiteNetLib;
using LiteNetLib.Utils;
using NWNetwork;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TelMee : MonoBehaviour
{
    public WebCam webCam;
    public VoiceChat voiceChat;

    /// <summary>
    /// Each packet begins with one of these as an int, so a member's position is its wire value and
    /// both ends must share the same order.
    /// </summary>
    public enum NetMessage
    {
        SetNetID,
        RequestSpawn,
        Spawn,
        SetPosition,
        SetAnimator,
        VideoFrame,
        Voice
    }

    /// <summary>
    /// Awake replaces each board material's main texture with a fresh 128x128 texture stored at the
    /// same index in boardTexs, which VideoStreamManager then fills with incoming frames.
    /// </summary>
    public Material[] boards;
    public GameObject[] videoPreviews;
    public Texture2D[] boardTexs;

    public GameObject[] clientPrefabs;

    public GameObject avatarIconPrefab;


    /// <summary>
    /// Host and client use separate listeners, so each side's events reach its own handlers even
    /// when one instance does both.
    /// </summary>
    EventBasedNetListener serverListener = new EventBasedNetListener();
    EventBasedNetListener clientListener = new EventBasedNetListener();

    NetManager serverManager;
    NetManager clientManager;
    /// <summary>
    /// The peer for the host, set once the client connection completes and cleared in ExitRoom.
    /// </summary>
    NetPeer server;
    public int timeOut = 1000;

    public Transform target;

    /// <summary>
    /// Set in Awake; VideoStreamManager and the voice callback reach this component through it.
    /// </summary>
    public static TelMee instance;

    /// <summary>
    /// Stays -1 until SetNetID arrives; it is compared with OwnerNetID to choose the local avatar
    /// and to ignore updates for objects this client owns.
    /// </summary>
    int ownNetID = -1;
    public bool IsServer { get { return serverManager != null; } }

    public NetManager ServerManager { get { return serverManager; } set { serverManager = value; } }
    public NetPeer Server { get { return server; } }
    public int NetID { get { return ownNetID; } set { ownNetID = value; } }

    public ClientLogic localClient;

    public PanelLogic panelLogic;

    /// <summary>
    /// Scene objects numbered from 0 in Awake; SetPosition and SetAnimator look here when no
    /// spawned avatar has the ID.
    /// </summary>
    public List<NetIdentity> preSpawnedObjects = new List<NetIdentity>();
    List<NetIdentity> spawnedObjects = new List<NetIdentity>();
    // The server's own record of each spawn, kept whether or not this instance also joined the room.
    List<NetIdentity> serverSpawnedObjects = new List<NetIdentity>();
    List<Transform> avatarIconButtons = new List<Transform>();
    int userModelPrefabID;
    int userAvatarIconID;

    /// <summary>
    /// Host-side marker object and NetClient for each connected peer, created on connect and
    /// destroyed on disconnect or exit.
    /// </summary>
    Dictionary<NetPeer, KeyValuePair<GameObject, NetClient>> connectedClients = new Dictionary<NetPeer, KeyValuePair<GameObject, NetClient>>();

    internal List<UnityEngine.UI.GraphicRaycaster> grRaycaster = new List<UnityEngine.UI.GraphicRaycaster>();

    public List<Transform> AvatarIconButtons { get { return avatarIconButtons; } }

    private void Awake()
    {
        // VideoStreamManager.Awake reads boardTexs through instance, so this Awake must run first.
        instance = this;

        webCam.enabled = false;

        panelLogic.uiStartPanel.gameObject.SetActive(true);
        panelLogic.uiExitPanel.gameObject.SetActive(false);

        // Only direct children whose name contains the marker are collected, and their order here
        // is the icon ID that SelectAvatar indexes.
        foreach (Transform child in panelLogic.userNamePanel)
        {
            if (child.name.Contains("AvatarIcon"))
            {
                avatarIconButtons.Add(child);
            }
        }

        boardTexs = new Texture2D[boards.Length];

        for (int i = 0; i < boards.Length; i++)
        {
            var board = boards[i];
            var tex = new Texture2D(128, 128, TextureFormat.RGBA32, false);
            board.mainTexture = tex;
            boardTexs[i] = tex;
        }

        serverListener.ConnectionRequestEvent += Listener_ConnectionRequestEvent;
        serverListener.PeerConnectedEvent += Listener_PeerConnectedEvent;
        serverListener.PeerDisconnectedEvent += Listener_PeerDisconnectedEvent;
        serverListener.NetworkReceiveEvent += ServerListener_NetworkReceiveEvent;

        clientListener.NetworkReceiveEvent += ClientListener_NetworkReceiveEvent;
        clientListener.PeerConnectedEvent += ConnectedToServerEvent;

        voiceChat.voiceInCallback = VoiceInCallback;

        // Temporary object id assignment
        foreach (var id in preSpawnedObjects)
        {
            // With two pre-spawned objects they get IDs 0 and 1 and the counter ends at 2, the
            // first ID the host hands out.
            id.NetObjectID = netObjectIdentityCounter;
            netObjectIdentityCounter++;
        }
    }

    void Start()
    {
        panelLogic.ipConnect.text = PlayerPrefs.GetString("Host", "127.0.0.1");

        userModelPrefabID = PlayerPrefs.GetInt("ModelID", 0);
        SetUserModel(userModelPrefabID);

        userAvatarIconID = PlayerPrefs.GetInt("IconID", 0);
        SelectAvatar(userAvatarIconID);
       
        panelLogic.userName.text = PlayerPrefs.GetString("UserName", "Telmee");

        // Keeps Update, and with it event polling, off until a room is created or joined.
        enabled = false;

        panelLogic.ipAdress.text = NWSocket.GetLocalIPAddress();

    }

    int netTrafficSinceLast;
    float timeLastStats;
    float lastSnap;
    public float fps = 10f;

    void Update()
    {
        // A click on a UI button is left to the button; a click with nothing selected is raycast
        // into the scene and sends the local avatar to the hit point.
        if (Input.GetMouseButtonDown(0))
        {
            var go = EventSystem.current.currentSelectedGameObject;

            if (go != null) 
            {
                var btnComp = go.GetComponent<UnityEngine.UI.Button>();
                if (btnComp != null)
                {
                    return;
                }
            }
            else
            {
                RaycastHit hit;
                if (localClient != null && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
                {
                    localClient.Goto(hit.point);
                }
            }
        }

        if (serverManager != null)
        {
            // LiteNetLib raises listener events inside PollEvents, so every handler below runs
            // here on the main thread.
            serverManager.PollEvents();
        }

        if (clientManager != null)
        {
            clientManager.PollEvents();
        }
    }

    #region Cliensts

    public float clientDistance = 2f;

    /// <summary>
    /// Places host markers in two columns facing the target horizontally; with clientDistance 2,
    /// entries 0 to 3 land at (-2,0,0), (2,0,0), (-2,0,2) and (2,0,2), in the dictionary's
    /// enumeration order.
    /// </summary>
    public void RelayoutClients()
    {
        int clientID = 0;
        foreach (KeyValuePair<NetPeer, KeyValuePair<GameObject, NetClient>> pair in connectedClients)
        {
            Vector3 pos = new Vector3(clientID % 2 == 0 ? -1 : 1, 0, clientID / 2) * clientDistance;
            pair.Value.Key.transform.position = pos;

            Vector3 targetDir = target.position - pos;
            targetDir.y = 0;

            pair.Value.Key.transform.forward = targetDir;

            clientID++;
        }
    }

    /// <summary>
    /// Voice packets carry type, sender ID, sample count and a length-prefixed byte array; the host
    /// relays them to all peers, and receivers drop their own.
    /// </summary>
    void VoiceInCallback(byte[] data, int samples)
    {
        NetDataWriter d = new NetDataWriter();
        d.Put((int)NetMessage.Voice);
        d.Put(instance.NetID);
        d.Put(samples);
        d.PutBytesWithLength(data);
        instance.Server.Send(d, DeliveryMethod.ReliableOrdered);

    }

    #endregion

    #region Setup

    /// <summary>
    /// Steps wrap at either end instead of taking a modulo: with three prefabs, 0 with change -1
    /// becomes 2 and 2 with change +1 becomes 0.
    /// </summary>
    public void SetNextModel(int change)
    {
        userModelPrefabID += change;
        if (userModelPrefabID < 0)
        {
            userModelPrefabID = clientPrefabs.Length - 1;
        }
        if (userModelPrefabID >= clientPrefabs.Length)
        {
            userModelPrefabID = 0;
        }
        SetUserModel(userModelPrefabID);
        PlayerPrefs.SetInt("ModelID", userModelPrefabID);
        PlayerPrefs.Save();
    }

    UnityEngine.UI.Image lastButton;
    /// <summary>
    /// id must index avatarIconButtons; the previous highlight returns to white before the new one
    /// is coloured and saved.
    /// </summary>
    public void SelectAvatar(int id)
    {
        if (lastButton != null)
        {
            lastButton.color = Color.white;
        }
        var avatarImage = avatarIconButtons[id].GetComponent<UnityEngine.UI.Image>();
        avatarImage.color = panelLogic.buttonActiveColor;
        lastButton = avatarImage;
        userAvatarIconID = id;
        PlayerPrefs.SetInt("IconID", userAvatarIconID);
        PlayerPrefs.Save();
    }

    public void IPChanged()
    {
        PlayerPrefs.SetString("Host", panelLogic.ipConnect.text);
        PlayerPrefs.Save();
    }

    public void UserNameChanged()
    {
        PlayerPrefs.SetString("UserName", panelLogic.userName.text);
        PlayerPrefs.Save();
    }
    #endregion

    #region ModelUiSetup
    public void SetUserModel(int prefabID)
    {
        // Out-of-range IDs leave the current preview unchanged.
        if (prefabID < 0 || prefabID >= clientPrefabs.Length) return;
        
        // Removes the previous preview model, found through its Animator, before placing the new
        // one.
        Animator curr = panelLogic.uiModelAttach.GetComponentInChildren<Animator>();
        if (curr != null)
        {
            Destroy(curr.gameObject);
        }

        GameObject go = Instantiate(clientPrefabs[prefabID]);
        go.transform.parent = panelLogic.uiModelAttach;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;

        // Moves the model's direct children onto the attach point's layer.
        foreach (Transform child in go.transform)
        {
            child.gameObject.layer = panelLogic.uiModelAttach.gameObject.layer;
        }
    }
    #endregion

    #region Roomcontrol

    /// <summary>
    /// Starting the server sets serverManager, which is what IsServer tests; timeOut is passed as
    /// the disconnect timeout in milliseconds.
    /// </summary>
    public void CreateRoom()
    {
        serverManager = new NetManager(serverListener);
        serverManager.AutoRecycle = true;
        serverManager.DisconnectTimeout = timeOut;
        serverManager.Start(7777);
        enabled = true;

        panelLogic.uiStartPanel.SetActive(false);
        panelLogic.uiExitPanel.SetActive(true);
    }

    public void JoinRoom()
    {
        clientManager = new NetManager(clientListener);
        clientManager.AutoRecycle = true;
        clientManager.DisconnectTimeout = timeOut;
        clientManager.Start();
        // The key must match the one the host accepts in Listener_ConnectionRequestEvent, or the
        // request is rejected.
        clientManager.Connect(panelLogic.ipConnect.text, 7777, "SomeConnectionKey");
        enabled = true;
        webCam.enabled = true;

        panelLogic.uiStartPanel.SetActive(false);
        panelLogic.uiExitPanel.SetActive(true);
    }

    /// <summary>
    /// Stops both network sides before destroying avatars and host markers, so no further events
    /// can rebuild them during teardown.
    /// </summary>
    public void ExitRoom()
    {
        enabled = false;

        webCam.enabled = false;

        panelLogic.uiStartPanel.SetActive(true);
        panelLogic.uiExitPanel.SetActive(false);

        if (clientManager != null)
        {
            clientManager.Stop();
            clientManager = null;
        }

        if (serverManager != null)
        {
            serverManager.DisconnectAll();
            serverManager.Stop();
            serverManager = null;
        }

        foreach (var item in spawnedObjects)
        {
            Destroy(item.gameObject);
        }

        spawnedObjects.Clear();

        foreach (var item in connectedClients)
        {
            Destroy(item.Value.Key);
        }

        connectedClients.Clear();
        serverSpawnedObjects.Clear();

        // Later host IDs start after the pre-spawned ones again, matching the numbering from
        // Awake.
        netObjectIdentityCounter = preSpawnedObjects.Count;
        server = null;
        ownNetID = 0;
    }

    #endregion

    #region Network Events
    int netObjectIdentityCounter = 0;

    void Listener_ConnectionRequestEvent(ConnectionRequest request)
    {
        // Accepts up to 30 connected peers; beyond that, or with a different key, the request is
        // refused.
        if (serverManager.ConnectedPeersCount < 30)
            request.AcceptIfKey("SomeConnectionKey");
        else
            request.Reject();
    }

    /// <summary>
    /// A reconnecting peer already in connectedClients keeps its marker instead of getting a second
    /// one.
    /// </summary>
    void Listener_PeerConnectedEvent(NetPeer peer)
    {
        NetClient network = null;

        KeyValuePair<GameObject, NetClient> pair;

        if (!connectedClients.TryGetValue(peer, out pair))
        {
            GameObject go = new GameObject(peer.ToString());
            network = go.AddComponent<NetClient>();
            network.Init(peer.Id);

            connectedClients[peer] = new KeyValuePair<GameObject, NetClient>(go, network);
            RelayoutClients();

        }
        else
        {
            network = pair.Value;
        }

        Debug.Log(string.Format("We got connection: {0}", peer)); // Show peer ip

        NetDataWriter writer = new NetDataWriter();

        // The peer's LiteNetLib ID becomes its NetID, and the client answers with RequestSpawn.
        writer.Put((int)NetMessage.SetNetID);
        writer.Put(peer.Id);
        peer.Send(writer, DeliveryMethod.ReliableOrdered);

        // Replays every recorded spawn to this peer only, so late joiners build existing avatars;
        // the writer is reset between messages.
        for (int i = 0; i < serverSpawnedObjects.Count; i++)
        {
            writer.Reset();

            var networkID = serverSpawnedObjects[i];

            writer.Put((int)NetMessage.Spawn);
            writer.Put(networkID.OwnerNetID);
            writer.Put(networkID.PrefabID);
            writer.Put(networkID.NetObjectID);

            IconLogic avatarIcon = networkID.GetComponentInChildren<IconLogic>();
            writer.Put(avatarIcon.Username);
            writer.Put(avatarIcon.AvatarID);

            peer.Send(writer, DeliveryMethod.ReliableOrdered);
        }
    }

    private void ConnectedToServerEvent(NetPeer peer)
    {
        server = peer;

        Debug.Log("Connected To Server: " + server);
    }

    private void Listener_PeerDisconnectedEvent(NetPeer peer, DisconnectInfo disconnectInfo)
    {
        Debug.Log("Peer disconnected : " + disconnectInfo.Reason);

        KeyValuePair<GameObject, NetClient> pair;

        if (connectedClients.TryGetValue(peer, out pair))
        {
            Destroy(pair.Key);
            connectedClients.Remove(peer);
            // Drops this peer's records and avatars so late joiners are not sent them and the
            // scene no longer shows them.
            serverSpawnedObjects.RemoveAll(ni => ni.OwnerNetID == peer.Id);
            var toRemove = spawnedObjects.FindAll(ni => ni.OwnerNetID == peer.Id);
            foreach (var item in toRemove)
            {
                spawnedObjects.Remove(item);
                Destroy(item.gameObject);
            }
            RelayoutClients();
        }
        else
        {
            Debug.LogWarning("No client instance found for this peer");
        }
    }

    private void ClientListener_NetworkReceiveEvent(NetPeer peer, NetPacketReader dataReader, byte channelNumber, DeliveryMethod deliveryMethod)
    {
        NetMessage messageType = (NetMessage)dataReader.GetInt();

        switch (messageType)
        {

            // The host's reply to this RequestSpawn comes back as a Spawn broadcast that includes
            // this client.
            case NetMessage.SetNetID:
                int newNetID = dataReader.GetInt();
                Debug.Log("Received NetID from Server : " + newNetID + ".");
                ownNetID = newNetID;

                //Request spawn
                NetDataWriter writer = new NetDataWriter();
                writer.Put((int)NetMessage.RequestSpawn);
                writer.Put(newNetID);
                writer.Put(userModelPrefabID);
                writer.Put(panelLogic.userName.text);
                writer.Put(userAvatarIconID);
                peer.Send(writer, DeliveryMethod.ReliableOrdered);
                break;

            case NetMessage.Spawn:
                int owningClient = dataReader.GetInt();
                int newPrefab = dataReader.GetInt();
                int netObjectID = dataReader.GetInt();

                string username = dataReader.GetString();
                int avatarIconID = dataReader.GetInt();

                Debug.Log("Spawn : Prefab ID : " + newPrefab + ". Owning Client " + owningClient + ".");

                // Invalid prefab IDs are skipped, so no avatar or identity is created for that
                // object.
                if (newPrefab < 0 || newPrefab >= clientPrefabs.Length)
                {
                    Debug.LogWarning("Spawn : Prefab ID " + newPrefab + " out of range");
                    break;
                }

                GameObject newModel = Instantiate(clientPrefabs[newPrefab]);
                var netIdentity = newModel.AddComponent<NetIdentity>();
                var netAnimator = newModel.AddComponent<NetAnimator>();

                newModel.transform.localScale = Vector3.one * (newPrefab == 0 ? 0.6f : 0.5f);

                netIdentity.OwnerNetID = owningClient;
                netIdentity.NetObjectID = netObjectID;
                netIdentity.PrefabID = newPrefab;

                // The avatar whose owner is this client gets ClientLogic and becomes localClient,
                // the target of click movement.
                if (owningClient == ownNetID)
                {
                    localClient = newModel.AddComponent<ClientLogic>();
                }

                spawnedObjects.Add(netIdentity);

                var avatarIconGO = Instantiate(avatarIconPrefab);
                avatarIconGO.transform.parent = newModel.transform;
                avatarIconGO.transform.localPosition = new Vector3(0f, 3f, 0f);
                var avatarIcon = avatarIconGO.GetComponent<IconLogic>();
                avatarIcon.AvatarID = avatarIconID;
                avatarIcon.target = target;
                avatarIcon.Username = username;

                break;
            case NetMessage.SetPosition:

                // Layout: sender NetID, target object ID, three position floats and four rotation
                // floats; the sender ID is read only to reach the object ID.
                int ignoreNetID = dataReader.GetInt();
                int targetNetObjectID = dataReader.GetInt();

                float[] pos = dataReader.GetFloatArray();
                float[] rot = dataReader.GetFloatArray();

                // Spawned avatars are searched first, then the pre-spawned scene objects.
                var foundComponent = spawnedObjects.Find(ni => ni.NetObjectID == targetNetObjectID);
                if (foundComponent == null)
                {
                    foundComponent = preSpawnedObjects.Find(ni => ni.NetObjectID == targetNetObjectID);
                }

                // Packets with too few components are dropped before any transform is touched.
                if (pos == null || pos.Length < 3 || rot == null || rot.Length < 4)
                {
                    break;
                }

                // The host echoes updates back to their sender, so objects this client owns are
                // skipped and keep their local movement.
                if (foundComponent != null && foundComponent.OwnerNetID != ownNetID)
                {
                    foundComponent.transform.position = new Vector3(pos[0], pos[1], pos[2]);
                    foundComponent.transform.localRotation = new Quaternion(rot[0], rot[1], rot[2], rot[3]);
                }

                break;

            case NetMessage.SetAnimator:
                int ignoreNetID2 = dataReader.GetInt();
                int targetNetObjectID2 = dataReader.GetInt();

                var foundComponent2 = spawnedObjects.Find(ni => ni.NetObjectID == targetNetObjectID2);
                if (foundComponent2 == null)
                {
                    foundComponent2 = preSpawnedObjects.Find(ni => ni.NetObjectID == targetNetObjectID2);
                }

                if (foundComponent2 != null && foundComponent2.OwnerNetID != ownNetID)
                {
                    var animator = foundComponent2.GetComponent<NetAnimator>();
                    if (animator != null)
                    {
                        // The remaining packet bytes after the two IDs are read by the avatar's
                        // NetAnimator.
                        animator.SetAnimatorParams(dataReader);
                    }
                }

                break;

            case NetMessage.VideoFrame:
                {
                    int senderNetID = dataReader.GetInt();

                    int imageWidth = dataReader.GetInt();
                    int imageHeight = dataReader.GetInt();
                    
                    var imageData = dataReader.GetBytesWithLength();

                    // Frames go by sender ID to VideoStreamManager, which picks the board.
                    VideoStreamManager.instance.UpdateVideoFrame(senderNetID, imageWidth, imageHeight, imageData);
                }
                break;

            case NetMessage.Voice:

                int senderNetID2 = dataReader.GetInt();

                // The host echoes voice to its sender as well, so a client's own voice is not
                // played back.
                if(senderNetID2 != ownNetID)
                {
                    int samples = dataReader.GetInt();

                    var voiceData = dataReader.GetBytesWithLength();
                    
                    voiceChat.VoiceOut (0, voiceData, samples);
                }

                break;

            default:
                Debug.Log("Error. MsgID : " + messageType + " unknown");
                break;
        }
    }

    private void ServerListener_NetworkReceiveEvent(NetPeer peer, NetPacketReader dataReader, byte channelNumber, DeliveryMethod deliveryMethod)
    {

        NetMessage messageType = (NetMessage)dataReader.GetInt();

        switch (messageType)
        {
            // Payload matches what the client writes for SetNetID: owner, prefab, username and
            // icon ID.
            case NetMessage.RequestSpawn:
                int owningClient = dataReader.GetInt();
                int newPrefab = dataReader.GetInt();

                string newUsername = dataReader.GetString();
                int newAvatarIconID = dataReader.GetInt();

                Debug.Log("RequestSpawn : Prefab ID : " + newPrefab + " from Client " + owningClient + ".");

                NetDataWriter writer = new NetDataWriter();
                writer.Put((int)NetMessage.Spawn);
                writer.Put(owningClient);
                writer.Put(newPrefab);
                writer.Put(netObjectIdentityCounter);
                writer.Put(newUsername);
                writer.Put(newAvatarIconID);

                // The record is the label above the sender's marker, so it goes with the marker.
                var record = Instantiate(avatarIconPrefab);
                // Uses the requesting peer's marker from connectedClients.
                record.transform.parent = connectedClients[peer].Key.transform;
                record.transform.localPosition = new Vector3(0f, 3f, 0f);
                var recordIdentity = record.AddComponent<NetIdentity>();
                recordIdentity.OwnerNetID = owningClient;
                recordIdentity.PrefabID = newPrefab;
                recordIdentity.NetObjectID = netObjectIdentityCounter;
                var recordIcon = record.GetComponent<IconLogic>();
                recordIcon.AvatarID = newAvatarIconID;
                recordIcon.target = target;
                recordIcon.Username = newUsername;
                serverSpawnedObjects.Add(recordIdentity);
                // The counter is advanced only after both the broadcast and the record have taken
                // the same ID.
                netObjectIdentityCounter++;

                // The broadcast includes the requester, whose Spawn handler recognises its own
                // avatar by owner ID.
                serverManager.SendToAll(writer, DeliveryMethod.ReliableOrdered);
                break;

            case NetMessage.SetPosition:

                // Rebuilds the message from the received bytes and relays it to all peers, sender
                // included, without reading its contents.
                NetDataWriter data = NetDataWriter.FromBytes(
                    dataReader.RawData,
                    dataReader.UserDataOffset,
                    dataReader.UserDataSize
                );

                // Position and animator updates are relayed unreliably, so a lost packet is simply
                // replaced by the next one.
                serverManager.SendToAll(data, DeliveryMethod.Unreliable);

                break;

            case NetMessage.SetAnimator:

                NetDataWriter data2 = NetDataWriter.FromBytes(
                   dataReader.RawData,
                   dataReader.UserDataOffset,
                   dataReader.UserDataSize
               );

                serverManager.SendToAll(data2, DeliveryMethod.Unreliable);

                break;
            case NetMessage.VideoFrame:

                NetDataWriter data3 = NetDataWriter.FromBytes(
                   dataReader.RawData,
                   dataReader.UserDataOffset,
                   dataReader.UserDataSize
               );

                // Video and voice are relayed with the same delivery method the sender used.
                serverManager.SendToAll(data3, deliveryMethod);
                break;

            case NetMessage.Voice:

                NetDataWriter data4 = NetDataWriter.FromBytes(
                  dataReader.RawData,
                  dataReader.UserDataOffset,
                  dataReader.UserDataSize
              );

                serverManager.SendToAll(data4, deliveryMethod);

                break;

            default:
                Debug.Log("Error. MsgID : " + messageType + " unknown");
                break;
        }

    }

    #endregion
}
