/*
 * Splits the atom's client area between a symbol picture and its label according to SymbolLayout,
 * and keeps the Label children sized to the label's part. Label children are tracked in _labels
 * through the add and remove hooks; the first one gives GetText its text. A flag records whether a
 * cached live image of the symbol is still current: changing the symbol, laying out again and
 * copying clear it, and SetLiveImageValid sets it. Load and Save carry the symbol reference,
 * layout and visibility, with the base atom's data nested in its own element, and loading ends by
 * laying out again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;

using PelteMex.Core;
using PelteMex.LWData;

namespace PelteMex.Atom
{
	/// <summary>
	/// A symbol with its labels, placed in the atom's client area by SymbolLayout: the label above,
	/// below, beside the symbol or alone, or the symbol alone. The labels are its children.
	/// </summary>
	public class SmartSym : AtomOpen
	{
		public new static string XmlNode_Object = "smartSym";
		public const string XmlNode_Layout = "symLayout";
		public const string XmlNode_SymbolVisible = "symVisible";

		private const string _currentVersion = "1.0";

		/// <summary>
		/// Every Label child is placed in the same label rectangle, but GetLabel returns only the
		/// first.
		/// </summary>
		protected List<Label> _labels = new List<Label>();
		private SymbolReference _symbolRef;
		/// <summary>
		/// Also the fallback when a loaded layout value cannot be read.
		/// </summary>
		private SmartSymLayout _layout = SmartSymLayout.BottomCenter;
		/// <summary>
		/// False whenever the cached image may no longer match the symbol, layout or size.
		/// </summary>
		private bool _liveImageValid;

		protected SmartSym(MainWindow mainWindow)
			: base(mainWindow)
		{
			// Load keeps true as its fallback when the visibility value cannot be read.
			SymbolVisible = true;
		}

		public SmartSym(MainWindow mainWindow, Rectangle rect, SymbolReference symbolRef, Label label, SmartSymLayout layout)
			: this(mainWindow, rect, symbolRef, label, layout, null)
		{
		}

		public SmartSym(MainWindow mainWindow, Rectangle rect, SymbolReference symbolRef, Label label, SmartSymLayout layout, string name)
			: this(mainWindow)
		{
			Init(rect, symbolRef, null, label, null, layout, name);
		}

		/// <summary>
		/// Sets the rectangle, symbol and layout, and the label: the one given, or else a new one with
		/// labelText in labelFormat when a text is given.
		/// </summary>
		protected void Init(Rectangle rect, SymbolReference symbolRef, string labelText, Label label, TextFormatting labelFormat, SmartSymLayout layout, string name)
		{
			// A null name keeps the name the atom already has.
			if (name != null)
			{
				Name = name;
			}
			BoundingBox = rect;
			_symbolRef = symbolRef;
			_layout = layout;
			// A symbol always has its label (its renderers and GetText read it), empty where none is given.
			if (label == null)
			{
				label = new Label(MainWindow, labelText ?? string.Empty, labelFormat, HorizontalJust.Center, VerticalJust.Center, Rectangle.Empty);
			}
			AddChild(label);
			// Runs after BoundingBox and _layout are set, since Split reads ClientRect and
			// _layout.
			LayoutChildren();
		}

		public override string XmlNode_ObjectProp
		{
			get { return XmlNode_Object; }
		}

		public override string FriendlyObjectName
		{
			get { return "Symbol"; }
		}

		public SymbolReference SymbolRef
		{
			get { return _symbolRef; }
			set
			{
				_symbolRef = value;
				// The cached image shows the old symbol, so it is marked stale.
				_liveImageValid = false;
				Invalidate();
			}
		}

		public bool SymbolVisible { get; set; }

		public override SmartSymLayout SymbolLayout
		{
			get { return _layout; }
			set
			{
				_layout = value;
				// A new layout moves both parts, so the label is placed again.
				LayoutChildren();
			}
		}

		public bool LiveImageValid
		{
			get { return _liveImageValid; }
		}

		public void SetLiveImageValid()
		{
			_liveImageValid = true;
		}

		public void ResetLiveImage(bool invalidate)
		{
			_liveImageValid = false;
			if (invalidate)
			{
				Invalidate();
			}
		}

		public int LiveImageScaleX { get; set; }
		public int LiveImageScaleY { get; set; }

		public override string GetText(GetTextType type, bool includeFormatting, bool includeCode, bool includeSpeech)
		{
			Label label = GetLabel();
			// Returns null when there is no label; otherwise every argument is passed to the first
			// label.
			return label == null ? null : label.GetText(type, includeFormatting, includeCode, includeSpeech);
		}

		public Label GetLabel()
		{
			return _labels.Count > 0 ? _labels[0] : null;
		}

		/// <summary>
		/// Where the symbol is drawn: the client area less the label's part of it.
		/// </summary>
		public Rectangle SymImageRect
		{
			get
			{
				Rectangle symbol, label;
				Split(out symbol, out label);
				return symbol;
			}
		}

		private void Split(out Rectangle symbol, out Rectangle label)
		{
			Rectangle client = ClientRect;
			// Worked example, client 200 by 100: labelHeight = 25 and side = min(100, 200 / 2) =
			// 100. BottomCenter gives the symbol y 0 to 75 and the label y 75 to 100;
			// LabelRightSymbolLeft gives a 100 by 100 symbol on the left and the rest to the
			// label.
			int labelHeight = client.Height / 4;
			int side = Math.Min(client.Height, client.Width / 2);
			bool hasLabel = _labels.Count > 0;
			// With no label the whole area goes to the symbol, whatever _layout says.
			SmartSymLayout layout = hasLabel ? _layout : SmartSymLayout.SymbolOnly;
			switch (layout)
			{
				case SmartSymLayout.TopCenter:
					label = new Rectangle(client.X, client.Y, client.Width, labelHeight);
					symbol = Rectangle.FromLTRB(client.X, label.Bottom, client.Right, client.Bottom);
					break;
				case SmartSymLayout.BottomCenter:
					label = new Rectangle(client.X, client.Bottom - labelHeight, client.Width, labelHeight);
					symbol = Rectangle.FromLTRB(client.X, client.Y, client.Right, label.Top);
					break;
				case SmartSymLayout.LabelRightSymbolLeft:
					symbol = new Rectangle(client.X, client.Y, side, client.Height);
					label = Rectangle.FromLTRB(symbol.Right, client.Y, client.Right, client.Bottom);
					break;
				case SmartSymLayout.LabelLeftSymbolRight:
					symbol = new Rectangle(client.Right - side, client.Y, side, client.Height);
					label = Rectangle.FromLTRB(client.X, client.Y, symbol.Left, client.Bottom);
					break;
				case SmartSymLayout.LabelOnlyCenter:
					label = client;
					symbol = Rectangle.Empty;
					break;
				// SymbolOnly and any other value give the symbol the whole area and an empty label
				// rectangle.
				default:
					symbol = client;
					label = Rectangle.Empty;
					break;
			}
		}

		public override void LayoutChildren()
		{
			Rectangle symbol, label;
			Split(out symbol, out label);
			foreach (Label child in _labels)
			{
				// Labels are hidden when the layout leaves them no space, as SymbolOnly does;
				// their rectangle is then left as it was.
				child.Visible = !label.IsEmpty;
				// A rectangle equal to the current one is not set again.
				if (!label.IsEmpty && child.BoundingBox != label)
				{
					child.BoundingBox = label;
				}
			}
			// Any relayout may change the symbol's rectangle, so the image is marked stale.
			_liveImageValid = false;
			base.LayoutChildren();
		}

		protected override void OnAddChild(Atom newChild)
		{
			Label label = newChild as Label;
			if (label != null)
			{
				_labels.Add(label);
			}
		}

		protected override bool OnBeforeRemoveChild(Atom childToRemove)
		{
			// A non-Label child gives null, which is not in the list, so nothing is removed;
			// returning true always lets the removal go on.
			_labels.Remove(childToRemove as Label);
			return true;
		}

		public override bool Load(XPathNavigator node, bool bDisplay)
		{
			XPathNodeIterator nodes = node.SelectChildren(XPathNodeType.Element);
			while (nodes.MoveNext())
			{
				XPathNavigator child = nodes.Current;
				string value = child.GetAttribute(XmlAttr_Value, string.Empty);
				if (string.Equals(child.Name, SymbolReference.XmlNode_Root, StringComparison.OrdinalIgnoreCase))
				{
					// The reference is read from its own element, with the main window's media
					// manager.
					_symbolRef = new SymbolReference(child, MainWindow.MediaManager);
				}
				else if (string.Equals(child.Name, XmlNode_Layout, StringComparison.OrdinalIgnoreCase))
				{
					_layout = (SmartSymLayout)TextConverter.Enum(typeof(SmartSymLayout), value, SmartSymLayout.BottomCenter);
				}
				else if (string.Equals(child.Name, XmlNode_SymbolVisible, StringComparison.OrdinalIgnoreCase))
				{
					SymbolVisible = TextConverter.Bool(value, true);
				}
				else if (string.Equals(child.Name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))
				{
					base.Load(child, bDisplay);
				}
			}
			// Runs after every child is read, so the labels are fitted to the loaded rectangle and
			// layout.
			LayoutChildren();
			return true;
		}

		public override void Save(XmlWriter writer)
		{
			writer.WriteStartElement(XmlNode_Object);
			writer.WriteAttributeString(XmlAttr_Version, _currentVersion);
			writer.WriteAttributeString(XmlNode_Name, Name);
			// Nothing is written when there is no symbol; Load then leaves the reference as it
			// was.
			_symbolRef?.Save(writer);
			WriteXmlValue(writer, XmlNode_Layout, _layout.ToString());
			WriteXmlValue(writer, XmlNode_SymbolVisible, SymbolVisible.ToString());
			base.Save(writer);
			writer.WriteEndElement();
		}

		protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
		{
			base.CopyOrClone(sourceAtom, isCopy, fullCopy);
			SmartSym source = sourceAtom as SmartSym;
			if (source == null)
			{
				return;
			}
			// The source reference goes through Clone, and null stays null.
			_symbolRef = source._symbolRef?.Clone();
			_layout = source._layout;
			SymbolVisible = source.SymbolVisible;
			// The copy's image is built again for its own rectangle.
			_liveImageValid = false;
		}
	}
}
