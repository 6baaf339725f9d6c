/*
 * Shows a user's avatar sprite and name on a label and keeps the label turned relative to target.
 * Setting AvatarID copies the sprite from the matching TelMee avatar button. Start adds the
 * label's child GraphicRaycaster to TelMee.instance.grRaycaster, and OnDestroy removes it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class IconLogic : MonoBehaviour
{
    public Transform target;
    public Image avatarIcon;
    public TMP_Text avatarName;

    private int avatarID;

    private string username = "";

    public int AvatarID
    {
        get => avatarID;
        set
        {
            avatarID = value;
            // avatarID must index an existing entry of AvatarIconButtons, and that entry's first
            // child must carry an Image.
            Sprite avatar = TelMee.instance.AvatarIconButtons[avatarID].GetChild(0).GetComponent<Image>().sprite;
            this.avatarIcon.sprite = avatar;
        }
    }
    
    public string Username
    {
        get => username;
        set
        {
            username = value;
            this.avatarName.text = username;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        TelMee.instance.grRaycaster.Add(GetComponentInChildren<GraphicRaycaster>());
    }

    private void OnDestroy()
    {
        TelMee.instance.grRaycaster.Remove(GetComponentInChildren<GraphicRaycaster>());
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 dir = target.position - transform.position;
        // Dropping the height difference makes the label turn only about the vertical axis.
        dir.y = 0;
        this.transform.forward = -dir;
    }
}
