/*
 * Models a check box or radio button atom. A press followed by a release sets the check state
 * through Checked, which unchecks sibling radio buttons, redraws, and then the Selected script
 * runs. Load and Save read and write the state as child elements of a checkbox element, with the
 * base atom's properties nested inside it. CopyOrClone copies the same fields from another
 * checkbox. Load and CopyOrClone set the check flag directly, so they skip sibling unchecking and
 * PostCheckChanged.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;

using PelteMex.AtlasCore.Base.Input;
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.Themes;

namespace PelteMex.Atom
{
	/// <summary>
	/// A check box or radio button. Selecting a check box toggles it; selecting a radio button checks
	/// it and unchecks the other radio buttons of its parent. Each change runs the Selected script.
	/// </summary>
	public class Checkbox : AtomOpen
	{
		public new static string XmlNode_Object = "checkbox";
		public const string XmlNode_Checked = "checked";
		public const string XmlNode_CheckboxType = "checkboxType";
		public const string XmlNode_ShowFrame = "showFrame";
		public const string XmlNode_Text = "text";

		private const string _currentVersion = "1.0";

		/// <summary>
		/// Backs both Checked and IsChecked. Writing this field directly skips the sibling pass,
		/// Invalidate and PostCheckChanged.
		/// </summary>
		private bool _checked;
		/// <summary>
		/// Set by a press and cleared by the next release. A release that follows no press on this
		/// atom does nothing.
		/// </summary>
		private bool _pressed;

		public Checkbox(MainWindow mainWindow)
			: base(mainWindow)
		{
			SymbolVisible = true;
			ShowFrame = true;
		}

		public override ThemeClassType ClassType
		{
			get { return ThemeClassType.StateControl; }
		}

		public override string XmlNode_ObjectProp
		{
			get { return XmlNode_Object; }
		}

		public override string FriendlyObjectName
		{
			get { return "Checkbox"; }
		}

		public override ScriptEventType SupportedEventTypes
		{
			get { return base.SupportedEventTypes | ScriptEventType.Selected; }
		}

		public override ScriptEventType DefaultEventType
		{
			get { return ScriptEventType.Selected; }
		}

		public CheckboxType CheckboxType { get; set; }

		public bool Checked
		{
			get { return _checked; }
			set
			{
				// An unchanged value returns here, so re-checking an already checked radio button
				// neither redraws nor calls PostCheckChanged.
				if (_checked == value)
				{
					return;
				}
				_checked = value;
				if (_checked)
				{
					// Only a change to true can affect siblings. Unchecking a radio button by code
					// can leave its group with none checked.
					UncheckOthersIfNeeded();
				}
				Invalidate();
				PostCheckChanged();
			}
		}

		public bool IsChecked
		{
			get { return _checked; }
		}

		/// <summary>
		/// A symbol drawn in place of the theme's check mark; null for the theme's.
		/// </summary>
		public SymbolReference SymbolRef { get; set; }

		public SymbolReference CheckedSymbolRef { get; set; }

		public SymbolReference UncheckedSymbolRef { get; set; }

		public bool MaintainAspect { get; set; }

		/// <summary>
		/// The text beside the check mark, with markup.
		/// </summary>
		public string MarkedUpText { get; set; }

		/// <summary>
		/// The text beside the check mark, without markup.
		/// </summary>
		public string Text
		{
			get { return MarkedUpText == null ? null : TextContent.StripMarkup(MarkedUpText); }
		}

		public bool SymbolVisible { get; set; }

		public bool ShowFrame { get; set; }

		/// <summary>
		/// The square, at the left and as high as the client area, that holds the check mark.
		/// </summary>
		public Rectangle SymFrameRect
		{
			get
			{
				Rectangle client = ClientRect;
				// The square is as wide as the client area is high. Example: a client area at
				// (10,20), 100 wide and 24 high, gives the square (10,20,24,24).
				return new Rectangle(client.X, client.Y, client.Height, client.Height);
			}
		}

		public Rectangle SymImageRect
		{
			get
			{
				Rectangle rect = SymFrameRect;
				// Shrinks each side by an eighth of the side, using integer division. The 24 by 24
				// square at (10,20) becomes (13,23,18,18).
				rect.Inflate(-rect.Width / 8, -rect.Height / 8);
				return rect;
			}
		}

		public ControlState State
		{
			// Depends only on the press flag, not on the check state.
			get { return PressState(_pressed); }
		}

		/// <summary>
		/// A checked radio button unchecks the other radio buttons that share its parent.
		/// </summary>
		public void UncheckOthersIfNeeded()
		{
			// Does nothing for check boxes, for an unchecked button, or for an atom with no
			// parent.
			if (CheckboxType != CheckboxType.Radio || !_checked || Parent == null)
			{
				return;
			}
			foreach (Atom sibling in Parent.Children)
			{
				Checkbox other = sibling as Checkbox;
				if (other != null && other != this && other.CheckboxType == CheckboxType.Radio && other._checked)
				{
					// Writes the sibling's field, not its Checked property. The sibling therefore
					// neither calls PostCheckChanged nor starts a sibling pass of its own.
					other._checked = false;
					other.Invalidate();
				}
			}
		}

		protected virtual void PostCheckChanged()
		{
		}

		public override void OnMouseDown(MouseEventArgs e)
		{
			_pressed = true;
			Invalidate();
		}

		public override void OnMouseUp(MouseEventArgs e)
		{
			if (!_pressed)
			{
				return;
			}
			_pressed = false;
			// A radio button always becomes checked, and a check box toggles. The Selected event
			// still runs when the value did not change, as with an already checked radio button.
			Checked = CheckboxType == CheckboxType.Radio || !_checked;
			HandleEvent(ScriptEventType.Selected);
		}

		public override bool Load(XPathNavigator node, bool bDisplay)
		{
			XPathNodeIterator nodes = node.SelectChildren(XPathNodeType.Element);
			while (nodes.MoveNext())
			{
				XPathNavigator child = nodes.Current;
				string value = child.GetAttribute(XmlAttr_Value, string.Empty);
				if (string.Equals(child.Name, XmlNode_Checked, StringComparison.OrdinalIgnoreCase))
				{
					// Assigns the field, so loading a checked radio button does not uncheck
					// siblings that are already loaded.
					_checked = TextConverter.Bool(value, false);
				}
				else if (string.Equals(child.Name, XmlNode_CheckboxType, StringComparison.OrdinalIgnoreCase))
				{
					// An unreadable type falls back to CheckBox, the default passed to the
					// converter.
					CheckboxType = (CheckboxType)TextConverter.Enum(typeof(CheckboxType), value, CheckboxType.CheckBox);
				}
				else if (string.Equals(child.Name, XmlNode_ShowFrame, StringComparison.OrdinalIgnoreCase))
				{
					ShowFrame = TextConverter.Bool(value, true);
				}
				else if (string.Equals(child.Name, XmlNode_Text, StringComparison.OrdinalIgnoreCase))
				{
					MarkedUpText = value;
				}
				else if (string.Equals(child.Name, SymbolReference.XmlNode_Root, StringComparison.OrdinalIgnoreCase))
				{
					SymbolRef = new SymbolReference(child, MainWindow.MediaManager);
				}
				else if (string.Equals(child.Name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))
				{
					// The base atom's properties come from a nested element named by the base
					// class's node name. Elements with other names are skipped, and fields with no
					// element keep their current values.
					base.Load(child, bDisplay);
				}
			}
			// Returns true whatever the elements held.
			return true;
		}

		public override void Save(XmlWriter writer)
		{
			writer.WriteStartElement(XmlNode_Object);
			// The version attribute is written, but Load does not read it.
			writer.WriteAttributeString(XmlAttr_Version, _currentVersion);
			writer.WriteAttributeString(XmlNode_Name, Name);
			WriteXmlValue(writer, XmlNode_Checked, _checked.ToString());
			WriteXmlValue(writer, XmlNode_CheckboxType, CheckboxType.ToString());
			WriteXmlValue(writer, XmlNode_ShowFrame, ShowFrame.ToString());
			// A null text writes no element, so reloading leaves MarkedUpText as it was.
			if (MarkedUpText != null)
			{
				WriteXmlValue(writer, XmlNode_Text, MarkedUpText);
			}
			SymbolRef?.Save(writer);
			// The base element goes inside this checkbox element, which is where Load looks for
			// it.
			base.Save(writer);
			writer.WriteEndElement();
		}

		protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
		{
			base.CopyOrClone(sourceAtom, isCopy, fullCopy);
			Checkbox source = sourceAtom as Checkbox;
			if (source == null)
			{
				// A source of another atom type has only its base properties copied.
				return;
			}
			// Copied into the field, so a copied radio button does not uncheck its new siblings.
			_checked = source._checked;
			CheckboxType = source.CheckboxType;
			ShowFrame = source.ShowFrame;
			SymbolVisible = source.SymbolVisible;
			SymbolRef = source.SymbolRef?.Clone();
			CheckedSymbolRef = source.CheckedSymbolRef?.Clone();
			UncheckedSymbolRef = source.UncheckedSymbolRef?.Clone();
			MaintainAspect = source.MaintainAspect;
			MarkedUpText = source.MarkedUpText;
		}
	}
}
