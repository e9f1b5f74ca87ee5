/*
 * Message window renderer whose title is built from the translatable design-mode key, with "Text
 * Box" as its default text.
 */
using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    public class TextBoxRenderer : MessageWindowRenderer
    {
        public TextBoxRenderer(MessageWindow atom) : base(atom)
        {
            _titleText = AtlasCore.NetStandard.RubiconRefactorInterfaces.TranslationService.Instance.Translate(new Common.NetStandard.RubiconInterface.TranslatableString("editor.atoms.textBox.designModeTitle", "Text Box"));
        }
    }
}
