// The host's part of the start: builds, in code, the scene that the scripts expect, with blank
// placeholders for the art. Objects are built inactive, their fields set, then set active in order.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

public static class Scene
{
    /// <summary>
    /// Only a root is made inactive. A child stays active in itself but is inactive in the
    /// hierarchy under that root, so no component wakes until the root is activated, which lets
    /// fields be set first.
    /// </summary>
    static GameObject Make(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        if (parent == null) go.SetActive(false);
        return go;
    }

    /// <summary>
    /// A new child object holding one new component, which is returned.
    /// </summary>
    static T Add<T>(string name, Transform parent) where T : Component, new()
    {
        return Make(name, parent).AddComponent<T>();
    }

    /// <summary>Builds the room scene and returns its TelMee.</summary>
    public static TelMee Build()
    {
        // Collects the roots in the order they will be activated at the end.
        var roots = new List<GameObject>();

        GameObject camera = Make("Main Camera");
        // The camera stands 10 above the origin and the target 10 along z.
        camera.transform.position = new Vector3(0, 10, 0);
        camera.AddComponent<Camera>();
        GameObject eventSystem = Make("EventSystem");
        eventSystem.AddComponent<EventSystem>();
        GameObject target = Make("Target");
        target.transform.position = new Vector3(0, 0, 10);
        roots.AddRange(new[] { camera, eventSystem, target });

        GameObject canvas = Make("Canvas");
        // The panel's fields are filled while its root is inactive, so its Awake and OnEnable see
        // them all.
        PanelLogic panel = canvas.AddComponent<PanelLogic>();
        panel.ipAdress = Add<Text>("IPAdress", canvas.transform);
        panel.uiStartPanel = Make("StartPanel", canvas.transform);
        panel.uiExitPanel = Make("ExitPanel", canvas.transform);
        panel.ipConnect = Add<TMP_InputField>("IPConnect", panel.uiStartPanel.transform);
        panel.userName = Add<TMP_InputField>("UserName", panel.uiStartPanel.transform);
        panel.uiModelAttach = Make("ModelAttach", panel.uiStartPanel.transform).transform;
        panel.userNamePanel = Make("UserNamePanel", panel.uiStartPanel.transform).transform;
        // Four avatar icons under the user name panel, each with a child Image named Icon whose
        // sprite is named Avatar0 to Avatar3.
        for (int i = 0; i < 4; i++)
        {
            Image button = Add<Image>("AvatarIcon" + i, panel.userNamePanel);
            Add<Image>("Icon", button.transform).sprite = new Sprite { name = "Avatar" + i };
        }
        panel.webCamToggle = Add<Button>("WebCamToggle", panel.uiExitPanel.transform);
        panel.microphoneToggle = Add<Button>("MicrophoneToggle", panel.uiExitPanel.transform);
        panel.signToggle = Add<Button>("SignToggle", panel.uiExitPanel.transform);
        // Each of the three toggle buttons also gets an Image on its own object.
        foreach (Button button in new[] { panel.webCamToggle, panel.microphoneToggle, panel.signToggle })
        {
            button.gameObject.AddComponent<Image>();
        }

        GameObject webCamObject = Make("WebCam");
        webCamObject.AddComponent<Renderer>();
        WebCam webCam = webCamObject.AddComponent<WebCam>();
        webCam.vp = webCamObject.AddComponent<VideoPlayer>();
        // The video player draws into a 320 by 240 texture.
        webCam.vp.targetTexture = new RenderTexture(320, 240, 0);

        GameObject voiceObject = Make("VoiceChat");
        voiceObject.AddComponent<AudioSource>();
        VoiceChat voiceChat = voiceObject.AddComponent<VoiceChat>();

        GameObject streams = Make("VideoStreamManager");
        // The stream manager's empty texture is a blank 128 by 128 one.
        streams.AddComponent<VideoStreamManager>().empty = new Texture2D(128, 128);

        GameObject telMeeObject = Make("TelMee");
        TelMee telMee = telMeeObject.AddComponent<TelMee>();
        telMee.webCam = webCam;
        telMee.voiceChat = voiceChat;
        telMee.panelLogic = panel;
        telMee.target = target.transform;
        // Four board materials, each new and with no texture set.
        telMee.boards = new Material[4];
        for (int i = 0; i < telMee.boards.Length; i++)
        {
            telMee.boards[i] = new Material();
        }
        // Two avatar prefabs, both built inactive and never activated here.
        telMee.clientPrefabs = new[] { Avatar("Avatar0"), Avatar("Avatar1") };

        // The label: IconLogic with an icon, a name and a raycaster below it.
        GameObject label = Make("AvatarIcon");
        IconLogic icon = label.AddComponent<IconLogic>();
        icon.avatarIcon = Add<Image>("Icon", label.transform);
        icon.avatarName = Add<TMP_Text>("Name", label.transform);
        Add<GraphicRaycaster>("Canvas", label.transform);
        // The label's root is never activated here, so none of its components wake.
        telMee.avatarIconPrefab = label;

        // TelMee wakes before VideoStreamManager, which reads its boards.
        roots.AddRange(new[] { canvas, telMeeObject, webCamObject, voiceObject, streams });
        // Each SetActive(true) wakes every behaviour under that root, Awake then OnEnable, before
        // the next root in the list is activated.
        foreach (GameObject root in roots)
        {
            root.SetActive(true);
        }
        return telMee;
    }

    // An avatar prefab: a root whose Animator has the controller's parameters; it stays inactive.
    static GameObject Avatar(string name)
    {
        GameObject avatar = Make(name);
        // One parameter of each type that Program's Look reads: float, bool and int.
        avatar.AddComponent<Animator>().parameters = new[]
        {
            new AnimatorControllerParameter { name = "Speed_f", type = AnimatorControllerParameterType.Float },
            new AnimatorControllerParameter { name = "Grounded", type = AnimatorControllerParameterType.Bool },
            new AnimatorControllerParameter { name = "Animation_int", type = AnimatorControllerParameterType.Int },
        };
        return avatar;
    }

    /// <summary>MicTest's own scene: one object with an AudioSource and MicTest.</summary>
    public static void BuildMicTest()
    {
        // No TelMee is built, so Main gets none to drive.
        GameObject go = Make("MicTest");
        go.AddComponent<AudioSource>();
        go.AddComponent<MicTest>();
        // The root is activated only after both components are in place, so MicTest wakes with its
        // AudioSource already present.
        go.SetActive(true);
    }
}
