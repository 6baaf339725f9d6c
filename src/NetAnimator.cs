using LiteNetLib.Utils;
using UnityEngine;

public class NetAnimator : MonoBehaviour
{
    private NetIdentity ni;
    private Animator a;

    private float updateThreshold = 0.1f;

    private AnimatorControllerParameter[] parameters;

    //动画参数对应的哈希值
    int[] nameHashes;

    float lastUpdate;

    // Awake, not Start: a SetAnimator message can come right behind the Spawn, before the first frame
    void Awake()
    {
        this.ni = GetComponent<NetIdentity>();

        this.a = GetComponent<Animator>();
        this.parameters = a.parameters;
        // Hashes are taken once, so each send skips name lookups.
        nameHashes = new int[parameters.Length];

        for (int i = 0; i < parameters.Length; i++)
        {
            AnimatorControllerParameter p = parameters[i];
            nameHashes[i] = p.nameHash;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // At most one message per 0.1 s while connected, up to 10 per second, sent even when nothing
        // changed.
        if (Time.time - lastUpdate < updateThreshold || TelMee.instance.Server == null)
        {
            return;
        }
        lastUpdate = Time.time;

        NetDataWriter ndw = new NetDataWriter();
        // Layout: type SetAnimator, owner ID, object ID, then one value per parameter.
        ndw.Put((int)TelMee.NetMessage.SetAnimator);
        ndw.Put(ni.OwnerNetID);
        ndw.Put(ni.NetObjectID);

        // Order follows the controller's parameters; SetAnimatorParams reads in the same order, so
        // both ends need the same controller. Triggers write nothing.
        for (int i = 0; i < parameters.Length; i++)
        {
            AnimatorControllerParameter p = parameters[i];

            switch (p.type)
            {
                case AnimatorControllerParameterType.Bool:
                    ndw.Put(a.GetBool(nameHashes[i]));
                    break;
                case AnimatorControllerParameterType.Float:
                    ndw.Put(a.GetFloat(nameHashes[i]));
                    break;
                case AnimatorControllerParameterType.Int:
                    ndw.Put(a.GetInteger(nameHashes[i]));
                    break;
            }
        }

        //发给服务器
        TelMee.instance.Server.Send(ndw, LiteNetLib.DeliveryMethod.ReliableUnordered);
    }

    /// <summary>
    /// The reader must already be past the type and ID header.
    /// </summary>
    public void SetAnimatorParams(NetDataReader ndr)
    {
        for (int i = 0; i < parameters.Length; i++)
        {
            AnimatorControllerParameter p = parameters[i];

            switch (p.type)
            {
                case AnimatorControllerParameterType.Bool:
                    a.SetBool(nameHashes[i], ndr.GetBool());
                    break;
                case AnimatorControllerParameterType.Float:
                    a.SetFloat(nameHashes[i], ndr.GetFloat());
                    break;
                case AnimatorControllerParameterType.Int:
                    a.SetInteger(nameHashes[i], ndr.GetInt());
                    break;
            }
        }
    }
}
