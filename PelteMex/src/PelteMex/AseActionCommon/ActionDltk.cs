/*
 * Names the kinds of parameter a script action takes, the groups actions are sorted into and a
 * flag for enum values, and declares the interfaces for named macros and for an action store.
 * IActionStore.EnumActions reports actions through an ActionEnumDelegate callback and takes a
 * power-user switch.
 */
using System;
using System.Diagnostics;
using Brevity;

namespace PelteMex.AseActionCommon
{
	public enum ActionParamType
	{
		Expression,
		Variable,
		Enum,
        Verbose,
        This,
        Bool,
        PlainText,
        ScreenObject,
        Page,
        Popup,
        Symbol,
        VideoFile,
        AudioFile,
        TextFile,
        ImageFile,
		MacroName,
		Slot,
        Tag,                    // 17
        Tags,
        Key,
		Morph,
        NumSlider,                        // 21
        RichText,
        RemoteName,
        Color,
        Activity,
        FilePicker,         // 26
        ExeFilePicker,
        FileSaver,
        Recording,
        /// <summary>
        /// Alias with Color's value, 24, so both names compare equal and a stored 24 reads back as
        /// either.
        /// </summary>
        ActionParamColor = Color
    }

	public enum CategoryGroup
	{
		[CategoryGroupAttr("Group_ScreenObjs")]
		ScreenObject,
		[CategoryGroupAttr("Group_Appearance")]
		Appearance,
		[CategoryGroupAttr("Group_Programming")]
		Programming,
		[CategoryGroupAttr("Group_AudVidSpeech")]
		AudioVideoSpeech
	}

	public enum EnumValueFlags
	{
		None = 0,
		Hidden
	}

    public interface IActionMacro
    {
        string Name { get; }
        string Description { get; }
    }

	public interface IActionStore
	{
		void EnumActions(ActionEnumDelegate callback, bool isPowerUser);
	}
}
