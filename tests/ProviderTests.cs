using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using com.hp.siam.core;
using com.hp.siam.models;
using com.hp.siam.provider;
using CxAudioSvc.Util;
using Microsoft.Win32;
using Xunit;

public class BoundProvider
{
    // WMI's bind: the constructor waits ten seconds, so the tests share one.
    public readonly SW_ManagedAudio Provider = new SW_ManagedAudio();
}

public class ProviderTests : IClassFixture<BoundProvider>
{
    const int NoChange = (int)GlobalDefinitions.DmtValues.NoChange;
    static readonly string[] commands = { "Mgmt-CpAccess", "Mgmt-RestoreDefaults", "Mgmt-SoundMode", "Mgmt-MicMode", "Mgmt-Ibnr", "Mgmt-SmartAudio", "Mgmt-Flow" };
    readonly SW_ManagedAudio provider;

    public ProviderTests(BoundProvider bound) { provider = bound.Provider; }

    static object Value(string name)
    {
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(GlobalDefinitions.AppSyncKey))
            return key.GetValue(name);
    }

    // The named Mgmt- values hold what is given; every other one is NoChange.
    static void AssertCommands(params (string name, int value)[] set)
    {
        foreach (string name in commands)
            Assert.Equal(set.Where(s => s.name == name).Select(s => s.value).DefaultIfEmpty(NoChange).First(), Value(name));
    }

    [Fact]
    public void BindRegistersOnceAndLogs()
    {
        Assert.True(State.IsRegistered);
        Assert.Equal(provider.ID, State.RegisteredProviderCorrelationIdentifier);
        new SW_ManagedAudio();
        Assert.Equal(provider.ID, State.RegisteredProviderCorrelationIdentifier);
        string[] log = new EventLog("Application").Entries.Cast<EventLogEntry>().Select(e => e.Message).ToArray();
        Assert.Contains("CxService::SW_ManagedAudio -> Register OK", log);
        Assert.Equal("CxService::SW_ManagedAudio -> State.IsRegistered=true", log.Last());
    }

    [Fact]
    public void ProbesWriteCommandsAndReadStatusBack()
    {
        Assert.Equal(new[] { "Callario Systems, Inc.", "HP Audio Provider", "CD42D628-5953-43C8-9B21-AD123DACE1B0", "1.0.7.0" },
            new[] { provider.Publisher, provider.Description, provider.ID, provider.Version });

        provider.AudioControlPanelStatus = false;
        Assert.False(provider.AudioControlPanelStatus);
        Assert.Equal(0, Value("ControlPanelStatus"));
        AssertCommands(("Mgmt-CpAccess", 0), ("Mgmt-SmartAudio", 1));

        provider.SoundMode = (int)GlobalDefinitions.OutputModeValues.Voice;
        Assert.Equal((int)GlobalDefinitions.OutputModeValues.Voice, provider.SoundMode);
        AssertCommands(("Mgmt-SoundMode", 2), ("Mgmt-Flow", 1));

        provider.SpeakerNoiseCancellation = true;
        Assert.True(provider.SpeakerNoiseCancellation);
        AssertCommands(("Mgmt-Ibnr", 1), ("Mgmt-Flow", 1));

        provider.MicrophoneNoiseCancellation = (int)GlobalDefinitions.SspValues.Conference;
        Assert.Equal((int)GlobalDefinitions.SspValues.Conference, provider.MicrophoneNoiseCancellation);
        AssertCommands(("Mgmt-MicMode", 2), ("Mgmt-Flow", 1));
        Assert.Equal(2, Value("SspStatus"));
    }

    [Fact]
    public void GetAnswersEachDirective()
    {
        provider.SpeakerNoiseCancellation = false;
        string response;
        Assert.Equal(0, SW_ManagedAudio.Get("<SiamRequest><Get name=\"speakerNoiseCancellation\"/><Get name=\"Version\"/><Get name=\"Volume\"/></SiamRequest>", out response));
        Assert.Equal("<SiamResponse code=\"0\">"
            + "<Item code=\"0\" name=\"speakerNoiseCancellation\" value=\"False\" interpretAs=\"bool\" info=\"Success\" />"
            + "<Item code=\"0\" name=\"Version\" value=\"1.0.7.0\" interpretAs=\"\" info=\"Success\" />"
            + "<Item code=\"1\" name=\"Volume\" value=\"\" interpretAs=\"\" info=\"Invalid parameter\" /></SiamResponse>", response);

        Assert.Equal((int)DocumentDispositionCode.RollbackNotSupported, SW_ManagedAudio.Get("<SiamRequest rollback=\"true\"><Get name=\"ID\"/></SiamRequest>", out response));
        Assert.Equal("", response);
        Assert.Equal((int)DocumentDispositionCode.MalformedDocument, SW_ManagedAudio.Get("<SiamRequest><Get name=\"ID\">", out response));
        Assert.Equal("", response);
        Assert.Equal((int)DocumentDispositionCode.InvalidDirective, SW_ManagedAudio.Get("<SiamRequest><Put name=\"ID\" value=\"1\"/></SiamRequest>", out response));
    }

    [Fact]
    public void PutWritesLikeTheProbes()
    {
        string response;
        Assert.Equal(0, SW_ManagedAudio.Put("<SiamRequest><Put name=\"SoundMode\" value=\"Movie\"/><Put name=\"Volume\" value=\"3\"/></SiamRequest>", out response));
        Assert.Equal("<SiamResponse code=\"0\"><Item code=\"0\" name=\"SoundMode\" info=\"Success\" />"
            + "<Item code=\"1\" name=\"Volume\" info=\"Invalid parameter\" /></SiamResponse>", response);
        AssertCommands(("Mgmt-SoundMode", 3), ("Mgmt-Flow", 1));
        Assert.Equal(3, Value("ModeStatus"));

        SW_ManagedAudio.Get("<SiamRequest><Get name=\"SoundMode\"/></SiamRequest>", out response);
        Assert.Contains("value=\"Movie\" interpretAs=\"string\"", response);
    }

    [Fact]
    public void ExecRestoresDefaults()
    {
        string response;
        Assert.Equal(0, SW_ManagedAudio.Exec("<SiamRequest><Exec method=\"RestoreDefaults\"/><Exec method=\"Reboot\"/></SiamRequest>", out response));
        Assert.Equal("<SiamResponse code=\"0\"><Item code=\"0\" method=\"RestoreDefaults\" info=\"Success\" />"
            + "<Item code=\"1\" method=\"Reboot\" info=\"Invalid parameter\" /></SiamResponse>", response);
        AssertCommands(("Mgmt-RestoreDefaults", 1), ("Mgmt-SmartAudio", 1));
    }

    [Fact]
    public void ExecSetComponentManagedModeAppliesNestedPuts()
    {
        provider.MicrophoneNoiseCancellation = (int)GlobalDefinitions.SspValues.Conference;
        string put = System.Security.SecurityElement.Escape("<SiamRequest><Put name=\"MicrophoneNoiseCancellation\" value=\"OnlyMyVoice\"/></SiamRequest>");
        string response;
        SW_ManagedAudio.Exec("<SiamRequest><Exec method=\"setComponentManagedMode\"><Parameter name=\"put\" value=\"" + put + "\"/></Exec></SiamRequest>", out response);
        Assert.Contains("code=\"1\" method=\"setComponentManagedMode\"", response);
        Assert.NotEqual(1, Value("SspStatus"));

        Assert.Equal(0, SW_ManagedAudio.Exec("<SiamRequest><Exec method=\"SetComponentManagedMode\"><Parameter name=\"put\" value=\"" + put + "\"/></Exec></SiamRequest>", out response));
        XElement item = XElement.Parse(response).Elements("Item").Single();
        Assert.Equal(new[] { "0", "SetComponentManagedMode", "<SiamResponse code=\"0\"><Item code=\"0\" name=\"MicrophoneNoiseCancellation\" info=\"Success\" /></SiamResponse>" },
            new[] { (string)item.Attribute("code"), (string)item.Attribute("method"), (string)item.Attribute("info") });
        Assert.Equal(1, Value("SspStatus"));
        AssertCommands(("Mgmt-MicMode", 1), ("Mgmt-Flow", 1));

        // A nested document that Put refuses fails the item.
        string get = System.Security.SecurityElement.Escape("<SiamRequest><Get name=\"SoundMode\"/></SiamRequest>");
        SW_ManagedAudio.Exec("<SiamRequest><Exec method=\"SetComponentManagedMode\"><Parameter name=\"put\" value=\"" + get + "\"/></Exec></SiamRequest>", out response);
        Assert.Equal("1", (string)XElement.Parse(response).Element("Item").Attribute("code"));
    }
}
