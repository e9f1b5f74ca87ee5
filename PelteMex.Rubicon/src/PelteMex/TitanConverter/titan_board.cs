/*
 * Declares the Titan board enumerations: package kinds, snapback and movable modes, access
 * methods, folders, languages, comparisons, script blocks, actions, button and item kinds with
 * their bit flags, picture formats, scan stops and embeddable media. Most of these enums take
 * their values implicitly from declaration order, so reordering or inserting a member changes the
 * number of every member after it. The RUBICON_CHECKS symbol is defined for conditional
 * compilation, and a C# #define is visible only within this file.
 */
#define RUBICON_CHECKS

using System;
using System.IO.Compression;
using System.Drawing;

namespace PelteMex.TitanConverter
{
    /// <summary>
    /// Internal to this assembly, unlike the public enums below; the values are Boards 0, Folder 1
    /// and Unknown 2.
    /// </summary>
    internal enum PackageTypeEnum { Boards, Folder, Unknown };

    /// <summary>
    /// NotApplicable is 0, so a default-initialized field reads as not applicable rather than as on
    /// or off.
    /// </summary>
    public enum TitanSnapbackEnum { NotApplicable, SnapbackOn, SnapbackOff };

    /// <summary>
    /// None is last with value 4, so a default-initialized field is Movable (0), not None.
    /// </summary>
    public enum TitanMovableTypeEnum { Movable, Target, Source, LostMovable, None };

    /// <summary>
    /// Thirty-five methods numbered 0 to 34 in order, for example PointClick 0 and
    /// InverseSwitchSwitch 34. Each name pairs a mode prefix (Point, Touch, Auto, Step, Inverse or
    /// Arrows) with input suffixes. The AccessMethod action's comment lists this enum as its first
    /// argument.
    /// </summary>
    public enum TitanAccessMethodEnum
    {
        PointClick,
        PointKey,
        PointTime,
        TouchRelease,
        TouchTime,
        AutoClick,
        AutoKey,
        StepClickKey,
        StepClickTime,
        StepKeyClick,
        StepKeyKey,
        StepKeyTime,
        InverseClickKey,
        InverseClickTime,
        InverseKeyClick,
        InverseKeyKey,
        InverseKeyTime,
        ArrowsClick,
        ArrowsKey,
        ArrowsTime,
        StepLeftRight,
        InverseLeftRight,
        AutoSwitch,
        StepClickSwitch,
        StepKeySwitch,
        StepSwitchClick,
        StepSwitchKey,
        StepSwitchTime,
        StepSwitchSwitch,
        InverseClickSwitch,
        InverseKeySwitch,
        InverseSwitchClick,
        InverseSwitchKey,
        InverseSwitchTime,
        InverseSwitchSwitch
    };

    /// <summary>
    /// Six folder kinds, numbered Dictionaries 0 through MyBoards 5.
    /// </summary>
    public enum TitanFolderEnum
    {
        Dictionaries, Externals, MessageFiles, SymbolFolder, MySymbols, MyBoards
    };

    /// <summary>
    /// The languages take the values 0 to 54 in order, and Max is 55, the number of languages
    /// before it, so Max can act as a count or as an exclusive upper bound.
    /// </summary>
    public enum TitanLanguageEnum
    {
        English_US,
        Norwegian,
        Spanish,
        French,
        German,
        Portuguese_Euro,
        Swedish,
        Dutch,
        Italian,
        Danish,
        Catalan,
        English_UK,
        Finnish,
        Hmong,
        English_Australia,
        Hungarian,
        Polish,
        Russian,
        Turkish,
        Czech,
        User_1,
        User_2,
        User_3,
        User_4,
        User_5,
        Korean,
        Hebrew,
        Arabic,
        Icelandic,
        Japanese,
        Japanese_2,
        Japanese_3,
        Chinese_Simplified,
        Thai,
        Vietnamese,
        Hindi,
        Urdu,
        Chinese_Cantonese,
        Swahili,
        Portuguese_Brazil,
        Maltese,
        Tagalog,
        Farsi,
        Bengali,
        Punjabi,
        Greek,
        Ukrainian,
        Slovak,
        Croatian,
        Serbian,
        Afrikaans,
        Zulu,
        Barcode,
        Spanish_Castilian,
        English_NZ,
        Max
    };

    /// <summary>
    /// Or (6) and And (7) come after the six relational comparisons, so the logical combiners share
    /// this numbering.
    /// </summary>
    public enum TitanComparisonTypeEnum
    {
        Equal, NotEqual, GreaterThan, LessThan, GreaterThanOrEqual, LessThanOrEqual, Or, And
    };

    /// <summary>
    /// Null is 0, so an unset block reads as Null; If, ElseIf and Else take the values 3 to 5.
    /// </summary>
    public enum TitanBlockEnum
    {
        Null,
        RandomWithoutOption,
        RandomWithOption,
        If,
        ElseIf,
        Else,
        AnyRandom,
        AnyIf,
        AnyConditional,
        All
    };

    /// <summary>
    /// Unknown is 0, and each later member up to Limit counts up by one; for example, Speak is 1,
    /// ChangeBoard 4 and Custom 153. The trailing comments give each action's argument list;
    /// changeBoard, for example, takes a file name and two booleans.
    /// </summary>
    public enum TitanActionEnum
    {
        Unknown,
        Speak,                      // speak(text,boolean:IgnoreVolumeScale)
        Type,                       // type(text,boolean:addToTextOut)
        PlaySound,                  // playSound(fileName)
        ChangeBoard,                // changeBoard(fileName,boolean:record,boolean:return)
        Return,
        Cut,
        Copy,
        Paste,
        Delete,
        Clear,
        SelectAll,
        SayMessageDisplay,          // sayMessageDisplay(boolean:ignoreVolumeScale)
        PrintMessageDisplay,        // printMessageDisplay()
        CapsNext,
        CapsOn,
        CapsOff,
        MoveUp,
        MoveDown,
        ScrollUp,
        ScrollDown,
        LeftChar,
        LeftWord,
        LeftSentence,
        LeftReturn,
        LeftBegin,
        RightChar,
        RightWord,
        RightSentence,
        RightReturn,
        RightEnd,
        SelectLeftChar,
        SelectLeftWord,
        SelectLeftSentence,
        SelectLeftReturn,
        SelectLeftBegin,
        SelectRightChar,
        SelectRightWord,
        SelectRightSentence,
        SelectRightReturn,
        SelectRightEnd,
        RetractLeftChar,
        RetractLeftWord,
        RetractLeftSentence,
        RetractLeftReturn,
        RetractRightChar,
        RetractRightWord,
        RetractRightSentence,
        RetractRightReturn,
        NormalVolumeUp,
        NormalVolumeDown,
        Quit,
        Shutdown,                       // shutdown(boolean:confirm)
        Picture,                        // picture(boolean:record)
        PictureSpeech,                  // pictureSpeech()
        PictureSound,                   // pictureSound()
        PictureMovie,                   // pictureMovie()
        Random,                         // random(count,count,count,count)
        EndRandom,
        X10,                            // x10(house,unit,count)
        Animate,                        // animate(boolean:globalAnimation)
        LaunchApplication,              // launchApplication(filename,arguments)
        PlayMovie,                      // playMovie(boolean:closeMovieWindow, boolean:scale1to1)
        PreviewText,                    // previewText(text,boolean:highlighting)
        PreviewSpoken,                  // previewSpoken(text,boolean:highlighting,boolean:ignoreVolumeScale)
        PreviewSound,                   // previewSound(filename)
        AccessMethod,                   // accessMethod(TitanAccessMethodEnum,boolen:defaultButtonBased,boolean:defaultDoButtonLabels,boolean:defaultMatrixMode)
        SetBookmark,
        ReturnToBookmark,               // returnToBookmark()
        PauseSpeech,
        CancelSpeech,
        Design,
        SaySelection,                   // saySelection(boolean:ignoreVolumeScale)
        RestToggle,
        OpenMessageFile,                // openMessageFile(filename,boolean:saveFirst,boolean:speakFirst,boolean:queue,boolean:speakLater)
        SaveMessageFile,                // saveMessageFile(filename,boolean:saveFirst,boolean:speakFirst,boolean:queue,boolean:speakLater,boolean:saveAs)
        SaveMessageFileAs,              // saveMessageFileAs(filename)
        DeleteMessageFile,              // deleteMessageFile(filename,boolean:confirm)
        OK,
        Cancel,
        NextFiles,
        PrevFiles,
        PredictionToggle,
        ExpandAbbreviation,
        PopUpBoard,                     // popUpBoard(filename,boolean:record,boolean:return)
        ShortcutSetting,                // shortcutSetting(halfDim,dubclickSensitive,beepOnActivate)
        AssignVariable,                 // assignVariable(text)
        If,                             // if(text:comparator,text:variable,text:compareValue)
        ElseIf,                         // elseIf(text:comparator,text:variable,text:compareValue)
        EndIf,                          // endIf()
        AssignFromDisplay,              // assignFromDisplay()
        SpeakVariable,                  // speakVariable(variable,boolean:ignoreVolumeScale)
        DisplayVariable,                // displayVariable(text:variable)
        DisplayToQuickText,             // displayToQuickText(text:label)
        Otherwise,                      // otherwise()
        RemoveLast,                     // removeLast()
        QuickTextToDisplay,             // quickTextToDisplay()
        NewMessageFile,
        QuickText,                      // quickText(text:label)
        QuickSpeak,                     // quickSpeak(text:label)
        QuickDay,                       // quickDay()
        QuickDate,                      // quickDate()
        QuickTime,                      // quickTime()
        QuickMessageFileName,           // quickMessageFileName()
        VariableToQuickText,            // variableToQuickText(text:variable,text:label)
        ButtonSpeak,                    // buttonSpeak(buolean:repeat)
        ButtonDisplay,                  // buttonDisplay()
        SpeakFile,                      // speakFile(filename)
        PreviewVolumeUp,
        PreviewVolumeDown,
        Delay,                          // delay(delay)
        Voice1,
        Voice2,
        Voice3,
        Voice4,
        UseLoudSettings,
        UseSoftSettings,
        AdjustVariable,                 // adjustVariable(text,boolean:decrement)
        QuickType,                      // quickType()
        ChangeBoardForward,
        ChangeBoardBack,
        NotAButton,
        NotAGroup,
        SetPicture,                     // setPicture(boolean:fileBased)
        SetLabel,
        SetName,
        SetSprite,
        SetTarget,
        QuickPicture,                   // quickPicture(filename,boolean:fileBased)
        CopyToQuickPicture,             // copyToQuickPicture(boolean:fileBased,boolean:includeQuickLabel)
        QuickRecord,                    // quickRecord()
        SetQuickRecord,
        ReadWithHighlighting,
        RunMacro,
        Comment,
        SendInfrared,                   // sendInfrared()
        SendX10,                        // sendX10(house,unit,count)
        SendTash,                       // sendTash(manufacturer,mode,function)
        SendGewa,                       // sendGewa()
        EnqueueInfrared,                // enqueueInfrared()
        FlushInfraredQueue,             // flushInfraredQueue()
        ClearInfraredQueue,
        Hibernate,
        Restart,
        PrintBoard,
        SetBrightness,                  // setBrightness(scalingFactor)
        ResetStopwatch,                 // resetStopwatch()
        SetProperties,                  // setProperties()
        LockBoard,                      // lockBoard(boolean:lock)
        ReadVariables,                  // readVariables()
        WriteVariable,                  // writeVariable(variable)
        SetPosition,                    // setPosition()
        WriteText,                      // writeText(text)
        Custom,
        /// <summary>
        /// Limit is 154, one past Custom, so inserting any member above it shifts Limit and, with
        /// it, ReturnTrue and ReturnFalse.
        /// </summary>
        Limit,
        /// <summary>
        /// ReturnTrue is 154 + 26 = 180 and ReturnFalse follows at 181, which leaves the values 155
        /// to 179 unnamed.
        /// </summary>
        ReturnTrue = Limit + 26,
        ReturnFalse,
        /// <summary>
        /// Set explicitly to 200, so the Any members run from 200 up to AnyQuickMode at 210, and
        /// the values 182 to 199 stay unnamed.
        /// </summary>
        AnyQuickLabel = 200,
        AnyActiveLabel,
        AnyPreview,
        AnyNonPreview,
        AnyRecordedSound,
        AnyMovie,
        AnyTextFile,
        AnyNamedBoardChange,
        AnySupplementalPictureAction,
        AnyName,
        AnyQuickMode
    };

    /// <summary>
    /// Action is 0, so a default button type is Action.
    /// </summary>
    public enum TitanButtonType { Action, Preview, Message, Prediction, Filename, Symbolate, Dummy };

    /// <summary>
    /// Each single flag is one bit, from Unselectable 1 up to TargetCenter 1024, so flags combine
    /// with bitwise OR and are tested with AND.
    /// </summary>
    public enum TitanButtonFlag
    {
        Empty = 0,
        Unselectable = 1 << 0,
        Sterile = 1 << 1,
        Hidden = 1 << 2,
        Disabled = 1 << 3,
        Anchored = 1 << 4,
        Sprite = 1 << 5,
        Target = 1 << 6,
        Clone = 1 << 7,
        SpriteSnapback = 1 << 8,
        SpriteCloner = 1 << 9,
        TargetCenter = 1 << 10,
        /// <summary>
        /// 1 + 4 + 8 = 13; adding the flags equals OR-ing them only because the three bits are
        /// distinct.
        /// </summary>
        Inactive = Unselectable + Hidden + Disabled,
        /// <summary>
        /// 32 + 64 + 128 + 256 + 512 + 1024 = 2016, which covers bits 5 to 10, so flags &amp;
        /// SpriteRelated is nonzero when any of those bits is set.
        /// </summary>
        SpriteRelated = Sprite + Target + Clone + SpriteSnapback + SpriteCloner + TargetCenter
    };

    public enum TitanItemEnum { Bitmap, Text, Line, Metafile };

    /// <summary>
    /// Hidden (4) and Anchored (16) use the same bit positions as the same-named TitanButtonFlag
    /// members, and bits 0, 1 and 3 are left unnamed.
    /// </summary>
    public enum TitanItemFlag
    {
        Empty = 0,
        Hidden = 1 << 2,
        Anchored = 1 << 4
    };

    /// <summary>
    /// Metafile is 0 and Bitmap is 1 here, but they are 3 and 0 in TitanItemEnum, so the numbers of
    /// the two enums do not line up.
    /// </summary>
    public enum TitanPictureEnum { Metafile, Bitmap, Packmap };

    public enum TitanStopScanType
    {
        None = 0,
        Before = 1,     // Stop at the matrix element representing this button
        After = 2,      // Stop at the matrix element representing the row/column after this button
        /// <summary>
        /// Go takes the value 3 implicitly, following After.
        /// </summary>
        Go              // Stop now
    }

    // The types of files we can embed in an atlas using the $external action
    public enum AtlasMediaEnum
    {
        /// <summary>
        /// The values are Sound 0, Movie 1 and Text 2.
        /// </summary>
        Sound, Movie, Text
    };
}
