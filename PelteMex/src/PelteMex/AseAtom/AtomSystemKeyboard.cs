/*
 * Exposes keyboard operations as static actions that take an AtomContext. The modifier actions
 * enable, disable or toggle a modifier key, or return its description, through the main window's
 * KeyboardManager. The insert actions parse a key string or insert a keyboard key label into the
 * main window's message window, and CloseKeyboard hides the on-screen keyboard through a shared
 * factory instance. The class attribute uses the four-argument constructor, so its tag is null and
 * its category is SystemKeyboard.
 */
using System.Collections.Generic;
using PelteMex.Atom;
using PelteMex.Rubicon.Input;
using PelteMex.AseActionCommon;

namespace PelteMex.AseAtom
{

	[ActionAttr(null, null, null, ActionCategory.SystemKeyboard)]
	public class AtomSystemKeyboard
	{
		/// <summary>
		/// ActionAttr(null, key) binds to the (string, string) constructor: the name override stays
		/// null and the description key is set.
		/// </summary>
		[ActionAttr(null, "SkModifierEnable_DescriptionKey")]
		public static void EnableKeyModifier(
			AtomContext context,
			[ActionParam(ActionParamType.Enum, "SkModifier_param_type_description")]
			ModifierKeys modifier)
		{
			context.MainWindow.KeyboardManager.EnableModifier(modifier);
		}

		[ActionAttr(null, "SkModifierDisable_DescriptionKey")]
		public static void DisableKeyModifier(
			AtomContext context,
			[ActionParam(ActionParamType.Enum, "SkModifier_param_type_description")]
			ModifierKeys modifier)
		{
			context.MainWindow.KeyboardManager.DisableModifier(modifier);
		}

		[ActionAttr(null, "SkModifierToggle_DescriptionKey")]
		public static void ToggleKeyModifier(
			AtomContext context,
			[ActionParam(ActionParamType.Enum, "SkModifier_param_type_description")]
			ModifierKeys modifier)
		{
			context.MainWindow.KeyboardManager.ToggleModifier(modifier);
		}

		[ActionAttr(null, "GetSkModifierName_DescriptionKey")]
		public static string GetKeyModifierDescription(AtomContext context)
		{
			return context.MainWindow.KeyboardManager.ModifierKeyDescription();
		}

		[ActionAttr(null, "InsertKeyAction_DescriptionKey")]
		public static void InsertKey(
			AtomContext context,
			[ActionParam(ActionParamType.Key, "InsertKeyAction_param_key_decription")]
			string kmmStr)
		{
			// Returns without doing anything when there is no main window or message window.
			if (context.MainWindow == null || context.MainWindow.MsgWnd == null)
				return;
			// A null parse result means nothing is inserted.
			List<KeyModifierMapping> kmm = SystemKeyboardManager.ParseModifierKeys(kmmStr);
			if (kmm != null)
				context.MainWindow.MsgWnd.InsertKey(kmm);
		}

		[ActionAttr(null, "InsertKeyboardKey_DescriptionKey")]
		public static void InsertKeyLabel(AtomContext context)
		{
			if (context.MainWindow == null || context.MainWindow.MsgWnd == null)
				return;

			context.MainWindow.MsgWnd.InsertKeyboardKey();
		}

		/// <summary>
		/// The (object, string) constructor stores PowerUser in the tag, so the attribute's Flags
		/// property returns PowerUser.
		/// </summary>
		[ActionAttr(ActionFlags.PowerUser, "CloseKeyboard_DescriptionKey")]
		public static void CloseKeyboard(AtomContext context,
			[ActionParam(ActionParamType.Enum, "param_CloseKeyboard_result_desc")]
			KeyboardResult result)
		{
            // Hides the keyboard through the factory's shared Instance.
            OnScreenKeyboardFactory.Instance.HideKeyboard();
        }

	}
}
