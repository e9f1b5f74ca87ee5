/*
 * Defines how a theme draws its buttons. The constructor registers fifteen button subclasses, and
 * each gets an id in the Buttons group whose last part is a ButtonSubClassId value. Each subclass
 * constructor runs after its base constructor, so it can overwrite the inherited _prop defaults
 * with its own colors, border and shape. Buttons derived from BaseButton take a toolbar flag that
 * sets only the border width. Buttons derived from BaseButtonToolbar keep two extra property sets,
 * and Draw picks among the three sets based on ControlState.
 */
using PelteMex.Core;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using System.Drawing;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class SystemPagesButtonClass : ThemeButtonClass
    {
        /// <summary>
        /// These values become the last part of each ThemeSubClassId. Only Plain is pinned to 0,
        /// and the rest count up in declaration order: Overview is 8, Toolbar is 13 and ToolbarDark
        /// is 14. Inserting or reordering members therefore changes the ids of every member after
        /// that point.
        /// </summary>
        internal enum ButtonSubClassId
        {
            Plain = 0,
            Primary,
            Positive,
            Negative,
            PlainToolbar,
            PrimaryToolbar,
            PositiveToolbar,
            NegativeToolbar,
            Overview,
            Optional,
            OptionalToolbar,
            ToolbarContainerMain,
            ToolbarContainerEdit,
            Toolbar,
            ToolbarDark,

        } // ButtonSubClassId

        /// <summary>
        /// Plain, Primary, Positive, Negative and Optional are each registered twice under
        /// different ids, once with toolbar false and once with true. The remaining five classes
        /// take no toolbar flag and are registered once each.
        /// </summary>
        public SystemPagesButtonClass(Theme theme)
          : base(theme)
        {
            AddSubClass(new ButtonPlain(this, new ThemeSubClassId(ThemeSubClassGroup.Buttons, 0, (int)ButtonSubClassId.Plain), false));
            AddSubClass(new ButtonPrimary(this, new ThemeSubClassId(ThemeSubClassGroup.Buttons, 0, (int)ButtonSubClassId.Primary), false));
            AddSubClass(new ButtonPositive(this, new ThemeSubClassId(ThemeSubClassGroup.Buttons, 0, (int)ButtonSubClassId.Positive), false));
            AddSubClass(new ButtonNegative(this, new ThemeSubClassId(ThemeSubClassGroup.Buttons, 0, (int)ButtonSubClassId.Negative), false));
            AddSubClass(new ButtonPlain(this, new ThemeSubClassId(ThemeSubClassGroup.Buttons, 0, (int)ButtonSubClassId.PlainToolbar), true));
            AddSubClass(new ButtonPrimary(this, new ThemeSubClassId(ThemeSubClassGroup.Buttons, 0, (int)ButtonSubClassId.PrimaryToolbar), true));
            AddSubClass(new ButtonPositive(this, new ThemeSubClassId(ThemeSubClassGroup.Buttons, 0, (int)ButtonSubClassId.PositiveToolbar), true));
            AddSubClass(new ButtonNegative(this, new ThemeSubClassId(ThemeSubClassGroup.Buttons, 0, (int)ButtonSubClassId.NegativeToolbar), true));
            AddSubClass(new ButtonOverview(this, new ThemeSubClassId(ThemeSubClassGroup.Buttons, 0, (int)ButtonSubClassId.Overview)));
            AddSubClass(new ButtonOptional(this, new ThemeSubClassId(ThemeSubClassGroup.Buttons, 0, (int)ButtonSubClassId.Optional), false));
            AddSubClass(new ButtonOptional(this, new ThemeSubClassId(ThemeSubClassGroup.Buttons, 0, (int)ButtonSubClassId.OptionalToolbar), true));
            AddSubClass(new ButtonToolbarContainerMain(this, new ThemeSubClassId(ThemeSubClassGroup.Buttons, 0, (int)ButtonSubClassId.ToolbarContainerMain)));
            AddSubClass(new ButtonToolbarContainerEdit(this, new ThemeSubClassId(ThemeSubClassGroup.Buttons, 0, (int)ButtonSubClassId.ToolbarContainerEdit)));
            AddSubClass(new ButtonToolbar(this, new ThemeSubClassId(ThemeSubClassGroup.Buttons, 0, (int)ButtonSubClassId.Toolbar)));
            AddSubClass(new ButtonToolbarDark(this, new ThemeSubClassId(ThemeSubClassGroup.Buttons, 0, (int)ButtonSubClassId.ToolbarDark)));
        } // ctor

        class BaseButton : ThemedButton
        {
            /// <summary>
            /// Sets defaults that every derived constructor runs before its own body, so a derived
            /// class only needs to set the properties it wants to change.
            /// </summary>
            public BaseButton(ThemeClass themeClass, string name, ThemeSubClassId id, bool toolbar)

             : base(themeClass, name, id)
      		{
                _prop.FontColor = new ThemeColorRef(Color.Black);
                _prop.BgColor = new ThemeColorRef(Color.White);
                _prop.BgGradient = ThemeGradient.None;
                _prop.BorderColor = new ThemeColorRef(Color.Gray);
                
                // Both branches set RoundedPixels15, so the flag changes only the border width: 0
                // for toolbar buttons and 1 for the rest.
                if (toolbar)
                {
                    _prop.BorderWidth = 0;
                    _prop.Shape = ShapeType.RoundedPixels15;
                }
                else
                {
                    _prop.BorderWidth = 1;
                    _prop.Shape = ShapeType.RoundedPixels15;
                }
            }

            /// <summary>
            /// Always draws with this subclass's own _prop, together with the caller's props and
            /// state, so this method gives no separate look per state.
            /// </summary>
            public override void Draw(
                Drawing.Shapes.ShapeDrawer drawer,
                Rectangle rect,
                ThemeProp props,
                ControlState state)
            {
                ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
            }
        }

        /// <summary>
        /// Replaces the inherited shape with RoundedPixels4. It keeps the border width from
        /// BaseButton, so the toolbar variant still has a 0 border and the other variant a 1
        /// border.
        /// </summary>
        class ButtonPlain : BaseButton
        {
            public ButtonPlain(ThemeClass themeClass, ThemeSubClassId id, bool toolbar)
                : base(themeClass, "Default Button", id, toolbar)
            {
                _prop.FontColor = new ThemeColorRef(Color.Black, 0);
                _prop.BgColor = new ThemeColorRef(Color.White);
                _prop.BgGradient = ThemeGradient.None;
                _prop.BorderColor = new ThemeColorRef(Color.Black, 0);
                _prop.Shape = ShapeType.RoundedPixels4;
            }
		}

        /// <summary>
        /// Green background and border with white text, keeping the RoundedPixels15 shape. These
        /// values are identical to ButtonPositive's, so the two look the same unless something
        /// outside these constructors changes one of them.
        /// </summary>
        class ButtonPrimary : BaseButton
        {
            public ButtonPrimary(ThemeClass themeClass, ThemeSubClassId id, bool toolbar)
                : base(themeClass, "Primary Button", id, toolbar)
            {
                _prop.FontColor = new ThemeColorRef(Color.White, 0);
                _prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 0, 175, 102));
                _prop.BgGradient = ThemeGradient.None;
                _prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 0, 175, 102));
                _prop.Shape = ShapeType.RoundedPixels15;
            }
		}

        /// <summary>
        /// Its settings match ButtonPrimary value for value; only the display name passed to the
        /// base differs.
        /// </summary>
        class ButtonPositive : BaseButton
        {
            public ButtonPositive(ThemeClass themeClass, ThemeSubClassId id, bool toolbar)
                : base(themeClass, "Positive Button", id, toolbar)
            {
                _prop.FontColor = new ThemeColorRef(Color.White, 0);
                _prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 0, 175, 102));
                _prop.BgGradient = ThemeGradient.None;
                _prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 0, 175, 102));
                _prop.Shape = ShapeType.RoundedPixels15;
            }
		}

        /// <summary>
        /// Uses the same colors as ButtonPlain but keeps the RoundedPixels15 shape, where
        /// ButtonPlain uses RoundedPixels4.
        /// </summary>
        class ButtonNegative : BaseButton
        {
            public ButtonNegative(ThemeClass themeClass, ThemeSubClassId id, bool toolbar)
                : base(themeClass, "Negative Button", id, toolbar)
            {
                _prop.FontColor = new ThemeColorRef(Color.Black, 0);
                _prop.BgColor = new ThemeColorRef(Color.White);
                _prop.BgGradient = ThemeGradient.None;
                _prop.BorderColor = new ThemeColorRef(Color.Black, 0);
                _prop.Shape = ShapeType.RoundedPixels15;
            }
		}

        /// <summary>
        /// Derives from ThemedButton rather than BaseButton, so it gets no toolbar flag and sets
        /// its own border width of 1. It uses a bottom-up gradient between two light grays.
        /// </summary>
        class ButtonOverview : ThemedButton
        {
            public ButtonOverview(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Overview Button", id)
            {
                _prop.FontColor = new ThemeColorRef(Color.FromArgb(255, 45, 45, 45),0);
                _prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 241, 241, 241));
                _prop.BgGradientColor = new ThemeColorRef(Color.FromArgb(255, 236, 236, 236));
                _prop.BgGradient = ThemeGradient.BottomUp;
                _prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 204, 204, 204));
                _prop.BorderWidth = 1;
                _prop.Shape = ShapeType.RoundedPixels4;
            }

            /// <summary>
            /// Only the Shape rectangle is computed by the base class. Every other rectangle type
            /// returns the input rect unchanged, so any content area equals the full button bounds.
            /// </summary>
            public override Rectangle GetRect(
                ThemeRect rectType,
                Rectangle rect,
                ThemeProp props)
            {
                switch (rectType)
                {
                    case ThemeRect.Shape:
                        return base.GetRect(rectType, rect, props);
                    default:
                        return rect;
                }
            }

            public override void Draw(
                Drawing.Shapes.ShapeDrawer drawer,
                Rectangle rect,
                ThemeProp props,
                ControlState state)
            {
                ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
            }
		}

        /// <summary>
        /// Sets no Shape or BorderWidth of its own, so both come from BaseButton. For example,
        /// OptionalToolbar ends up as RoundedPixels15 with border 0, and Optional as
        /// RoundedPixels15 with border 1. Its dark background uses a bottom-up gradient toward an
        /// even darker color that also serves as the border color.
        /// </summary>
        class ButtonOptional : BaseButton
        {
            public ButtonOptional(ThemeClass themeClass, ThemeSubClassId id, bool toolbar)
                : base(themeClass, "Optional Button (e.g. Back, Cancel)", id, toolbar)
            {
                _prop.FontColor = new ThemeColorRef(Color.FromArgb(255, 138, 138, 138));
                _prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 50, 50, 50));
                _prop.BgGradientColor = new ThemeColorRef(Color.FromArgb(255, 19, 19, 19));

                _prop.BgGradient = ThemeGradient.BottomUp;
                _prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 19, 19, 19));
            }
		}
        
        /// <summary>
        /// A flat rectangle with a zero-width border and a transparent font color. It differs from
        /// ButtonToolbarContainerEdit only in its background color.
        /// </summary>
        class ButtonToolbarContainerMain : ThemedButton
        {
            public ButtonToolbarContainerMain(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Toolbar Container - main", id)
            {
                _prop.FontColor = new ThemeColorRef(Color.Transparent, 0);
                _prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 64, 64, 64));
                _prop.BgGradient = ThemeGradient.None;
                _prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 204, 204, 204));
                _prop.BorderWidth = 0;
                _prop.Shape = ShapeType.Rectangle;
            }

            public override void Draw(
                Drawing.Shapes.ShapeDrawer drawer,
                Rectangle rect,
                ThemeProp props,
                ControlState state)
            {
                ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
            }
        }

        /// <summary>
        /// Same settings as ButtonToolbarContainerMain except for a bluish dark background.
        /// </summary>
        class ButtonToolbarContainerEdit : ThemedButton
        {
            public ButtonToolbarContainerEdit(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Toolbar Container - edit", id)
            {
                _prop.FontColor = new ThemeColorRef(Color.Transparent, 0);
                _prop.BgColor = new ThemeColorRef(Color.FromArgb(255, 35, 46, 57));
                _prop.BgGradient = ThemeGradient.None;
                _prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 204, 204, 204));
                _prop.BorderWidth = 0;
                _prop.Shape = ShapeType.Rectangle;
            }
            
            public override void Draw(
                Drawing.Shapes.ShapeDrawer drawer,
                Rectangle rect,
                ThemeProp props,
                ControlState state)
            {
                ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
            }
        }

        class BaseButtonToolbar : ThemedButton
        {

            /// <summary>
            /// These sets are created in the constructor and are protected, so a derived
            /// constructor such as ButtonToolbarDark can change them after this constructor has
            /// filled them in.
            /// </summary>
            protected ThemeProp _hotProp = null;
            protected ThemeProp _downProp = null;

            public BaseButtonToolbar(ThemeClass themeClass, string name, ThemeSubClassId id)
                : base(themeClass, name, id)
            {
                // The normal state has a transparent background and border, so the button shows
                // whatever lies behind it until it is hot or pressed.
                _prop.FontColor = new ThemeColorRef(Color.White, 0);
                _prop.FontSize = 9;

                _prop.BgColor = new ThemeColorRef(Color.Transparent);
                _prop.BgGradient = ThemeGradient.None;
                _prop.BorderColor = new ThemeColorRef(Color.Transparent);
                _prop.BorderWidth = 1;
                _prop.Shape = ShapeType.Rectangle;

                // The hot state uses a black background and a white border.
                _hotProp = new ThemeProp(_theme);
                _hotProp.FontColor = new ThemeColorRef(Color.White, 0);
                _hotProp.FontSize = 9;
                _hotProp.BgColor = new ThemeColorRef(Color.Black);
                _hotProp.BgGradient = ThemeGradient.None;
                _hotProp.BorderColor = new ThemeColorRef(Color.White);
                _hotProp.BorderWidth = 1;
                _hotProp.Shape = ShapeType.Rectangle;

                // The down state matches the hot state except that its border is transparent, so a
                // pressed button loses the white outline.
                _downProp = new ThemeProp(_theme);
                _downProp.FontColor = new ThemeColorRef(Color.White, 0);
                _downProp.FontSize = 9;
                _downProp.BgColor = new ThemeColorRef(Color.Black);
                _downProp.BgGradient = ThemeGradient.None;
                _downProp.BorderColor = new ThemeColorRef(Color.Transparent);
                _downProp.BorderWidth = 1;
                _downProp.Shape = ShapeType.Rectangle;
            }

            /// <summary>
            /// Down uses _downProp and Hot uses _hotProp. Any other state, including those not
            /// named here, falls back to _prop.
            /// </summary>
            public override void Draw(
                Drawing.Shapes.ShapeDrawer drawer,
                Rectangle rect,
                ThemeProp props,
                ControlState state)
            {
                switch (state)
                {
                    case ControlState.Down:
                        ThemeHelper.DrawThemeShape(drawer, rect, _downProp, props, state);
                        break;
                    case ControlState.Hot:
                        ThemeHelper.DrawThemeShape(drawer, rect, _hotProp, props, state);
                        break;
                    default:
                        ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
                        break;
                }
            }
        }

        class ButtonToolbar : BaseButtonToolbar
        {
            public ButtonToolbar(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Toolbar Button", id)
            {
            }

            /// <summary>
            /// Builds a fresh ThemeProp whose only setting is a dark gray background and passes it
            /// to the base in place of the caller's props. Because the normal state is transparent
            /// with white text, this gives the preview a dark backdrop.
            /// </summary>
            public override void DrawPreview(
                Drawing.Shapes.ShapeDrawer drawer, 
                Rectangle rect, 
                ThemeProp props, 
                ControlState state)
            {
                ThemeProp previewProp = new ThemeProp(_theme);
                previewProp.BgColor = new ThemeColorRef(Color.FromArgb(255, 64, 64, 64));

                base.DrawPreview(drawer, rect, previewProp, state);
            }
        }

        /// <summary>
        /// Turns the normal and hot backgrounds black. The down background is already black from
        /// the base, so all three states share a black fill, and only the hot state's white border
        /// and the down state's transparent one tell them apart.
        /// </summary>
        class ButtonToolbarDark : BaseButtonToolbar
        {
            public ButtonToolbarDark(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Toolbar Button - dark", id)
            {
                _prop.BgColor = new ThemeColorRef(Color.Black);
                _hotProp.BgColor = new ThemeColorRef(Color.Black);
            }
        }
	}
}
