namespace PelteMex.AtlasCore.NetStandard.Atom
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Res
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Res()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PelteMex.AtlasCore.NetStandard.Atom.Res", typeof(Res).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
        public static string Alt
        {
            get
            {
                return ResourceManager.GetString("Alt", resourceCulture);
            }
        }
        public static string AltGr
        {
            get
            {
                return ResourceManager.GetString("AltGr", resourceCulture);
            }
        }
        public static string Amp
        {
            get
            {
                return ResourceManager.GetString("Amp", resourceCulture);
            }
        }
        public static string April
        {
            get
            {
                return ResourceManager.GetString("April", resourceCulture);
            }
        }
        public static string August
        {
            get
            {
                return ResourceManager.GetString("August", resourceCulture);
            }
        }
        public static string Caps
        {
            get
            {
                return ResourceManager.GetString("Caps", resourceCulture);
            }
        }
        public static string ChangeWordForm
        {
            get
            {
                return ResourceManager.GetString("ChangeWordForm", resourceCulture);
            }
        }
        public static string ChangeWordFormDescription
        {
            get
            {
                return ResourceManager.GetString("ChangeWordFormDescription", resourceCulture);
            }
        }
        public static string ComputerAccess
        {
            get
            {
                return ResourceManager.GetString("ComputerAccess", resourceCulture);
            }
        }
        public static string ContinuousMouseMove
        {
            get
            {
                return ResourceManager.GetString("ContinuousMouseMove", resourceCulture);
            }
        }
        
        public static string ContinuousMouseMoveDescription
        {
            get
            {
                return ResourceManager.GetString("ContinuousMouseMoveDescription", resourceCulture);
            }
        }
        public static string Ctrl
        {
            get
            {
                return ResourceManager.GetString("Ctrl", resourceCulture);
            }
        }
        public static string December
        {
            get
            {
                return ResourceManager.GetString("December", resourceCulture);
            }
        }
        public static string EnterSearch
        {
            get
            {
                return ResourceManager.GetString("EnterSearch", resourceCulture);
            }
        }
        public static string EnterString
        {
            get
            {
                return ResourceManager.GetString("EnterString", resourceCulture);
            }
        }
        public static string ErrPageNotPopup
        {
            get
            {
                return ResourceManager.GetString("ErrPageNotPopup", resourceCulture);
            }
        }
        public static string February
        {
            get
            {
                return ResourceManager.GetString("February", resourceCulture);
            }
        }
        public static string Friday
        {
            get
            {
                return ResourceManager.GetString("Friday", resourceCulture);
            }
        }
        public static string GoToAPage
        {
            get
            {
                return ResourceManager.GetString("GoToAPage", resourceCulture);
            }
        }
        public static string InsertKeyAction
        {
            get
            {
                return ResourceManager.GetString("InsertKeyAction", resourceCulture);
            }
        }
        public static string InsertKeyActionDescription
        {
            get
            {
                return ResourceManager.GetString("InsertKeyActionDescription", resourceCulture);
            }
        }
        public static string InsertPause
        {
            get
            {
                return ResourceManager.GetString("InsertPause", resourceCulture);
            }
        }
        public static string InsertPauseDescr
        {
            get
            {
                return ResourceManager.GetString("InsertPauseDescr", resourceCulture);
            }
        }
        public static string InsertSpeechStyle
        {
            get
            {
                return ResourceManager.GetString("InsertSpeechStyle", resourceCulture);
            }
        }
        public static string InsertSpeechStyleDescr
        {
            get
            {
                return ResourceManager.GetString("InsertSpeechStyleDescr", resourceCulture);
            }
        }
        public static string January
        {
            get
            {
                return ResourceManager.GetString("January", resourceCulture);
            }
        }
        public static string JJ
        {
            get
            {
                return ResourceManager.GetString("JJ", resourceCulture);
            }
        }
        public static string JJR
        {
            get
            {
                return ResourceManager.GetString("JJR", resourceCulture);
            }
        }
        public static string JJS
        {
            get
            {
                return ResourceManager.GetString("JJS", resourceCulture);
            }
        }
        public static string July
        {
            get
            {
                return ResourceManager.GetString("July", resourceCulture);
            }
        }
        public static string June
        {
            get
            {
                return ResourceManager.GetString("June", resourceCulture);
            }
        }
        public static string March
        {
            get
            {
                return ResourceManager.GetString("March", resourceCulture);
            }
        }
        public static string May
        {
            get
            {
                return ResourceManager.GetString("May", resourceCulture);
            }
        }
        public static string Media
        {
            get
            {
                return ResourceManager.GetString("Media", resourceCulture);
            }
        }
        public static string MessageWindow
        {
            get
            {
                return ResourceManager.GetString("MessageWindow", resourceCulture);
            }
        }
        public static string MessageWindowAcue
        {
            get
            {
                return ResourceManager.GetString("MessageWindowAcue", resourceCulture);
            }
        }
        public static string Monday
        {
            get
            {
                return ResourceManager.GetString("Monday", resourceCulture);
            }
        }
        public static string NN
        {
            get
            {
                return ResourceManager.GetString("NN", resourceCulture);
            }
        }
        public static string NNS
        {
            get
            {
                return ResourceManager.GetString("NNS", resourceCulture);
            }
        }
        public static string NNSV
        {
            get
            {
                return ResourceManager.GetString("NNSV", resourceCulture);
            }
        }
        public static string NNV
        {
            get
            {
                return ResourceManager.GetString("NNV", resourceCulture);
            }
        }
        public static string Normal
        {
            get
            {
                return ResourceManager.GetString("Normal", resourceCulture);
            }
        }
        public static string November
        {
            get
            {
                return ResourceManager.GetString("November", resourceCulture);
            }
        }
        public static string October
        {
            get
            {
                return ResourceManager.GetString("October", resourceCulture);
            }
        }
        public static string OpenAPage
        {
            get
            {
                return ResourceManager.GetString("OpenAPage", resourceCulture);
            }
        }
        public static string OpenModalPopup
        {
            get
            {
                return ResourceManager.GetString("OpenModalPopup", resourceCulture);
            }
        }
        public static string OpenModalPopupArg
        {
            get
            {
                return ResourceManager.GetString("OpenModalPopupArg", resourceCulture);
            }
        }
        public static string OpenMyPhrasesWithTag
        {
            get
            {
                return ResourceManager.GetString("OpenMyPhrasesWithTag", resourceCulture);
            }
        }
        public static string OpenMyPhrasesWithTagDescr
        {
            get
            {
                return ResourceManager.GetString("OpenMyPhrasesWithTagDescr", resourceCulture);
            }
        }
        public static string OpenPage
        {
            get
            {
                return ResourceManager.GetString("OpenPage", resourceCulture);
            }
        }
        public static string OpenPopupModallyDesc
        {
            get
            {
                return ResourceManager.GetString("OpenPopupModallyDesc", resourceCulture);
            }
        }
        public static string Page
        {
            get
            {
                return ResourceManager.GetString("Page", resourceCulture);
            }
        }
        public static string PlaySound
        {
            get
            {
                return ResourceManager.GetString("PlaySound", resourceCulture);
            }
        }
        public static string PlaySoundArg
        {
            get
            {
                return ResourceManager.GetString("PlaySoundArg", resourceCulture);
            }
        }
        public static string PlaySoundDesc
        {
            get
            {
                return ResourceManager.GetString("PlaySoundDesc", resourceCulture);
            }
        }
        public static string Saturday
        {
            get
            {
                return ResourceManager.GetString("Saturday", resourceCulture);
            }
        }
        public static string SelectSlot
        {
            get
            {
                return ResourceManager.GetString("SelectSlot", resourceCulture);
            }
        }
        public static string SelectWordForm
        {
            get
            {
                return ResourceManager.GetString("SelectWordForm", resourceCulture);
            }
        }
        public static string SendSpecialKey
        {
            get
            {
                return ResourceManager.GetString("SendSpecialKey", resourceCulture);
            }
        }
        public static string SendSpecialKeyDescription
        {
            get
            {
                return ResourceManager.GetString("SendSpecialKeyDescription", resourceCulture);
            }
        }
        public static string September
        {
            get
            {
                return ResourceManager.GetString("September", resourceCulture);
            }
        }
        public static string Shift
        {
            get
            {
                return ResourceManager.GetString("Shift", resourceCulture);
            }
        }
        public static string SilenceChunkLabel
        {
            get
            {
                return ResourceManager.GetString("SilenceChunkLabel", resourceCulture);
            }
        }
        public static string Speech
        {
            get
            {
                return ResourceManager.GetString("Speech", resourceCulture);
            }
        }
        public static string SpeechCategory
        {
            get
            {
                return ResourceManager.GetString("SpeechCategory", resourceCulture);
            }
        }
        public static string SpeechStyleEmptyWarning
        {
            get
            {
                return ResourceManager.GetString("SpeechStyleEmptyWarning", resourceCulture);
            }
        }
        public static string Sunday
        {
            get
            {
                return ResourceManager.GetString("Sunday", resourceCulture);
            }
        }
        public static string SystemKeyboard
        {
            get
            {
                return ResourceManager.GetString("SystemKeyboard", resourceCulture);
            }
        }
        public static string ThatPhraseIsAlreadyDefined
        {
            get
            {
                return ResourceManager.GetString("ThatPhraseIsAlreadyDefined", resourceCulture);
            }
        }
        public static string Thursday
        {
            get
            {
                return ResourceManager.GetString("Thursday", resourceCulture);
            }
        }
        public static string Tuesday
        {
            get
            {
                return ResourceManager.GetString("Tuesday", resourceCulture);
            }
        }
        public static string VB
        {
            get
            {
                return ResourceManager.GetString("VB", resourceCulture);
            }
        }
        public static string VBD
        {
            get
            {
                return ResourceManager.GetString("VBD", resourceCulture);
            }
        }
        public static string VBG
        {
            get
            {
                return ResourceManager.GetString("VBG", resourceCulture);
            }
        }
        public static string VBN
        {
            get
            {
                return ResourceManager.GetString("VBN", resourceCulture);
            }
        }
        public static string VBZ
        {
            get
            {
                return ResourceManager.GetString("VBZ", resourceCulture);
            }
        }
        public static string Wednesday
        {
            get
            {
                return ResourceManager.GetString("Wednesday", resourceCulture);
            }
        }
    }
}
