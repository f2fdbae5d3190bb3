namespace CxAudioSvc.Util
{
    public static class GlobalDefinitions
    {
        // HKLM subkey shared with the audio service: it watches the Mgmt- command values and
        // keeps the status values that the provider reads back.
        public const string AppSyncKey = @"SOFTWARE\CxAudioSvc\AppSync";

        public enum MgmtValues { Disabled = 0, Enabled = 1 }

        public enum OutputModeValues { Bypass = 0, Music = 1, Voice = 2, Movie = 3, Game = 4, All = 5 }

        public enum IbnrValues { AlwaysOff = 0, AlwaysOn = 1 }

        public enum SspValues { Bypass = 0, OnlyMyVoice = 1, Conference = 2, ASR = 3, MultiAngle = 4, VoiceRecog = 5, All = 6 }

        // A command value of NoChange asks the service for nothing; it equals no command value
        // above and not the flag value 1.
        public enum DmtValues { NoChange = -1 }
    }
}
