/*
 * Tests that the start scene restores the player's saved choices and that changes made in it carry
 * over to the next start. Save writes the choices to PlayerPrefs before BuildScene, so the scene
 * reads them as it starts. The second test changes the model, icon, name and host, then rebuilds
 * the scene to check they were kept.
 */
using System.Linq;
using NWNetwork;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests : SceneTest
{
    Color IconColor(int id) => telMee.AvatarIconButtons[id].GetComponent<Image>().color;

    string ShownModel()
    {
        // Exactly one child must be under the attach point, so a model left over from an earlier
        // selection fails the test.
        Assert.Equal(1, telMee.panelLogic.uiModelAttach.childCount);
        return telMee.panelLogic.uiModelAttach.GetChild(0).name;
    }

    static void Save(string host, int model, int icon, string name)
    {
        PlayerPrefs.SetString("Host", host);
        PlayerPrefs.SetInt("ModelID", model);
        PlayerPrefs.SetInt("IconID", icon);
        PlayerPrefs.SetString("UserName", name);
        PlayerPrefs.Save();
    }

    [Fact]
    public void SceneStartsWithTheSavedChoices()
    {
        Save("localhost", 1, 2, "Alice");
        BuildScene();

        PanelLogic panel = telMee.panelLogic;
        Assert.True(panel.uiStartPanel.activeSelf);
        Assert.False(panel.uiExitPanel.activeSelf);
        Assert.Equal("localhost", panel.ipConnect.text);
        Assert.Equal("Alice", panel.userName.text);
        Assert.Equal(panel.buttonActiveColor, IconColor(2));
        Assert.Equal(Color.white, IconColor(0));
        Assert.Equal("Avatar1(Clone)", ShownModel());
        Assert.Equal(NWSocket.GetLocalIPAddress(), panel.ipAdress.text);
    }

    [Fact]
    public void ChoicesWrapAreShownAndSavedForTheNextStart()
    {
        Save("127.0.0.1", 0, 0, "Telmee");
        BuildScene();

        // Stepping back from model 0 wraps to model 1, and stepping forward wraps back to 0; the
        // last step leaves model 1 selected for the restart.
        telMee.SetNextModel(-1);
        Assert.Equal("Avatar1(Clone)", ShownModel());
        telMee.SetNextModel(1);
        Assert.Equal("Avatar0(Clone)", ShownModel());
        telMee.SetNextModel(1);

        telMee.SelectAvatar(3);
        Assert.Equal(Color.white, IconColor(0));
        Assert.Equal(telMee.panelLogic.buttonActiveColor, IconColor(3));

        telMee.panelLogic.userName.text = "Bob";
        // The handlers are called after setting the text, so the new values are stored.
        telMee.UserNameChanged();
        telMee.panelLogic.ipConnect.text = "localhost";
        telMee.IPChanged();

        // The scene is rebuilt from scratch, so the choices it shows must come from the stored
        // values.
        Dispose();
        BuildScene();
        Assert.Equal("Avatar1(Clone)", ShownModel());
        Assert.Equal(telMee.panelLogic.buttonActiveColor, IconColor(3));
        // Icons 0 to 2 all being white shows that only the selected icon is highlighted.
        Assert.Equal(Color.white, new[] { 0, 1, 2 }.Select(IconColor).Distinct().Single());
        Assert.Equal("Bob", telMee.panelLogic.userName.text);
        Assert.Equal("localhost", telMee.panelLogic.ipConnect.text);
    }
}
