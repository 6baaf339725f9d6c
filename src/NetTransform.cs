/*
 * Sends this object's world position and local rotation to the server while TelMee.instance.Server
 * is set. Each frame UpdateNeeded allows a send after more than a second, or when any position or
 * rotation component has moved more than 0.02 from the last sent values. Update then stores the
 * sent state and writes a SetPosition message.
 */
using LiteNetLib.Utils;
using UnityEngine;

public class NetTransform : MonoBehaviour
{
    private NetIdentity ni;

    private float updateThreshold = 1; //更新位置的阈值（时间阈值）

    //上一次发送网络数据的具体状态
    private Vector3 lastPos = Vector3.zero; 
    private Quaternion lastRot = Quaternion.identity;

    //上一次发送网络数据的时间
    private float lastUpdate;

    // Start is called before the first frame update
    void Start()
    {
        this.ni = GetComponent<NetIdentity>();
    }

    // Update is called once per frame
    void Update()
    {
        if (UpdateNeeded() == false || TelMee.instance.Server == null)
        {
            return;
        }

        lastPos = transform.position;
        lastRot = transform.localRotation;

        NetDataWriter ndw = new NetDataWriter();
        // Layout: type SetPosition, owner ID, object ID, three position floats, four rotation floats.
        ndw.Put((int)TelMee.NetMessage.SetPosition);
        ndw.Put(ni.OwnerNetID);
        ndw.Put(ni.NetObjectID);

        float[] pos = { transform.position.x, transform.position.y, transform.position.z };
        ndw.PutArray(pos);

        float[] rot = { transform.localRotation.x, transform.localRotation.y, transform.localRotation.z, transform.localRotation.w };
        ndw.PutArray(rot);

        TelMee.instance.Server.Send(ndw, LiteNetLib.DeliveryMethod.ReliableUnordered);
    }

    bool UpdateNeeded()
    {
        // lastUpdate advances only on this timed path, so sends caused by movement don't delay the
        // next timed send. For example, a move-triggered send at 0.5 s still leaves a timed send
        // just after 1 s.
        if (Time.time - lastUpdate > updateThreshold)
        {
            lastUpdate = Time.time;
            return true;
        }

        float positionThreshold = 0.02f;

        Vector3 pos = transform.position;
        Quaternion rot = transform.localRotation;

        // Each axis is checked on its own, so a 0.03 shift along x alone triggers a send.
        if (Mathf.Abs(pos.x - lastPos.x) > positionThreshold ||
              Mathf.Abs(pos.y - lastPos.y) > positionThreshold ||
              Mathf.Abs(pos.z - lastPos.z) > positionThreshold)
        {
            return true;
        }

        float rotationThreshold = 0.02f;

        if (Mathf.Abs(rot.x - lastRot.x) > rotationThreshold ||
            Mathf.Abs(rot.y - lastRot.y) > rotationThreshold ||
            Mathf.Abs(rot.z - lastRot.z) > rotationThreshold ||
            Mathf.Abs(rot.w - lastRot.w) > rotationThreshold)
        {
            return true;
        }

        return false;
    }
}
