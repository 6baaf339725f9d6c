/*
 * Shows a live webcam, or a fallback video clip when no camera works, on either a mesh Renderer's
 * material or a RawImage. Awake fixes the aspect ratio, picks a random clip and creates the
 * snapshot texture. OnEnable then calls UpdateInput, which chooses the source and binds its
 * texture. While SendStream is set and a TelMee server exists, Update captures frames at up to fps
 * per second, encodes them as JPEG and sends them through LiteNetLib.
 */
using UnityEngine;
using System;
using LiteNetLib;
using LiteNetLib.Utils;
using UnityEngine.UI;
public class WebCam : MonoBehaviour
{
    WebCamTexture webcamTexture;
    Texture2D snap;
    public UnityEngine.Video.VideoPlayer vp;
    Material mat;
    public WebCamTexture WCTexture
    {
        get
        {
            return webcamTexture;
        }
    }
    public bool FakeWebCam;
    private bool fakeWebCam;
    private bool sendStream;
    private int frame;

    public int quality = 95;
    public int WCWidth = 320;
    public int WCHeight = 240;
    public int channel = -1;

    private float lastSnap = 0;

    public float fps = 10;

    public bool SendStream
    {
        get
        {
            return sendStream;
        }

        set
        {
            sendStream = value;
        }
    }

    private void Awake()
    {
        RectTransform rectTransform = GetComponent<RectTransform>();

        if (rectTransform == null)
        {
            Vector3 scale = transform.localScale;
            // Keeps the configured aspect: with scale.x 2 and 320×240, y becomes 2 × 240 / 320 =
            // 1.5.
            transform.localScale = new Vector3(scale.x, scale.x * WCHeight / WCWidth, 1);
        }
            
        else
        {
            Vector2 sizeDelta = rectTransform.sizeDelta;
            rectTransform.sizeDelta = new Vector2(sizeDelta.x, sizeDelta.x * WCHeight / WCWidth);
        }
            

        // Forcing fake mode here keeps UpdateInput from indexing an empty device list.
        if (WebCamTexture.devices.Length == 0)
        {
            Debug.LogWarning("No WebCam device found!");
            FakeWebCam = true;
        }

        // ゲーム実行ごとにランダムにする
        UnityEngine.Random.InitState(DateTime.Now.Millisecond);

        // The integer Range excludes its upper bound, so the clip is one of 1.mp4 to 4.mp4.
        if (vp != null)
            vp.url = Application.streamingAssetsPath + "/" + UnityEngine.Random.Range(1, 5) + ".mp4";

        snap = new Texture2D(WCWidth, WCHeight);
    }

    void UpdateInput()
    {
        Texture texture = null;
        if (!FakeWebCam)
        {
            if (webcamTexture != null)
            {
                webcamTexture.Stop();
                Destroy(webcamTexture);
            }
            // Prefers the second device when there is more than one.
            string deviceName = (WebCamTexture.devices.Length > 1) ? WebCamTexture.devices[1].name : WebCamTexture.devices[0].name;
            webcamTexture = new WebCamTexture(deviceName, WCWidth, WCHeight, 10);
            texture = webcamTexture;

            webcamTexture.Play();

            // もし起動できなかったら vp を使う
            if (!webcamTexture.isPlaying)
            {
                FakeWebCam = true;
                // The recursive call runs the video branch once, because FakeWebCam is now true.
                UpdateInput();
                return;
            }
            else
            {
                if (vp != null)
                    vp.Stop();
            }
        }
        else
        {
            // videoplayer から video
            if (webcamTexture != null)
                webcamTexture.Stop();

            if (vp != null)
            {
                vp.Play();
                // If the player has no target texture, texture stays null and snap keeps its size.
                texture = vp.targetTexture;
            }
        }

        Renderer renderer = GetComponent<Renderer>();
        // もしメッシュレンダラーならマテリアルのメインテクスチャ　UI イメージなら UI image
        if (renderer != null)
        {
            mat = renderer.material;
            mat.mainTexture = texture;

        }
        else
        {
            // Without a Renderer, the component is expected to carry a RawImage.
            GetComponent<RawImage>().texture = texture;
        }

        if (texture != null)
            snap.Resize(texture.width, texture.height);
    }

    private void OnEnable() {
        UpdateInput();
    }

    private void OnDisable()
    {
        if (webcamTexture != null)
            webcamTexture.Stop();

        if (vp != null)
            vp.Stop();
    }

    public byte[] GetWCSnapData()
    {
        if (FakeWebCam && vp != null)
        {
            // ReadPixels copies from the active render texture into snap, starting at its origin.
            RenderTexture rt = vp.texture as RenderTexture;

            RenderTexture.active = rt;
            snap.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        }
        else if (!FakeWebCam)
        {
            // A camera reports its real size only once its first frame has come.
            if (snap.width != webcamTexture.width || snap.height != webcamTexture.height)
                snap.Resize(webcamTexture.width, webcamTexture.height);
            snap.SetPixels(webcamTexture.GetPixels());
        }

        snap.Apply();


        // quality is the JPEG quality, from 1 to 100.
        byte[] data = snap.EncodeToJPG(quality);

        frame++;

        return data;
    }

    private void Update()
    {
        if (TelMee.instance.Server == null || !sendStream)
            return;

        lastSnap += Time.deltaTime;

        float snapDist = 1.0f / fps;
        if (lastSnap < snapDist)
            return;

        // Keeps the overshoot: with fps 10, a lastSnap of 0.13 sends one frame and keeps 0.03. A
        // lastSnap of 0.25 still sends only one frame and keeps 0.05.
        lastSnap %= snapDist;

        var image = GetWCSnapData();

        NetDataWriter writer = new NetDataWriter();

        // Field order is type, NetID, width, height, then the length-prefixed JPEG, and receivers
        // must read it in that order. Width and height are the configured values, not the captured
        // size.
        writer.Put((int)TelMee.NetMessage.VideoFrame);
        writer.Put(TelMee.instance.NetID);
        writer.Put(WCWidth);
        writer.Put(WCHeight);

        writer.PutBytesWithLength(image);

        // Reliable ordered, as NetVideo sends the same message: a frame is larger than one unreliable
        // packet carries, and only reliable messages are split.
        TelMee.instance.Server.Send(writer, DeliveryMethod.ReliableOrdered);
    }
}
