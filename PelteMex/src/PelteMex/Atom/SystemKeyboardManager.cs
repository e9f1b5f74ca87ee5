/*
 * Collects text from the user, either through a keyboard page whose id comes from settings or
 * through a system string-picker dialog. It also tracks latched modifier keys, which decide what
 * an on-screen key inserts. A hosted keyboard starts with RegisterAtomHostForm, which fills in the
 * prompt and seed and saves, then switches off, two message-window preferences. OK or cancel then
 * closes it, restores those preferences and leaves the result in _kbOutput for
 * GetAtomHostFormOutput. GetKeyLabelFromAtom matches the modifier state against mappings parsed
 * from an atom's InsertKey action, and EncodeModifierKeys and ParseModifierKeys turn mapping lists
 * into and out of a '~'-escaped "Mod:key,Mod:key" text.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PelteMex.AppManager;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;

namespace PelteMex.Atom
{
    public class SystemKeyboardManager : IDisposable
    {
        /// <summary>
        /// Latched modifiers as bit flags; FindInsertKeyAction compares this value for exact
        /// equality with each mapping's ModKeys.
        /// </summary>
        ModifierKeys _modifierState;
        /// <summary>
        /// Keyboard page currently open; non-null is what IsSystemKeyboardOpen reports, and for a
        /// hosted keyboard it is set together with _atomHostForm.
        /// </summary>
        Page _currentSysKeyboard;
        MainWindow _mainWindow;
        /// <summary>
        /// Result of the last hosted session: the keyboard text after OK, null after cancel.
        /// </summary>
        string _kbOutput;
        /// <summary>
        /// addCr from the last OKAndCloseSystemKeyboard call, handed back by GetAtomHostFormOutput.
        /// </summary>
        bool _addCr;
        /// <summary>
        /// Saved by EstablishPreferences and written back by RestorePreferences.
        /// </summary>
        bool _saveAutocap;
        bool _saveAutospace;

        const string modKeyStart = "<modKeys>";
        const string modKeyEnd = "</modKeys>";
        /// <summary>
        /// Escape character in encoded mapping strings: SplitWithQuotes takes the character after
        /// it literally.
        /// </summary>
        const Char QuoteCharacter = '~';
        /// <summary>
        /// Host form of a hosted keyboard; non-null means a hosted session is open.
        /// </summary>
        IMainWindowHost _atomHostForm;

        /// <summary>
        /// Keeps instances from being created without a main window.
        /// </summary>
        private SystemKeyboardManager() { }
        public SystemKeyboardManager(MainWindow mainWindow)
        {
            if (mainWindow == null)
            {
                throw new ArgumentNullException("value", "Creating SystemKeyboardManager with null MainWindow");
            }
            _mainWindow = mainWindow;
            _modifierState = ModifierKeys.None;
            _currentSysKeyboard = null;
            _atomHostForm = null;
        }

        /// <summary>
        /// Calls Dispose(false), which releases nothing, since all cleanup sits under the disposing
        /// branch.
        /// </summary>
        ~SystemKeyboardManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// Passes false as the ifNotSysDialog flag that UseKeyboardPageForInput receives;
        /// GetStringWithSysKeyboard passes true.
        /// </summary>
        public System.Threading.Tasks.Task<string> GetString(string prompt, string seed, bool includeFormatting)
        {
            return GetStringInternal(prompt, seed, includeFormatting, false);
        }

        public System.Threading.Tasks.Task<string> GetStringWithSysKeyboard(string prompt, string seed, bool includeFormatting)
        {
            return GetStringInternal(prompt, seed, includeFormatting, true);
        }

        /// <summary>
        /// Uses a keyboard page only when the main window asks for one and settings name a page id;
        /// otherwise it shows the string-picker dialog. Returns null on cancel or when no dialog is
        /// available.
        /// </summary>
        private async System.Threading.Tasks.Task<string> GetStringInternal(string prompt, string seed, bool includeFormatting, bool ifNotSysDialog)
        {
            string rslt = null;

            int sysKeyboardPageID;
            if (_mainWindow.UseKeyboardPageForInput(ifNotSysDialog, true) && HasSystemKeyboard(out sysKeyboardPageID))
            {
                return OpenSystemKeyboard(sysKeyboardPageID, prompt, seed, includeFormatting, false);
            }
            else
            {
                // The using block disposes the dialog after its Text has been read.
                using (IStringPicker sp = _mainWindow.AppMngr.AppUI.GetSystemDialog<IStringPicker>(_mainWindow))
                {
                    if (sp != null)
                    {
                        sp.InitializeDialog(prompt, seed, false);

                        // Text is taken only on an Ok result; any other result gives null.
                        rslt = (await sp.ShowDlg() == DialogReturn.Ok) ? sp.Text : null;
                    }
                }
            }
            return rslt;
        }

        /// <summary>
        /// Without a configured keyboard page, value is "" and the result is false. With one, the
        /// result is true only when OpenSystemKeyboard gave back a non-null string.
        /// </summary>
        public bool GetPassword(string prompt, out string value)
        {
            int sysKeyboardPageID;
            if (HasSystemKeyboard(out sysKeyboardPageID))
            {
                value = OpenSystemKeyboard(sysKeyboardPageID, prompt, "", false, true);
                return value != null;
            }
            else
            {
                value = "";
                return false;
            }
        }

        public string OpenSystemKeyboard(int pageID, string prompt, string seed, bool includeFormatting, bool useAsPassword)
        {
            // Return null if canceled.
            return null;
        }

        /// <summary>
        /// Must be paired with RestorePreferences; otherwise autocapitalize and autospace stay
        /// switched off in the user's settings.
        /// </summary>
        void EstablishPreferences()
        {
            // Here we set the preferences we want for the keyboard often over-riding the user's preferences.
            _saveAutocap = LWDataManager.Settings.GetBoolean("MsgWndAutocapitalize");
            _saveAutospace = LWDataManager.Settings.GetBoolean("MsgWndAutospace");
            LWDataManager.Settings.SetBoolean("MsgWndAutocapitalize", false);
            LWDataManager.Settings.SetBoolean("MsgWndAutospace", false);
        }

        void RestorePreferences()
        {
            // Writes back whatever EstablishPreferences saved; called without it first, it writes
            // the fields' default false.
            LWDataManager.Settings.SetBoolean("MsgWndAutocapitalize", _saveAutocap);
            LWDataManager.Settings.SetBoolean("MsgWndAutospace", _saveAutospace);
        }

        /// <summary>
        /// With neither formatting nor markup requested, paragraph codes of the form "{:p...}"
        /// become newlines, each up to its own closing "}".
        /// </summary>
        string GetKeyboardValue(Page kbPop, bool includeFormatting, bool includeMarkup)
        {
            // A page without a message window yields "" rather than null, so OK still reports an
            // empty string.
            MessageWindow messageWin = kbPop.FindMessageWindow();
            if (messageWin == null)
            {
                return "";
            }
            string rslt = messageWin.GetText(GetTextType.TextMarkup, includeFormatting, includeMarkup, includeMarkup);
            if ((!includeMarkup) && (!includeFormatting))
            {
                // The lazy match stops at the first "}", e.g. "Hi{:p x}there" becomes "Hi\nthere".
                rslt = Regex.Replace(rslt, @"{:p.*?}", "\n");
            }
            return rslt;
        }

        void SetPromptAndSeed(Page kbPop, string prompt, string seed, bool selectAll)
        {
            MessageWindow messageWin = kbPop.FindMessageWindow();
            if (messageWin != null)
            {
                // Clears old text first; a null seed leaves the window empty, and select-all
                // applies only to inserted seed text.
                messageWin.Clear();
                if (seed != null)
                {
                    messageWin.InsertText(seed);
                    if (selectAll)
                    {
                        messageWin.SelectAll();
                    }
                }
            }

            // The prompt label is looked up by the child name "prompt"; if none is found, only the
            // message window is seeded.
            Label lbl = kbPop.ChildFind("prompt", typeof(Atom), true, false) as Label;
            if (lbl != null)
            {
                if (prompt == null)
                {
                    // A null prompt blanks the label rather than leaving the previous prompt.
                    lbl.SetMarkupText("");
                }
                else
                {
                    lbl.SetText(prompt, true, SymbolateType.Default);
                }
            }
        }

        /// <summary>
        /// A hosted keyboard takes priority: its text is captured and its host is told Ok.
        /// Otherwise the open page is closed and forgotten.
        /// </summary>
        public void OKAndCloseSystemKeyboard(Atom caller, bool addCr)
        {
            _addCr = addCr;
            if (IsAtomHostedKeyboardOpen())
            {
                OKAndCloseAtomHosted();
                return;
            }
            if (IsSystemKeyboardOpen())
            {
                _currentSysKeyboard.Close();
                _currentSysKeyboard = null;
            }
        }

        public void CancelAndCloseSystemKeyboard(Atom caller)
        {
            if (IsAtomHostedKeyboardOpen())
            {
                CancelAndCloseAtomHosted();
                return;
            }
            // A plain keyboard's cancel still clears the output, so GetAtomHostFormOutput returns
            // null afterwards.
            _kbOutput = null;
            if (IsSystemKeyboardOpen())
            {
                _currentSysKeyboard.Close();
                _currentSysKeyboard = null;
            }
        }

        private void OKAndCloseAtomHosted()
        {
            // Must run before _currentSysKeyboard is cleared, because GetKeyboardValue reads from
            // that page; with formatting and markup off, paragraph codes become newlines.
            _kbOutput = GetKeyboardValue(_currentSysKeyboard, false, false);
            if (_atomHostForm != null)
            {
                _atomHostForm.SetDialogReturn(DialogReturn.Ok);
                RestorePreferences();
            }
            // Clearing both fields ends the session, so IsAtomHostedKeyboardOpen and
            // IsSystemKeyboardOpen both report false.
            _atomHostForm = null;
            _currentSysKeyboard = null;
        }

        private void CancelAndCloseAtomHosted()
        {
            _kbOutput = null;
            if (_atomHostForm != null)
            {
                _atomHostForm.SetDialogReturn(DialogReturn.Cancel);
                RestorePreferences();
            }
            _atomHostForm = null;
            _currentSysKeyboard = null;
        }

        /// <summary>
        /// Stores the host and page, seeds the page, then switches preferences off. Exactly one OK
        /// or cancel should follow so that the preferences are restored.
        /// </summary>
        public void RegisterAtomHostForm(IMainWindowHost form, Page sysKB, string prompt, string seed, bool selectAll)
        {
            _atomHostForm = form;
            _currentSysKeyboard = sysKB;
            SetPromptAndSeed(sysKB, prompt, seed, selectAll);
            EstablishPreferences();
        }

        public string GetAtomHostFormOutput(out bool addCr)
        {
            // Read after the session has closed; after a cancel the returned string is null.
            addCr = _addCr;
            return _kbOutput;
        }

        public bool IsSystemKeyboardOpen()
        {
            return _currentSysKeyboard != null;
        }

        public bool IsCurrentSystemKeyboard(Page page)
        {
            // A null page never matches, even when no keyboard is open.
            return page != null && page == _currentSysKeyboard;
        }

        public bool IsAtomHostedKeyboardOpen()
        {
            return _atomHostForm != null;
        }

        public void DisableModifier(ModifierKeys modKey)
        {
            if ((_modifierState & modKey) != ModifierKeys.None)
            {
                _modifierState &= ~modKey;
            }
            // Recomputes even when the bits were already clear.
            _mainWindow.RecomputeEmbeddedCode();
        }

        public void EnableModifier(ModifierKeys modKey)
        {
            if ((_modifierState & modKey) == ModifierKeys.None)
            {
                _modifierState |= modKey;
            }
            // Recomputes even when the bits were already set.
            _mainWindow.RecomputeEmbeddedCode();
        }

        public void ToggleModifier(ModifierKeys value)
        {
            // The flags in value act as a group: if any one is set, all are cleared, otherwise all
            // are set. For example, state Shift with value Shift|Control becomes None.
            if ((_modifierState & value) != ModifierKeys.None)
            {
                _modifierState &= ~value;
            }
            else
            {
                _modifierState |= value;
            }
            _mainWindow.RecomputeEmbeddedCode();
        }

        /// <summary>
        /// Same clearing as DisableModifier but without a recompute, so AfterKeyInsert can clear
        /// several flags and recompute once.
        /// </summary>
        void TurnOffModifier(ModifierKeys modKey)
        {
            if ((_modifierState & modKey) != ModifierKeys.None)
            {
                _modifierState &= ~modKey;
            }
        }

        public void ToggleShiftKey()
        {
            ToggleModifier(ModifierKeys.Shift);
        }

        public void ToggleControlKey()
        {
            ToggleModifier(ModifierKeys.Control);
        }

        public void ToggleAltKey()
        {
            ToggleModifier(ModifierKeys.Alt);
        }

        public void ToggleAltGrKey()
        {
            ToggleModifier(ModifierKeys.AltGr);
        }
        public void ToggleCapsLockKey()
        {
            ToggleModifier(ModifierKeys.CapsLock);
        }

        public ModifierKeys ModifierKeyState()
        {
            return _modifierState;
        }

        /// <summary>
        /// Short display names in the fixed order Alt, AltGr, Caps, Ctrl, Shift, joined by '&amp;',
        /// e.g. Shift|Control gives "Ctrl&amp;Shift" and no flags give "Normal". "Caps" and "Ctrl"
        /// are not enum names, so ParseModifierType cannot read this text back.
        /// </summary>
        public string ModifierKeyDescription()
        {
            string desc = "";
            if ((_modifierState & ModifierKeys.Alt) != ModifierKeys.None) { desc += "Alt"; }
            if ((_modifierState & ModifierKeys.AltGr) != ModifierKeys.None)
            {
                if (desc.Length > 0) { desc += "&"; }
                desc += "AltGr";
            }
            if ((_modifierState & ModifierKeys.CapsLock) != ModifierKeys.None)
            {
                if (desc.Length > 0) { desc += "&"; }
                desc += "Caps";
            }
            if ((_modifierState & ModifierKeys.Control) != ModifierKeys.None)
            {
                if (desc.Length > 0) { desc += "&"; }
                desc += "Ctrl";
            }
            if ((_modifierState & ModifierKeys.Shift) != ModifierKeys.None)
            {
                if (desc.Length > 0) { desc += "&"; }
                desc += "Shift";
            }
            if (desc.Length == 0)
            {
                desc = "Normal";
            }
            return desc;
        }

        public string GetKeyLabelFromAtom(Atom atom)
        {
            // Walks from the atom up through its parents. The first Selected action containing
            // InsertKey decides the result, even when no mapping matches, in which case "" is
            // returned and the walk stops.
            while (atom != null)
            {
                string action = atom.Events[ScriptEventType.Selected];
                string insertKey;
                if ((action != null) && FindInsertKeyAction(action, out insertKey))
                {
                    return insertKey;
                }
                atom = atom.Parent;
            }
            return "";
        }

        public void AfterKeyInsert()
        {
            // CapsLock is not cleared, so it stays latched across inserts while the other four
            // modifiers reset after each key.
            TurnOffModifier(ModifierKeys.Alt);
            TurnOffModifier(ModifierKeys.AltGr);
            TurnOffModifier(ModifierKeys.Control);
            TurnOffModifier(ModifierKeys.Shift);
            _mainWindow.RecomputeEmbeddedCode();
        }

        bool FindInsertKeyAction(string action, out string key)
        {
            key = "";
            // The "InsertKey" check is case-sensitive, while the extraction regex below ignores
            // case.
            if ((action == null) || (!action.Contains("InsertKey")))
            {
                return false;
            }

            List<KeyModifierMapping> keyMods = GetModKeysFromAction(action);
            if (keyMods != null)
            {
                foreach (KeyModifierMapping kmm in keyMods)
                {
                    // Needs exact equality, so a Shift mapping does not match Shift|CapsLock; the
                    // first equal mapping wins.
                    if (kmm.ModKeys == _modifierState)
                    {
                        key = kmm.Keys;
                        break;
                    }
                }
            }
            // Returns true whenever the action names InsertKey, whether or not a mapping matched;
            // key is then "".
            return true;
        }

        private List<KeyModifierMapping> GetModKeysFromAction(string action)
        {
            // Lookbehind and lookahead leave out the InsertKey(" and ") wrapper, and the greedy .+
            // runs to the last ") in the action, e.g. InsertKey("None:a,Shift:A") yields
            // None:a,Shift:A.
            Regex ptn = new Regex("(?<=\\binsertkey\\(\").+(?=\"\\))", RegexOptions.IgnoreCase);
            Match match = ptn.Match(action);
            if (match == null)
            {
                return null;
            }
            // When nothing matches, Value is "", which ParseModifierKeys turns into null.
            string rslt = match.Value;
            if (rslt == null)
            {
                return null;
            }

            // Undoes the doubling added by EncodeModifierKeys, so "~~~~" becomes "~~" and "~~,"
            // becomes "~,", leaving single escapes for SplitWithQuotes.
            rslt = rslt.Replace("~~", QuoteCharacter.ToString());

            return ParseModifierKeys(rslt);
        }

        public bool HasSystemKeyboard()
        {
            int sysKeyboardPageID;
            return HasSystemKeyboard(out sysKeyboardPageID);
        }

        public bool HasWebKeyboard()
        {
            int sysKeyboardPageID;
            return HasWebKeyboard(out sysKeyboardPageID);
        }

        public bool HasSystemKeyboard(out int pageID)
        {
            // -1 is the default when the setting is absent; 0 counts as a configured page.
            pageID = LWDataManager.Settings.GetInteger("SystemKeyboard", -1);
            return pageID >= 0;
        }

        public bool HasWebKeyboard(out int pageID)
        {
            pageID = LWDataManager.Settings.GetInteger("WebKeyboard", -1);
            return pageID >= 0;
        }

        /// <summary>
        /// Keys are escaped so SplitWithQuotes can undo them after GetModKeysFromAction halves the
        /// tildes. Trace: Shift with key "a,b" encodes as "Shift:a~~,b", is read back as
        /// "Shift:a~,b", then split to "Shift:a,b", then split at ':' into Shift and "a,b".
        /// Mappings with null or empty keys are left out.
        /// </summary>
        public static string EncodeModifierKeys(List<KeyModifierMapping> keys)
        {
            string kmmStrs = "";
            foreach (KeyModifierMapping kmm in keys)
            {
                if ((kmm.Keys != null) && (kmm.Keys.Length > 0))
                {
                    string modStr = EncodeModifiers(kmm.ModKeys);
                    if (modStr != null)
                    {
                        if (kmmStrs.Length > 0)
                        {
                            kmmStrs += ",";
                        }
                        string keyStr = kmm.Keys;
                        keyStr = keyStr.Replace("~", "~~~~");
                        keyStr = keyStr.Replace(",", "~~,");
                        keyStr = keyStr.Replace(":", "~~:");
                        kmmStrs += modStr + ":" + keyStr;
                    }
                }
            }
            // Every double quote in the whole string gets a '~' in front, so it can sit inside the
            // quoted InsertKey argument.
            return kmmStrs.Replace("\"",QuoteCharacter + "\"");
        }

        /// <summary>
        /// Produces enum member names joined by '&amp;' in a fixed order, so ParseModifierType can
        /// read them back; e.g. Control|Shift gives "Control&amp;Shift", and no flags give "None".
        /// </summary>
        private static string EncodeModifiers(ModifierKeys modifierKeys)
        {
            if (modifierKeys == ModifierKeys.None)
            {
                return "None";
            }

            string str = "";
            if ((modifierKeys & ModifierKeys.Alt) == ModifierKeys.Alt)
            {
                str += "Alt";
            }

            if ((modifierKeys & ModifierKeys.AltGr) == ModifierKeys.AltGr)
            {
                if (str.Length > 0)
                {
                    str += "&";
                }
                str += "AltGr";
            }

            if ((modifierKeys & ModifierKeys.CapsLock) == ModifierKeys.CapsLock)
            {
                if (str.Length > 0)
                {
                    str += "&";
                }
                str += "CapsLock";
            }

            if ((modifierKeys & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (str.Length > 0)
                {
                    str += "&";
                }
                str += "Control";
            }

            if ((modifierKeys & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                if (str.Length > 0)
                {
                    str += "&";
                }
                str += "Shift";
            }

            return str;
        }

        public static List<KeyModifierMapping> ParseModifierKeys(string kmmStr)
        {
            // Null or empty input gives null; the method never returns an empty list.
            if (kmmStr == null || kmmStr.Length == 0)
            {
                return null;
            }
            string[] kmmStrs = SplitWithQuotes(kmmStr, ',');
            if (kmmStrs.Length == 0)
            {
                return null;
            }

            List<KeyModifierMapping> keyModList = new List<KeyModifierMapping>();

            for (int i = 0; i < kmmStrs.Length; i++)
            {
                // Entries that fail to parse are dropped silently; if none survive, the result is
                // null.
                KeyModifierMapping kmm = ParseModifierKey(kmmStrs[i]);
                if (kmm != null)
                {
                    keyModList.Add(kmm);
                }
            }

            if (keyModList.Count == 0)
            {
                return null;
            }
            return keyModList;
        }

        private static KeyModifierMapping ParseModifierKey(string str)
        {
            // Splits at the first ':' only, so the key may itself contain ':'. For example
            // "Alt&Shift:x" gives Alt|Shift and "x", while "Shift" without a colon is rejected.
            string[] parts = SplitOnChar(str, ':');
            if (parts.Length != 2)
            {
                return null;
            }

            string keyStr = parts[1];
            if (keyStr.Length == 0)
            {
                return null;
            }

            ModifierKeys modKeys;
            if (!ParseModifierType(parts[0], out modKeys))
            {
                return null;
            }

            return new KeyModifierMapping(modKeys, keyStr);
        }

        /// <summary>
        /// Split str on each occurence of ch that is not escaped by a ~
        /// Escaped characters are unescaped in the results.
        /// </summary>
        private static string[] SplitWithQuotes(string str, char ch)
        {
            if (str == null)
            {
                str = "";
            }
            // The first pass counts only unescaped separators to size the array. It skips the
            // character after '~' exactly as the second pass does, so both passes agree on the
            // count.
            int count = 1;
            bool escape = false;
            for (int i = 0; i < str.Length; i++)
            {
                if (escape)
                {
                    escape = false;
                }
                else if (str[i] == QuoteCharacter)
                {
                    escape = true;
                }
                else if (str[i] == ch)
                {
                    count++;
                }
            }
            string[] strs = new string[count];
            int index = 0;
            string s = "";
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == QuoteCharacter)
                {
                    // The escaped character is kept literally, even if it is the separator or '~';
                    // a '~' at the very end is dropped.
                    i++;
                    if (i < str.Length)
                    {
                        s += (str[i]).ToString();
                    }
                }
                else if (str[i] == ch)
                {
                    strs[index++] = s;
                    s = "";
                }
                else
                {
                    s += str[i].ToString();
                }
            }
            // Stores the last segment; for example "a~,b,c" gives "a,b" and "c", and "" gives one
            // empty string.
            while (index < count)
            {
                strs[index++] = s;
                s = "";
            }
            return strs;
        }

        // Much more limited than SplitWithQuotes. Does not unescape
        private static string[] SplitOnChar(string str, char ch)
        {
            if (str == null)
            {
                str = "";
            }

            // Only the first occurrence counts: "Shift:a:b" gives "Shift" and "a:b", and ":x"
            // gives "" and "x".
            int indx1 = str.IndexOf(ch);
            int count;
            if (indx1 < 0)
            {
                count = 1;
            }
            else
            {
                count = 2;
            }
            string[] strs = new string[count];
            if (indx1 < 0)
            {
                strs[0] = str;
            }
            else
            {
                strs[0] = (indx1 == 0) ? "" : str.Substring(0, indx1);
                strs[1] = (indx1 == str.Length - 1) ? "" : str.Substring(indx1 + 1, str.Length - (indx1 + 1));
            }
            return strs;
        }

        private static bool ParseModifierType(string str, out ModifierKeys mods)
        {
            mods = ModifierKeys.None;
            // Each name between '&' signs is trimmed and must be an exact, case-sensitive
            // ModifierKeys member name; one bad or empty name, as in "Alt&", makes the whole text
            // fail.
            string[] parts = str.Trim().Split('&');
            if (parts.Length == 0)
            {
                return false;
            }

            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i].Trim();
                if (!Enum.IsDefined(typeof(ModifierKeys), part))
                {
                    return false;
                }
                // The named flags are OR-ed together into mods.
                mods |= (ModifierKeys)TextConverter.Enum(typeof(ModifierKeys), part, ModifierKeys.None);
            }
            return true;
        }

        public void Dispose()
        {
            Dispose(true);
            // Cleanup is done, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose managed resources.
                if (_currentSysKeyboard != null)
                {
                    // A keyboard page still open at disposal is closed and disposed, not just
                    // forgotten.
                    _currentSysKeyboard.Close();
                    _currentSysKeyboard.Dispose();
                    _currentSysKeyboard = null;
                }

                _atomHostForm = null;
                _kbOutput = null;
            }
        }
    }

    /// <summary>
    /// Serializable pairing of one modifier combination with the text its key inserts.
    /// </summary>
    [Serializable]
    public class KeyModifierMapping
    {
        public ModifierKeys ModKeys { get; set; }
        public string Keys { get; set; }

        public KeyModifierMapping(ModifierKeys mods, string keys)
        {
            ModKeys = mods;
            Keys = keys;
        }

        public KeyModifierMapping Clone()
        {
            // The new mapping shares the Keys string, which is immutable.
            return new KeyModifierMapping(ModKeys, Keys);
        }
    }
}
