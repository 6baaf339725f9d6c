using UnityEngine;

public class MicTest : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        AudioSource au = GetComponent<AudioSource>();
        // Null picks the default device; the clip loops over 10 seconds at 44100 Hz.
        au.clip = Microphone.Start(null, true, 10, 44100);
        au.Play();
    }
}
