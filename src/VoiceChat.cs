using System;
using UnityEngine;

/// <summary>
/// While SendStream is on, records the default microphone and hands what it recorded since the last
/// frame to voiceInCallback as 16-bit PCM; VoiceOut plays such data on this object's AudioSource.
/// </summary>
public class VoiceChat : MonoBehaviour
{
    public delegate void VoiceIn(byte[] data, int samples);

    public VoiceIn voiceInCallback;

    public int frequency = 44100;

    AudioClip microphone;
    int lastPosition;

    public bool SendStream
    {
        get
        {
            return microphone != null;
        }

        set
        {
            if (value)
            {
                microphone = Microphone.Start(null, true, 10, frequency);
                lastPosition = 0;
            }
            else
            {
                Microphone.End(null);
                microphone = null;
            }
        }
    }

    void Update()
    {
        if (microphone == null)
            return;

        int position = Microphone.GetPosition(null);
        int samples = (position - lastPosition + microphone.samples) % microphone.samples;

        // Sent only while connected, as WebCam does; what was recorded before is dropped.
        if (samples > 0 && TelMee.instance.Server != null)
        {
            float[] buffer = new float[samples];
            microphone.GetData(buffer, lastPosition);

            byte[] data = new byte[samples * 2];
            for (int i = 0; i < samples; i++)
            {
                BitConverter.TryWriteBytes(new Span<byte>(data, i * 2, 2), (short)Math.Clamp(buffer[i] * 32768, -32768, 32767));
            }

            voiceInCallback(data, samples);
        }

        lastPosition = position;
    }

    public void VoiceOut(int channel, byte[] data, int samples)
    {
        float[] buffer = new float[samples];
        for (int i = 0; i < samples; i++)
        {
            buffer[i] = BitConverter.ToInt16(data, i * 2) / 32768f;
        }

        AudioClip clip = AudioClip.Create("Voice", samples, 1, frequency, false);
        clip.SetData(buffer, 0);
        GetComponent<AudioSource>().PlayOneShot(clip);
    }
}
