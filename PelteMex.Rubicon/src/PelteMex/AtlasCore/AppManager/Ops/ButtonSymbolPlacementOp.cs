/*
 * Decides how a SmartSym dropped onto a Button is placed and reports the outcome as a
 * ButtonPlacementOpResult. If the button is the symbol's original parent, or has no symbol yet, it
 * returns a result without asking. Otherwise, for Normal and Label buttons, it shows a
 * Yes/No/Cancel dialog: Yes leads to an add-to result and No to replace. On a Normal button, Yes
 * turns the button into a Label type, may add a Label child, and inserts the symbol itself.
 * EmbedMySymbolsItem may swap the symbol reference for a linked image in the project media.
 */
namespace PelteMex.AtlasCore.AppManager.Ops
{
    using System.Drawing;

    using PelteMex.Atom;
    using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
    using PelteMex.Core;
    using PelteMex.Interfaces;
    using PelteMex.LWData;

    public class ButtonSymbolPlacementOp
    {
        /// <summary>
        /// ExecuteOp resets this field at the start of each run.
        /// </summary>
        private ButtonPlacementOpResult OpResult;

        private Button ParentButton
        {
            get;
            set;
        }

        private SmartSym ChildSmartSym
        {
            get;
            set;
        }

        private AtomOpen OrigParent
        {
            get;
            set;
        }

        public ButtonSymbolPlacementOp(Button parentButton, SmartSym childSmartSym, AtomOpen origParent)
        {
            ParentButton = parentButton;
            ChildSmartSym = childSmartSym;
            OrigParent = origParent;
        }

        public ButtonSymbolPlacementOp(Button parentButton, SmartSym childSmartSym)
        {
            ParentButton = parentButton;
            ChildSmartSym = childSmartSym;
            OrigParent = null;
        }

        /// <summary>
        /// With all three references null, ExecuteOp falls through to the guard and returns
        /// Canceled.
        /// </summary>
        public ButtonSymbolPlacementOp()
        {
            ParentButton = null;
            ChildSmartSym = null;
            OrigParent = null;
        }

        public ButtonPlacementOpResult ExecuteOp()
        {
            // Canceled is the result for every early return below, and for any dialog answer the
            // switch does not handle.
            OpResult = ButtonPlacementOpResult.Canceled;
            // A symbol dropped back onto the button it came from is embedded again and returns
            // AddTo without a dialog.
            if (ChildSmartSym != null && OrigParent != null && ParentButton == OrigParent)
            {
                ChildSmartSym.SymbolRef = EmbedMySymbolsItem(ChildSmartSym.SymbolRef, ParentButton);
                OpResult = ButtonPlacementOpResult.AddTo;
                return OpResult;
            }

            // A button without a symbol takes the dropped one as a replacement without asking.
            if (ParentButton != null && ParentButton.SymbolRef == null)
            {
                ChildSmartSym.SymbolRef = EmbedMySymbolsItem(ChildSmartSym.SymbolRef, ParentButton);
                OpResult = ButtonPlacementOpResult.Replace;
                return OpResult;
            }

            // Nothing is done when a piece is missing or the symbol is already a child of this
            // button.
            if (ParentButton == null || ParentButton.SymbolRef == null || ChildSmartSym == null ||
                ChildSmartSym.Parent == ParentButton)
            {
                return OpResult;
            }

            // Only Normal and Label buttons are offered the dialog; any other button type cancels.
            if (ParentButton.ButtonType != ButtonType.Normal && ParentButton.ButtonType != ButtonType.Label)
            {
                return OpResult;
            }

            var res = global::AtlasCore.Refactor.RubiconRefactorInterfaces.MessageBox.Show(hm("body"), hm("title"),
                global::AtlasCore.Refactor.RubiconRefactorInterfaces.MessageBoxButtons.YesNoCancel,
                "dialogButton.cancel", hm("buttons.replace"), hm("buttons.addTo"));
            switch (res)
            {
                // Yes on a Label button embeds, possibly resizes and centers the symbol. It
                // returns AddTo, leaving the insertion to the caller.
                case DialogReturn.Yes when ParentButton.ButtonType == ButtonType.Label:
                {
                    var fontDescr = ParentButton.PropertyFont;
                    var byId = ParentButton.GetTextFormattingStyle();
                    var text = ParentButton.GetText(GetTextType.Normal);
                    var insertPos = ParentButton.GetInsertPos(ParentButton.ScreenRect);
                    ChildSmartSym.SymbolRef = EmbedMySymbolsItem(ChildSmartSym.SymbolRef, ParentButton);
                    // Resizes only when the symbol is at least as wide or as tall as the client
                    // area. A 200x80 area gives 100x100, a 120x120 area gives 60x60, and a 60x90
                    // area gives 50x50.
                    if (ChildSmartSym.Size.Width >= ParentButton.ClientRect.Width ||
                        ChildSmartSym.Size.Height >= ParentButton.ClientRect.Height)
                    {
                        if (ParentButton.ClientRect.Height >= ParentButton.ClientRect.Width)
                        {
                            if (ParentButton.ClientRect.Height >= 100)
                            {
                                ChildSmartSym.Size = new Size(ParentButton.ClientRect.Height / 2,
                                    ParentButton.ClientRect.Height / 2);
                            }
                        }

                        if (ParentButton.ClientRect.Width >= ParentButton.ClientRect.Height)
                        {
                            if (ParentButton.ClientRect.Width >= 100)
                            {
                                ChildSmartSym.Size = new Size(ParentButton.ClientRect.Width / 2,
                                    ParentButton.ClientRect.Width / 2);
                            }
                            else
                            {
                                ChildSmartSym.Size = new Size(50, 50);
                            }
                        }
                        else if (ParentButton.ClientRect.Height < 100)
                        {
                            ChildSmartSym.Size = new Size(50, 50);
                        }
                    }

                    ChildSmartSym.SymbolLayout = SmartSymLayout.Middle;
                    OpResult = ButtonPlacementOpResult.AddTo;
                    break;
                }
                // Yes on a Normal button converts it to a Label type with centered symbols. It can
                // add a Label child carrying the old text, then inserts the dropped symbol itself.
                case DialogReturn.Yes:
                {
                    var fontDescr = ParentButton.PropertyFont;
                    var byId = ParentButton.GetTextFormattingStyle();
                    var text = ParentButton.GetText(GetTextType.Normal);
                    var smartSymbol = ParentButton.SmartSymbol;
                    var showLabel = smartSymbol.IsLabelVisible && !string.IsNullOrWhiteSpace(text);
                    var labelTop = 0;
                    var labelLeft = 0;
                    // The label spans the client width inside both borders, so a width of 120 with
                    // border 2 gives 116.
                    var labelWidth = ParentButton.ClientRect.Width - 2 * (int) ParentButton.BorderWidth;
                    if (ParentButton.SymbolLayout == SmartSymLayout.Below ||
                        ParentButton.SymbolLayout == SmartSymLayout.Above)
                    {
                        // For Below, the label sits two point-sizes plus the border above the
                        // bottom: height 100, 12 pt and border 2 give 74. For other layouts it
                        // sits at 0.
                        labelTop = ParentButton.SymbolLayout == SmartSymLayout.Below
                            ? (int) (ParentButton.ClientRect.Height - fontDescr.PtSize * 2.0 -
                                     (int) ParentButton.BorderWidth)
                            : 0;
                    }

                    // The label height is the font's point size plus 10.
                    var labelRect = new Rectangle(labelLeft, labelTop, labelWidth, (int) fontDescr.PtSize + 10);

                    ChildSmartSym.SymbolRef = EmbedMySymbolsItem(ChildSmartSym.SymbolRef, ParentButton);
                    ChildSmartSym.SymbolLayout = SmartSymLayout.Middle;
                    ParentButton.SymbolLayout = SmartSymLayout.Middle;
                    ParentButton.ButtonType = ButtonType.Label;
                    // A label is added only when the existing symbol shows its label and the text
                    // is not blank.
                    if (showLabel)
                    {
                        var label = new Label(ParentButton.MainWindow, text, byId, HorizontalJust.Center,
                            VerticalJust.Top, labelRect);
                        ParentButton.AddChild(label);
                        label.HorizontalAlignment = HorizontalAlign.Center;
                        label.AutoGrow = AutogrowLabel.HeightV5;
                    }

                    // This reduces to labelTop, so sideLen is the label's top, with a floor of 50.
                    var symbolHeight = ParentButton.ClientRect.Height - (ParentButton.ClientRect.Height - labelTop);
                    int sideLen;
                    // With labelTop 74, both the button's existing symbol height and sideLen
                    // become 74. With Above layout, labelTop is 0, so both become 50.
                    if (symbolHeight > 50)
                    {
                        smartSymbol.Size = new Size(smartSymbol.Size.Width, symbolHeight);
                        sideLen = symbolHeight;
                    }
                    else
                    {
                        sideLen = 50;
                        smartSymbol.Size = new Size(smartSymbol.Size.Width, 50);
                    }

                    var insertPos = ParentButton.GetInsertPos(ParentButton.ScreenRect);
                    // Uses the same size rules as the Label case, but a small client area falls
                    // back to sideLen instead of a fixed 50.
                    if (ChildSmartSym.Size.Width >= ParentButton.ClientRect.Width ||
                        ChildSmartSym.Size.Height >= ParentButton.ClientRect.Height)
                    {
                        if (ParentButton.ClientRect.Height >= ParentButton.ClientRect.Width)
                        {
                            if (ParentButton.ClientRect.Height >= 100)
                            {
                                ChildSmartSym.Size = new Size(ParentButton.ClientRect.Height / 2,
                                    ParentButton.ClientRect.Height / 2);
                            }
                        }

                        if (ParentButton.ClientRect.Width >= ParentButton.ClientRect.Height)
                        {
                            if (ParentButton.ClientRect.Width >= 100)
                            {
                                ChildSmartSym.Size = new Size(ParentButton.ClientRect.Width / 2,
                                    ParentButton.ClientRect.Width / 2);
                            }
                            else
                            {
                                ChildSmartSym.Size = new Size(sideLen, sideLen);
                            }
                        }
                        else
                        {
                            ChildSmartSym.Size = new Size(sideLen, sideLen);
                        }
                    }

                    // The symbol goes to the inner top-left corner just inside the border,
                    // replacing the position computed above.
                    insertPos.X = (int) ParentButton.BorderWidth;
                    insertPos.Y = (int) ParentButton.BorderWidth;
                    ParentButton.InsertAtPos(ChildSmartSym, insertPos, OrigParent);
                    ParentButton.Invalidate();
                    // AddToHandled tells the caller the insertion has already been done here,
                    // unlike AddTo.
                    OpResult = ButtonPlacementOpResult.AddToHandled;

                    break;
                }
                // On replace, a Label-type button goes back to Normal: its children, including any
                // label added earlier, are removed and the symbol layout returns to Below.
                case DialogReturn.No:
                    OpResult = ButtonPlacementOpResult.Replace;
                    if (ParentButton.ButtonType == ButtonType.Label)
                    {
                        ParentButton.RemoveChildren();
                        ParentButton.SymbolLayout = SmartSymLayout.Below;
                        ParentButton.ButtonType = ButtonType.Normal;
                    }

                    break;
                case DialogReturn.Cancel:
                    OpResult = ButtonPlacementOpResult.Canceled;
                    break;
            }

            return OpResult;
        }

        private SymbolReference EmbedMySymbolsItem(SymbolReference symbolRef, Atom parentButton)
        {
            // Leaves the reference unchanged when it has no identifier, when there is no button,
            // or when the current window is not in Design mode.
            if (symbolRef?.Identifier == null || parentButton == null)
            {
                return symbolRef;
            }

            if (parentButton.AppMngr.AppUI.CurrentWindow.Mode != ApplicationMode.Design)
            {
                return symbolRef;
            }

            // The id is the integer after the first colon. When that part is missing or not
            // numeric, the whole identifier is parsed, and 0 remains if that fails too. So
            // "lib:1000005" gives 1000005 and "42" gives 42.
            var identifierParts = symbolRef.Identifier.Split(':');
            if (identifierParts.Length < 2 || !int.TryParse(identifierParts[1], out var slSymbolId))
            {
                int.TryParse(symbolRef.Identifier, out slSymbolId);
            }

            // Ids below 1000000 are returned as they are.
            if (slSymbolId < 1000000)
            {
                return symbolRef;
            }

            var mediaManager = parentButton.AppMngr.AppUI.CurrentWindow.ProjectManager.MediaManager;
            if (mediaManager == null || symbolRef == null)
            {
                return symbolRef;
            }

            // Renders the symbol at its native size and stores it as a linked image under a new
            // GUID name. An empty result keeps the original reference; otherwise a new reference
            // to the stored image is returned.
            var createLinkedImage = mediaManager.CreateLinkedImage(
                symbolRef.GetLibraryBitmap(symbolRef.GetNativeWidth(), symbolRef.GetNativeHeight()),
                System.Guid.NewGuid().ToString());
            return string.IsNullOrEmpty(createLinkedImage)
                ? symbolRef
                : new SymbolReference(createLinkedImage, 0, mediaManager);
        }

        /// <summary>
        /// Builds localization keys, e.g. hm("title") gives "editor.buttonSymbolReplacement.title".
        /// </summary>
        internal static string hm(string name) => "editor.buttonSymbolReplacement." + name;
    }
}
