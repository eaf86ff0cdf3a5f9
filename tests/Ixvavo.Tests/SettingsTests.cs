/*
 * Drives the advanced settings panel, which the d key opens, typing text one key press at a time
 * through Type. It then checks what the settings file holds by reading it fresh through Saved.
 * Each test waits for the offline screen first, then edits. Return saves and escape cancels, and
 * either one closes the panel.
 */
using System.IO;
using Ixvavo.Core.Helpers;
using UnityEngine;
using Xunit;

public class SettingsTests
{
    const string Panel = "Canvas/AdvancedSettings/AdvancedSettingsPanel/";

    /// <summary>
    /// Looked up on every access, so it finds the panel that is current.
    /// </summary>
    static AdvancedSettingsController Controller => GameObject.Find("Canvas/AdvancedSettings").GetComponent<AdvancedSettingsController>();

    static IxvavoSettings Saved()
    {
        var s = new IxvavoSettings();
        s.readSettings();
        return s;
    }

    static void Type(Sim sim, string text)
    {
        foreach (char c in text) sim.Press(c.ToString());
    }

    [Fact]
    public void SaveKeepsOnlyEditedFieldsAndRetryReachesTheNewCloudAlsoAfterRestart()
    {
        // The settings name a free, unused port, so the first check fails and goes offline. The
        // cloud listens on CloudPort.
        using var sim = new Sim(s => s.ixvavoCloudIp = "127.0.0.1:" + Sim.FreePort()).WithCloud(); // the cloud, not where the settings say
        int port = sim.CloudPort;
        var before = Saved();
        sim.Start();
        Assert.True(sim.UntilScreen(Sim.Offline), sim.Screen);
        sim.Press("d");
        // The placeholders show the current values.
        Assert.Contains(Panel + "CloudAddressRow/CloudAddress/Placeholder: " + before.ixvavoCloudIp, sim.Screen);
        Assert.Contains(Panel + "TcpPortRow/TcpPort/Placeholder: " + before.computerBoardTcpPort, sim.Screen);
        // Four tabs reach the cloud address field when every row is shown.
        for (int i = 0; i < 4; i++) sim.Press("tab");
        Type(sim, "127.0.0.1:" + port);
        Assert.Contains(Panel + "CloudAddressRow/CloudAddress/Text: 127.0.0.1:" + port, sim.Screen);
        sim.Press("return");
        Assert.False(AdvancedSettingsController.isSettingsPanelVisible);

        // Only the edited field changes, and the others keep their earlier values.
        var after = Saved();
        Assert.Equal("127.0.0.1:" + port, after.ixvavoCloudIp);
        Assert.Equal(before.computerBoardIp, after.computerBoardIp);
        Assert.Equal(before.computerBoardTcpPort, after.computerBoardTcpPort);
        Assert.Equal(before.computerBoardUdpPort, after.computerBoardUdpPort);
        Assert.Equal(before.externalCameraUrl, after.externalCameraUrl);
        Assert.Equal("http://127.0.0.1:" + port, Managers.webServiceManager.getWebServiceUrl());

        sim.Press("down"); // Retry
        // With the new address, Retry reaches the cloud and lists the sites.
        Assert.True(sim.UntilScreen("Select an Underwater Site"), sim.Screen);

        // Restart: the new address comes from the file; the first key, unmapped, selects nothing.
        sim.Press("right");
        Assert.True(sim.UntilScreen("Restart Ixvavo"), sim.Screen);
        sim.Press("up");
        // Screen accumulates output, so mark limits the check to output after the restart.
        int mark = sim.Screen.Length;
        Assert.True(sim.Until(() => sim.Screen.Substring(mark).Contains(Sim.Sites)), sim.Screen);
        mark = sim.Screen.Length;
        sim.Press("x");
        // A 1 s wait with no button bar after the key.
        sim.Until(() => false, 1);
        Assert.DoesNotContain("[buttons]", sim.Screen.Substring(mark));
    }

    [Fact]
    public void CancelKeepsOldValuesAndKeysDoNotReachTheButtons()
    {
        using var sim = new Sim();
        string file = File.ReadAllText(IxvavoSettings.getSettingsFilePath());
        sim.Start();
        Assert.True(sim.UntilScreen(Sim.Offline), sim.Screen);
        // Split gives one more part than there are occurrences, and the comparison only needs the
        // count to stay the same.
        int checks = sim.Screen.Split("Checking connection").Length;
        sim.Press("d");
        Type(sim, "10.1.1.1");
        sim.Press("tab");
        Type(sim, "7");
        sim.Press("down"); // Retry, were the panel not open
        // Escape closes the panel without saving.
        sim.Press("escape");
        Assert.False(AdvancedSettingsController.isSettingsPanelVisible);
        // The settings file is unchanged byte for byte.
        Assert.Equal(file, File.ReadAllText(IxvavoSettings.getSettingsFilePath()));
        sim.Until(() => false, 1);
        // No new connection check ran, so the down key did not reach Retry.
        Assert.Equal(checks, sim.Screen.Split("Checking connection").Length);

        // Reopened: the typed values are gone, the old ones are the placeholders.
        sim.Press("d");
        Assert.Equal("", Controller.computerBoardIp.text);
        Assert.Equal("", Controller.tcpPort.text);
        Assert.Equal("127.0.0.1", Controller.computerBoardIp.placeholder.GetComponent<UnityEngine.UI.Text>().text);
    }

    [Fact]
    public void WsenseAndEditionHideRowsTabSkipsThemAndPortsTakeFiveDigits()
    {
        using var sim = new Sim(s => s.computerBoardType = IxvavoSettings.COMPUTER_BOARD_TYPE.WSENSE);
        sim.Start(ProjectManager.PROJECT_TYPES.TELDERIA);
        Assert.True(sim.UntilScreen(Sim.Offline), sim.Screen);
        sim.Press("d");
        var c = Controller;
        // For WSENSE only the TCP port row of the board rows stays visible. The camera row is
        // hidden by the TELDERIA edition.
        Assert.True(c.tcpPort.gameObject.activeInHierarchy);
        Assert.False(c.udpPort.gameObject.activeInHierarchy);
        Assert.False(c.referenceN.gameObject.activeInHierarchy);
        Assert.False(c.externalCameraUrl.gameObject.activeInHierarchy);
        Assert.DoesNotContain(Panel + "UdpPortRow", sim.Screen);
        Assert.DoesNotContain(Panel + "CameraUrlRow", sim.Screen);

        sim.Press("tab");
        Type(sim, "4a5-123456");
        // Only digits are accepted, at most five: "4a5-123456" keeps 4, 5, 1, 2, 3.
        Assert.Equal("45123", c.tcpPort.text);
        sim.Press("tab");
        // The tab order runs TCP port, cloud address, board IP, skipping the hidden rows.
        Type(sim, "z");
        Assert.Equal("z", c.ixvavoCloudIp.text);
        sim.Press("tab");
        Type(sim, "y");
        Assert.Equal("y", c.computerBoardIp.text);

        // Another board type shows the board rows again; the edition still hides the camera row.
        sim.Press("tap " + Panel + "BoardTypeRow/BoardType");
        // After the tap the dropdown shows SEATRAC, and the UDP port and reference rows are shown
        // again.
        Assert.Equal("SEATRAC", c.dropdownComputerBoardType.captionText.text);
        Assert.True(c.udpPort.gameObject.activeInHierarchy);
        Assert.True(c.referenceN.gameObject.activeInHierarchy);
        Assert.False(c.externalCameraUrl.gameObject.activeInHierarchy);
        // Return saves the TCP port and the board type together.
        sim.Press("return");
        Assert.Equal(45123, Saved().computerBoardTcpPort);
        Assert.Equal(IxvavoSettings.COMPUTER_BOARD_TYPE.SEATRAC, Saved().computerBoardType);
    }
}
