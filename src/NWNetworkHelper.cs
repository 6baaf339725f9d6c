/*
 * Holds fixed network settings, with both role flags false and a loopback address, and creates an
 * NWSocket in Awake.
 */
using LiteNetLib;
using LiteNetLib.Utils;
using NWNetwork;
using UnityEngine;

public class NWNetworkHelper : MonoBehaviour
{
    public static bool isClient => false;
    public static bool isServer => false;

    public static string ipAddress => "127.0.0.1";

    public NWSocket netSocket;

    private void Awake()
    {
        this.netSocket = new NWSocket();
    }
}
