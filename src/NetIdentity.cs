/*
 * Holds the prefab, owner and object IDs read by the network sync components.
 */
using UnityEngine;

public class NetIdentity : MonoBehaviour
{
    public int PrefabID;
    public int OwnerNetID;
    public int NetObjectID;
}
