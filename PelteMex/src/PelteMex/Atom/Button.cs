/*
 * A pressable container atom whose label is drawn by a private Label, which is rebuilt from the
 * markup text only when the two differ. Mouse down sets a pressed flag, and mouse up clears it and
 * calls Select, which raises OnButtonSelect and then runs the Selected script; a Cancel selection
 * clears the flag without selecting. The button's own XML element stores the text, symbol
 * reference, button type and prediction tags beside the AtomOpen element, so layout, grid and
 * children load and save through the base class. CopyOrClone copies the text, type and tags,
 * clones the symbol reference and takes the Image as it is.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

using PelteMex.AtlasCore.Base.Input;
using PelteMex.Atom.Render;
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.Themes;

namespace PelteMex.Atom
{
	/// <summary>
	/// A pressable atom with a label and a symbol. Pressing shows it pressed; releasing it over the
	/// button selects it: OnButtonSelect is raised and the button's Selected script runs.
	/// </summary>
	public class Button : AtomOpen
	{
		public new static string XmlNode_Object = "button";
		public const string XmlNode_Text = "text";
		public const string XmlNode_ButtonType = "buttonType";
		public const string XmlNode_PredictionTag = "predictionTag";

		private const string _currentVersion = "1.0";

		private string _text;
		private SymbolReference _symbolRef;
		private bool _pressed;
		// The label the button draws over its background; no child, so it is neither saved, copied nor hit.
		private readonly Label _caption;

		public event EventHandler<MouseEventArgs> OnButtonSelect;

		public Button(MainWindow mainWindow)
			: base(mainWindow)
		{
			// The caption is centered both ways; its box starts empty and is set from the client
			// rectangle each time the children are drawn.
			_caption = new Label(mainWindow, null, null, HorizontalJust.Center, VerticalJust.Center, Rectangle.Empty) { MyParent = this, Capabilities = Capability.None };
			_caption.GenerateUniqueId(false);
		}

		/// <summary>
		/// The label filling the client area under the children, when the button has a text.
		/// </summary>
		public override IEnumerable<Atom> ChildrenForDrawing
		{
			get
			{
				// With no text, only the real children are drawn, and the caption keeps whatever
				// it last held.
				if (string.IsNullOrEmpty(_text))
				{
					return Children;
				}
				// Comparing the caption's markup with _text keeps the format and markup from being
				// reset on every draw; the format is set before the text so the new markup takes
				// it.
				if (_caption.GetText(GetTextType.TextMarkup) != _text)
				{
					_caption.SetTextFormat(GetTextFormattingStyle());
					_caption.SetMarkupText(_text);
				}
				// The box is set on every call, so the caption follows resizes and fills the
				// client size from (0, 0).
				_caption.BoundingBox = new Rectangle(Point.Empty, ClientRect.Size);
				// Putting the caption first puts it at the bottom of the z-order, under every
				// child.
				return new Atom[] { _caption }.Concat(Children);
			}
		}

		public override ThemeClassType ClassType
		{
			get { return ThemeClassType.Button; }
		}

		public override string XmlNode_ObjectProp
		{
			get { return XmlNode_Object; }
		}

		public override string FriendlyObjectName
		{
			get { return "Button"; }
		}

		public override ScriptEventType SupportedEventTypes
		{
			get { return base.SupportedEventTypes | ScriptEventType.Selected; }
		}

		public override ScriptEventType DefaultEventType
		{
			get { return ScriptEventType.Selected; }
		}

		public string Text
		{
			get { return _text; }
			set
			{
				_text = value;
				Invalidate();
			}
		}

		public SymbolReference SymbolRef
		{
			get { return _symbolRef; }
			set
			{
				_symbolRef = value;
				Invalidate();
			}
		}

		/// <summary>
		/// An image drawn on the button that is not saved with it.
		/// </summary>
		public IImage Image { get; set; }

		public ButtonType ButtonType { get; set; }

		/// <summary>
		/// Tags that group word-prediction buttons; null when the button has none.
		/// </summary>
		public List<string> PredictionTags { get; set; }

		public ControlState State
		{
			// Disabled wins over pressed: a disabled button reports Disabled even while _pressed
			// is set.
			get { return PressState(_pressed); }
		}

		public void SetContent(SymbolReference symbolRef, string label)
		{
			// Both fields are set directly rather than through the Text and SymbolRef setters, so
			// only one Invalidate is done.
			_symbolRef = symbolRef;
			_text = label;
			Invalidate();
		}

		public override string GetText(GetTextType type, bool includeFormatting, bool includeCode, bool includeSpeech)
		{
			// Every text type and flag gives the same raw _text, which may be null.
			return _text;
		}

		public override void SetText(string text, bool isUserText, SymbolateType symbolateType)
		{
			// The user-text and symbolate arguments are ignored; the text goes through the Text
			// setter so that the button redraws.
			Text = text;
		}

		public override void OnMouseDown(MouseEventArgs e)
		{
			_pressed = true;
			Invalidate();
		}

		/// <summary>
		/// Selects the button when it was pressed; a release that did not start on it does nothing.
		/// </summary>
		public override void OnMouseUp(MouseEventArgs e)
		{
			if (!_pressed)
			{
				return;
			}
			// The flag is cleared and the redraw requested before Select, so handlers and the
			// script see the button as released.
			_pressed = false;
			Invalidate();
			Select(e);
		}

		public override void OnSelect(OnSelectType type, Atom selected, int id, MouseEventArgs e)
		{
			// Cancel only undoes the press and does not reach the base; every other selection type
			// goes on to the base handling.
			if (type == OnSelectType.Cancel)
			{
				_pressed = false;
				Invalidate();
				return;
			}
			base.OnSelect(type, selected, id, e);
		}

		/// <summary>
		/// Raises OnButtonSelect and runs the Selected script.
		/// </summary>
		public void Select(MouseEventArgs e)
		{
			// Handlers run first and the script after; with no subscribers only the script runs.
			OnButtonSelect?.Invoke(this, e);
			HandleEvent(ScriptEventType.Selected);
		}

		/// <summary>
		/// The properties the designer's property pane shows for a button.
		/// </summary>
		public override IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
		{
			yield return new AtomPropertyDef("Text", AtomPropertyType.Text);
			yield return new AtomPropertyDef("Font", AtomPropertyType.Font);
			yield return new AtomPropertyDef("TextColor", AtomPropertyType.FontColor);
			yield return new AtomPropertyDef("Shape", AtomPropertyType.Shape);
			yield return new AtomPropertyDef("BgColor", AtomPropertyType.BgColor);
			yield return new AtomPropertyDef("BgGradient", AtomPropertyType.BgGradient);
			yield return new AtomPropertyDef("BgGradientColor", AtomPropertyType.BgGradientColor);
			yield return new AtomPropertyDef("BorderColor", AtomPropertyType.BorderColor);
			yield return new AtomPropertyDef("BorderWidth", AtomPropertyType.BorderWidth);
			yield return new AtomPropertyDef("BorderStyle", AtomPropertyType.BorderStyle);
			yield return new AtomPropertyDef("ButtonType", AtomPropertyType.ButtonType);
			yield return new AtomPropertyDef("Hidden", AtomPropertyType.Hidden);
			yield return new AtomPropertyDef("Disabled", AtomPropertyType.Disabled);
			yield return new AtomPropertyDef(XmlNode_Locked, AtomPropertyType.Locked);
			yield return new AtomPropertyDef("Name", AtomPropertyType.ObjectName);
			yield return new AtomPropertyDef("Events", AtomPropertyType.Events);
			yield return new AtomPropertyDef("AudioCue", AtomPropertyType.Generic);
			// The layout entries from GetGroupProps follow the seventeen button entries above.
			foreach (AtomPropertyDef prop in GetGroupProps())
			{
				yield return prop;
			}
		}

		public override bool Load(XPathNavigator node, bool bDisplay)
		{
			// Tags are gathered locally and assigned after the loop, so a file with no
			// predictionTag elements leaves PredictionTags null rather than empty.
			List<string> tags = null;
			XPathNodeIterator nodes = node.SelectChildren(XPathNodeType.Element);
			while (nodes.MoveNext())
			{
				XPathNavigator child = nodes.Current;
				// Each value comes from the XmlAttr_Value attribute; an element without it gives
				// the empty string.
				string value = child.GetAttribute(XmlAttr_Value, string.Empty);
				if (string.Equals(child.Name, XmlNode_Text, StringComparison.OrdinalIgnoreCase))
				{
					_text = value;
				}
				else if (string.Equals(child.Name, SymbolReference.XmlNode_Root, StringComparison.OrdinalIgnoreCase))
				{
					// The symbol reference is built from its own element together with the main
					// window's media manager.
					_symbolRef = new SymbolReference(child, MainWindow.MediaManager);
				}
				else if (string.Equals(child.Name, XmlNode_ButtonType, StringComparison.OrdinalIgnoreCase))
				{
					ButtonType = (ButtonType)TextConverter.Enum(typeof(ButtonType), value, ButtonType.Standard);
				}
				else if (string.Equals(child.Name, XmlNode_PredictionTag, StringComparison.OrdinalIgnoreCase))
				{
					// Each predictionTag element adds one tag, in file order; repeats are kept.
					tags = tags ?? new List<string>();
					tags.Add(value);
				}
				else if (string.Equals(child.Name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))
				{
					// base.XmlNode_ObjectProp is AtomOpen's element name, atomOpen, and
					// AtomOpen.Load reads the layout, grid, children and base atom values from it.
					// Elements with any other name are skipped.
					base.Load(child, bDisplay);
				}
			}
			PredictionTags = tags;
			// Load returns true even when no atomOpen element was found.
			return true;
		}

		public override void Save(XmlWriter writer)
		{
			writer.WriteStartElement(XmlNode_Object);
			writer.WriteAttributeString(XmlAttr_Version, _currentVersion);
			writer.WriteAttributeString(XmlNode_Name, Name);
			// A null text writes no element and loads back null; an empty text is written and
			// loads back empty.
			if (_text != null)
			{
				WriteXmlValue(writer, XmlNode_Text, _text);
			}
			if (_symbolRef != null)
			{
				_symbolRef.Save(writer);
			}
			WriteXmlValue(writer, XmlNode_ButtonType, ButtonType.ToString());
			// Each tag gets its own element; an empty list writes none, so it loads back as null.
			if (PredictionTags != null)
			{
				foreach (string tag in PredictionTags)
				{
					WriteXmlValue(writer, XmlNode_PredictionTag, tag);
				}
			}
			// The atomOpen element goes last inside the button element; Load matches elements by
			// name, so their order does not matter when reading.
			base.Save(writer);
			writer.WriteEndElement();
		}

		protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
		{
			// The base copies the layout and, for a full copy, the children first; the caption is
			// not a child, so the copy's caption is rebuilt from _text on its next draw.
			base.CopyOrClone(sourceAtom, isCopy, fullCopy);
			Button source = sourceAtom as Button;
			if (source == null)
			{
				return;
			}
			_text = source._text;
			// The symbol reference is cloned and the tag list copied, so the two buttons can
			// change them apart; _pressed is not copied, so a copy starts released.
			_symbolRef = source._symbolRef?.Clone();
			Image = source.Image;
			ButtonType = source.ButtonType;
			PredictionTags = source.PredictionTags == null ? null : new List<string>(source.PredictionTags);
		}
	}
}
