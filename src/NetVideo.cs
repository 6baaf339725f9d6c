using LiteNetLib.Utils;
using UnityEngine;

public class NetVideo : MonoBehaviour
{
    private NetIdentity ni;

    public bool isSending = true;
    private float updateThreshold = 0.1f;

    Texture2D snap;

    float lastUpdate;

    // Start is called before the first frame update
    void Start()
    {
        this.ni = GetComponent<NetIdentity>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!isSending || UpdateNeeded() == false || TelMee.instance.Server == null)
        {
            return;
        }

        NetDataWriter ndw = new NetDataWriter();
        // VideoFrame here carries only the type, with no IDs or image data.
        ndw.Put((int)TelMee.NetMessage.VideoFrame);

        // Sent reliable ordered, unlike the transform and animator messages.
        TelMee.instance.Server.Send(ndw, 
            LiteNetLib.DeliveryMethod.ReliableOrdered);
    }


    bool UpdateNeeded()
    {
        // Strict comparison: exactly 0.1 s elapsed does not yet send.
        if (Time.time - lastUpdate > updateThreshold)
        {
            lastUpdate = Time.time;
            return true;
        }
        return false;
    }
}
