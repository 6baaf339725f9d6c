/*
 * Assigns incoming webcam frames to a fixed set of board textures by sender: each new sender takes
 * the lowest free board, and one silent longer than streamTimeOut is reset to the blank image,
 * freeing its board. Boards and textures come from TelMee.instance, whose Awake must run first.
 */
using System.Collections.Generic;
using UnityEngine;

public class VideoStreamManager : MonoBehaviour {

    public static VideoStreamManager instance;

    public float streamTimeOut = 1f;

    public Texture2D empty;

    Dictionary<int, VideoStream> videoStreams = new Dictionary<int, VideoStream>();

    List<int> availChannels = new List<int>();

    byte[] emptyTexture;

    void Awake()
    {
        instance = this;

        emptyTexture = empty.EncodeToJPG();

        for (int i = 0; i < TelMee.instance.boardTexs.Length; i++)
        {
            TelMee.instance.boardTexs[i].LoadImage(emptyTexture);
            availChannels.Add(i);
        }        
    }
	
	void Start () {

		
	}
	
	void Update () {

        float currTime = Time.time;

        List<int> keysToRemove = new List<int>();

        foreach (var item in videoStreams)
        {
            // Example with three boards: senders 5 and 7 take boards 0 and 1; if 5 stays silent
            // past the timeout, board 0 is blanked and the free list becomes [0, 2] after sorting,
            // so the next new sender gets 0.
            if(currTime - item.Value.lastFrameTime > streamTimeOut)
            {
                TelMee.instance.boardTexs[item.Value.channel].LoadImage(emptyTexture);
                availChannels.Add(item.Value.channel);
                availChannels.Sort();
                keysToRemove.Add(item.Key);
            }
        }

        foreach (var k in keysToRemove)
        {
            videoStreams.Remove(k);
        }

    }
    public void UpdateVideoFrame(int netID, int width, int height, byte[] data)
    {
        VideoStream vs;

        if (!videoStreams.TryGetValue(netID, out vs))
        {
            // With every board taken, frames from a new sender are dropped until one frees up.
            if (availChannels.Count == 0) { return; }
            vs = new VideoStream();
            vs.channel = availChannels[0];
            availChannels.RemoveAt(0);
            videoStreams[netID] = vs;
        }
 
        vs.lastFrameTime = Time.time;

        // LoadImage decodes JPG or PNG bytes and resizes the texture to the image.
        TelMee.instance.boardTexs[vs.channel].LoadImage(data);
    }
}

public class VideoStream
{
    public float lastFrameTime;
    public int channel;
}
