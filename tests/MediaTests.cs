/*
 * Tests the scene's media paths against generated data: the webcam and microphone buttons' tint, a
 * sent webcam frame reaching the first board, how boards are handed out to video senders and taken
 * back, voice exchanged with the test's LiteNetLib peer, and the microphone test playing back.
 * Pictures are PNG gradients, and sound is 16-bit samples. Sound is written to microphone.raw
 * before the scene starts and is expected back, either in Voice messages or in speaker.raw.
 */
using System;
using System.IO;
using System.Linq;
using LiteNetLib.Utils;
using StbImageSharp;
using StbImageWriteSharp;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MediaTests : SceneTest
{
    // A picture whose red rises to the right and green downwards.
    static byte[] Picture(int width, int height)
    {
        // Three bytes per pixel with blue left at 0. For a 64-wide picture, red runs from 0 at
        // column 0 to 63 * 255 / 64 = 251 at column 63, and green does the same by row.
        byte[] rgb = new byte[width * height * 3];
        for (int i = 0; i < width * height; i++)
        {
            rgb[i * 3] = (byte)(i % width * 255 / width);
            rgb[i * 3 + 1] = (byte)(i / width * 255 / height);
        }
        var stream = new MemoryStream();
        new ImageWriter().WritePng(rgb, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
        return stream.ToArray();
    }

    /// <summary>
    /// Reads a texture's pixels back by encoding it as a JPEG at quality 100 and decoding that to
    /// RGB, so pixel comparisons need a tolerance for the lossy round trip.
    /// </summary>
    static ImageResult Decode(Texture2D texture) => ImageResult.FromMemory(texture.EncodeToJPG(100), StbImageSharp.ColorComponents.RedGreenBlue);

    /// <summary>
    /// Two bytes per sample from BitConverter, cycling through -10000 to 9999 in steps of 37
    /// (sample 1 is 37 - 10000 = -9963), so count samples make 2 * count bytes.
    /// </summary>
    static byte[] Samples(int count) => Enumerable.Range(0, count).SelectMany(i => BitConverter.GetBytes((short)(i * 37 % 20000 - 10000))).ToArray();

    /// <summary>
    /// The delegates are read only after BuildScene, because telMee is null until then. The button
    /// must show the active colour after the first toggle and white after the second.
    /// </summary>
    void TintFollows(Action toggle, Func<bool> sending, Func<Button> button)
    {
        BuildScene();
        toggle();
        Assert.True(sending());
        Assert.Equal(telMee.panelLogic.buttonActiveColor, button().GetComponent<Image>().color);
        toggle();
        Assert.False(sending());
        Assert.Equal(Color.white, button().GetComponent<Image>().color);
    }

    [Fact]
    public void WebCamButtonTintFollowsSendStream()
    {
        TintFollows(() => telMee.panelLogic.ToggleVideoSending(), () => telMee.webCam.SendStream, () => telMee.panelLogic.webCamToggle);
    }

    [Fact]
    public void MicrophoneButtonTintFollowsSendStream()
    {
        TintFollows(() => telMee.panelLogic.ToggleMicrophone(), () => telMee.voiceChat.SendStream, () => telMee.panelLogic.microphoneToggle);
    }

    [Fact]
    public void OwnWebCamFrameLandsOnABoard()
    {
        // The four .mp4 files hold the same 64×48 PNG, so the first board is expected to end at
        // that size whichever of them is read.
        Directory.CreateDirectory("StreamingAssets");
        for (int i = 1; i <= 4; i++)
        {
            File.WriteAllBytes("StreamingAssets/" + i + ".mp4", Picture(64, 48));
        }
        BuildScene();
        telMee.CreateRoom();
        telMee.JoinRoom();
        Assert.True(RunUntil(() => telMee.Server != null));
        telMee.panelLogic.ToggleVideoSending();

        Texture2D board = telMee.boardTexs[0];
        Assert.True(RunUntil(() => board.width == 64));
        Assert.Equal(48, board.height);
        ImageResult shown = Decode(board);
        ImageResult sent = ImageResult.FromMemory(Picture(64, 48), StbImageSharp.ColorComponents.RedGreenBlue);
        // The mean absolute difference over all 64 * 48 * 3 channel values must stay under 4,
        // which allows for the JPEG round trip in Decode.
        Assert.True(shown.Data.Zip(sent.Data, (a, b) => Math.Abs(a - b)).Average() < 4);
    }

    [Fact]
    public void BoardsGoToTheLowestFreeAndAreFreedWhenSilent()
    {
        BuildScene();
        VideoStreamManager streams = VideoStreamManager.instance;
        // Sender n's frame is n * 8 pixels wide, so each board's width tells which sender holds
        // it.
        byte[][] frames = Enumerable.Range(1, 5).Select(sender => Picture(sender * 8, 8)).ToArray();
        Func<int[]> widths = () => telMee.boardTexs.Select(board => board.width).ToArray();
        for (int sender = 1; sender <= 5; sender++)
        {
            streams.UpdateVideoFrame(sender, 0, 0, frames[sender - 1]);
        }
        // The four boards fill in sender order, and sender 5 finds none free.
        Assert.Equal(new[] { 8, 16, 24, 32 }, widths());

        // Sender 2 goes silent; after a second its board is blanked and taken by sender 5.
        Assert.True(RunUntil(() =>
        {
            foreach (int sender in new[] { 1, 3, 4 }) streams.UpdateVideoFrame(sender, 0, 0, frames[sender - 1]);
            return widths()[1] == streams.empty.width;
        }));
        streams.UpdateVideoFrame(5, 0, 0, frames[4]);
        // Sender 5 now takes board 1, the lowest free one, at width 40, while the other boards
        // keep their senders.
        Assert.Equal(new[] { 8, 40, 24, 32 }, widths());
    }

    [Fact]
    public void VoiceReachesTheOtherPlayerAndTheirsIsPlayed()
    {
        byte[] recording = Samples(22050);
        File.WriteAllBytes("microphone.raw", recording);
        BuildScene();
        telMee.CreateRoom();
        telMee.JoinRoom();
        ConnectPeer();
        Assert.True(RunUntil(() => telMee.NetID >= 0 && peerServer != null));
        telMee.panelLogic.ToggleMicrophone();

        var heard = new MemoryStream();
        Assert.True(RunUntil(() =>
        {
            // Rebuilt on each poll, since Received re-reads every message from the start and
            // appending would count them twice.
            heard = new MemoryStream();
            // Received has already read the type, so this GetInt reads the sender's NetID and
            // leaves each reader at the sample count.
            foreach (NetDataReader voice in Received(TelMee.NetMessage.Voice).Where(r => r.GetInt() == telMee.NetID))
            {
                int samples = voice.GetInt();
                byte[] data = voice.GetBytesWithLength();
                Assert.Equal(samples * 2, data.Length);
                heard.Write(data);
            }
            return heard.Length >= recording.Length;
        }));
        // The scene may send more than the recording, so only its first bytes are compared.
        Assert.Equal(recording, heard.ToArray().Take(recording.Length));

        byte[] own = Samples(100), theirs = Samples(300);
        // One message is marked with the scene's own NetID and one with another NetID. speaker.raw
        // must hold exactly the other's 600 bytes, so the scene's own voice is not played.
        PeerSend(TelMee.NetMessage.Voice, w => { w.Put(telMee.NetID); w.Put(100); w.PutBytesWithLength(own); });
        PeerSend(TelMee.NetMessage.Voice, w => { w.Put(telMee.NetID + 1); w.Put(300); w.PutBytesWithLength(theirs); });
        Assert.True(RunUntil(() => File.Exists("speaker.raw")));
        Assert.Equal(theirs, File.ReadAllBytes("speaker.raw"));
    }

    [Fact]
    public void MicTestPlaysTheMicrophoneBack()
    {
        byte[] recording = Samples(4410);
        File.WriteAllBytes("microphone.raw", recording);
        Scene.BuildMicTest();
        // This wait's result is not asserted; the comparison below fails if too little was played.
        RunUntil(() => File.Exists("speaker.raw") && new FileInfo("speaker.raw").Length >= recording.Length);
        Assert.Equal(recording, File.ReadAllBytes("speaker.raw").Take(recording.Length));
    }
}
