/*
 * Declares one enumeration of 62 named warning kinds, covering variables, buttons, shadows,
 * messages, media, scanning, speech, volume and system actions, with Unknown last.
 */
namespace PelteMex.TitanConverter
{
    public enum WarningTypeEnum
    {
        /// <summary>
        /// No values are assigned, so members are numbered from zero in declaration order:
        /// DefaultVariable is 0 and is also what default(WarningTypeEnum) yields, and inserting or
        /// reordering members shifts the number of every later member.
        /// </summary>
        DefaultVariable,
        SystemVariable,
        ButtonKey,
        ShadowRoundedness,
        ShadowThickness,
        ShadowColor,
        ShadowButton,
        MessageFile,
        MessageDisplayLook,
        MessageDisplayFunction,
        BadConditional,
        MissingAudio,
        MissingVideo,
        SetButtonXSaveChanges,
        SetLabelLive,
        SetPictureData,
        SetPictureOverlay,
        PictureButtonText,
        PictureButtonLook,
        RemoterVariable,
        RemoterMacro,
        QuickTextAlignment,
        Prediction,
        ScanSequence,
        ScanWhereNext,
        ScanPause,
        ScanUnselectable,
        ScanAction,
        ScanOutOfSequence,
        MovableSource,
        MovableSnapback,
        FormatMarker,
        PreviewSpokenEmbedded,
        PreviewSound,
        PreviewText,
        Infrared,
        Shutdown,
        Hibernate,
        Restart,
        SetBrightness,
        LockBoard,
        UseLoudSoftSettings,
        UserVoice,
        SpeakFile,
        SpeakFileRandomMissing,
        QuickTextSave,
        QuickRecord,
        QuickPictureSave,
        QuickPictureEverything,
        AccessMethod,
        RestToggle,
        ReadWithHighlightingBoth,
        Stopwatch,
        WriteText,
        ReadWriteVariables,
        PauseSpeech,
        CancelSpeech,
        PreviewVolume,
        NormalVolume,
        LaunchApplication,
        InvalidBoard,
        /// <summary>
        /// Unknown takes the last implicit value, 61, and any member added after it would get 62.
        /// </summary>
        Unknown
    }
}
