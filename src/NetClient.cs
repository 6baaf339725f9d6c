/*
 * Component whose Awake and Init both do nothing.
 */
using UnityEngine;

public class NetClient : MonoBehaviour
{
    private void Awake()
    {
    }

    public void Init(int netID)
    {
    }
}
