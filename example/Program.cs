// The start: does the host's part that Unity would. It loads the scene, runs the frame loop at about
// 60 frames a second and turns typed commands into the clicks a player would make (see README).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] args)
    {
        // Stays null for the mictest scene, which has no TelMee. Handle then reacts only to quit,
        // and ExitRoom is skipped at the end.
        TelMee telMee = null;
        if (args.Length > 0 && args[0] == "mictest")
            Scene.BuildMicTest();
        else
            telMee = Scene.Build();

        // Console.ReadLine blocks, so input is read on a background thread and queued here. The
        // frame loop never waits on the console.
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            // At end of input, CompleteAdding lets IsCompleted turn true once the queue is empty,
            // and that ends the loop below.
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!lines.IsCompleted)
        {
            // At most one command is taken each frame, without blocking. Quit breaks out before
            // that frame runs.
            if (lines.TryTake(out string line) && !Handle(telMee, line.Trim()))
                break;
            // A press queued by a click command is seen in this frame, since the command was
            // handled first.
            Host.RunFrame();
            Thread.Sleep(16);
        }
        telMee?.ExitRoom();
    }

    // Acts on one command as the control it stands for; false on quit.
    static bool Handle(TelMee telMee, string line)
    {
        // A count of 2 keeps the command word apart from the rest, spaces and all: "click 10 20"
        // gives "click" and "10 20".
        string[] words = line.Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        if (telMee == null) return words[0] != "quit";
        PanelLogic panel = telMee.panelLogic;
        switch (words[0])
        {
            case "create": telMee.CreateRoom(); break;
            case "join": telMee.JoinRoom(); break;
            case "exit": telMee.ExitRoom(); break;
            // Model and avatar take an index that must be a whole number for int.Parse.
            case "model": telMee.SetNextModel(int.Parse(rest)); break;
            case "avatar": telMee.SelectAvatar(int.Parse(rest)); break;
            // The field's text is set before the change handler is called, the order an edit in
            // the field would give.
            case "name": panel.userName.text = rest; telMee.UserNameChanged(); break;
            case "ip": panel.ipConnect.text = rest; telMee.IPChanged(); break;
            case "video": panel.ToggleVideoSending(); break;
            case "mic": panel.ToggleMicrophone(); break;
            case "click":
                // Needs two numbers after click, one space apart: "click 10 20" presses at x 10, y
                // 20.
                float[] point = rest.Split(' ').Select(float.Parse).ToArray();
                Host.PressMouse(point[0], point[1]);
                break;
            case "look": Look(telMee); break;
            case "quit": return false;
            // An empty or all-blank line does nothing, since the line was trimmed before it got
            // here.
            case "": break;
            default: Console.WriteLine("Unknown command: " + line); break;
        }
        return true;
    }

    // The screen: the scene's objects as a tree, and each board's texture as boardN.jpg.
    static void Look(TelMee telMee)
    {
        foreach (GameObject root in Host.Roots) Print(root, "");
        for (int i = 0; i < telMee.boardTexs.Length; i++)
        {
            // Files go to the working directory, one per board by index, and each look overwrites
            // them.
            File.WriteAllBytes("board" + i + ".jpg", telMee.boardTexs[i].EncodeToJPG());
        }
    }

    static void Print(GameObject go, string indent)
    {
        // A "+" marks an object active in itself and a "-" one that is not. The position shown is
        // the world position.
        string line = indent + (go.activeSelf ? "+ " : "- ") + go.name + " " + go.transform.position;
        // Show gives an empty string when a component is missing, so only the parts an object has
        // are printed.
        line += Show("text", go.GetComponent<Text>()?.text) + Show("text", go.GetComponent<TMP_Text>()?.text) + Show("text", go.GetComponent<TMP_InputField>()?.text);
        line += Show("color", go.GetComponent<Image>()?.color.ToString());
        Animator animator = go.GetComponent<Animator>();
        // An object with no Animator gets an empty array and prints no parameters.
        foreach (AnimatorControllerParameter p in animator?.parameters ?? new AnimatorControllerParameter[0])
        {
            // Any parameter that is neither Float nor Int is read with GetBool.
            object value = p.type == AnimatorControllerParameterType.Float ? animator.GetFloat(p.nameHash)
                : p.type == AnimatorControllerParameterType.Int ? animator.GetInteger(p.nameHash) : animator.GetBool(p.nameHash);
            line += " " + p.name + "=" + value;
        }
        Console.WriteLine(line);
        // Depth first, each level indented two more spaces.
        foreach (Transform child in go.transform) Print(child.gameObject, indent + "  ");
    }

    /// <summary>
    /// Show("text", "Hi") gives ` text "Hi"`, with a leading space so it can be appended directly.
    /// </summary>
    static string Show(string what, string value) => value == null ? "" : " " + what + " \"" + value + "\"";
}
