/*
 * Holds references to the connection panel and user panel UI and handles two toggle buttons. Each
 * toggle flips SendStream on TelMee.instance's webcam or voice chat. It then tints the first Image
 * found in the button or its children.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelLogic : MonoBehaviour
{
    public Text ipAdress;
    public TMP_InputField ipConnect;
    public TMP_InputField userName;

    public GameObject uiStartPanel;
    public GameObject uiExitPanel;

    public Transform uiModelAttach;

    public Transform userNamePanel;

    public Color buttonActiveColor = Color.yellow;

    public Button webCamToggle;
    public Button microphoneToggle;
    public Button signToggle;

    public void ToggleVideoSending()
    {
        TelMee.instance.webCam.SendStream = !TelMee.instance.webCam.SendStream;
        // The color is read after the flip, so buttonActiveColor marks sending and white marks
        // stopped.
        this.webCamToggle.GetComponentInChildren<Image>().color = 
            TelMee.instance.webCam.SendStream ? buttonActiveColor : Color.white;
    }

    public void ToggleMicrophone()
    {
        TelMee.instance.voiceChat.SendStream = !TelMee.instance.voiceChat.SendStream;
        this.microphoneToggle.GetComponentInChildren<Image>().color =
            TelMee.instance.voiceChat.SendStream ? buttonActiveColor : Color.white;
    }
}
