namespace Briteza.Tts
{
    /// <summary>
    /// Used by ITtsVoicePathProvider to mark what a voice folder may be used for.
    /// </summary>
    public enum VoicePathType
    {
        /// <summary>
        /// Voice is for viewing general or usage information only.
        /// </summary>
        General,

        /// <summary>
        /// Path is readonly, used to load voice definitions
        /// </summary>
        ReadOnly,

        /// <summary>
        /// Used to install new voices.
        /// </summary>
        Install,    

        // Older names of the members above, still used by engines and path providers.
        Root = General,
        Embedded = ReadOnly,
        InstallLocation = Install,
        Installable = Install,
    }
}
