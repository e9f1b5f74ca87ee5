using System;
using System.Drawing;

using PelteMex.AtlasCore.Base.Input;

namespace PelteMex.Atom
{
	/// <summary>
	/// A scroll bar, slider or progress bar over a range of values. Pressing or dragging on a track
	/// bar or progress bar moves the value to the point; on a plain scroll bar a press pages toward
	/// the point, unless page scrolling is turned off. Changes the user makes raise ValueChanged.
	/// </summary>
	public class DvScrollBar : AtomClosed
	{
		[Flags]
		public enum ScrollStyle
		{
			Horizontal = 0,
			Vertical = 1,
			NoPageScroll = 2,
			TrackBar = 4,
			ProgressBar = 8,
		}

		private int _value;
		private int _minimum;
		private int _maximum = 100;
		private int _smallChange = 1;
		private int _largeChange = 10;
		private bool _tracking;

		public event EventHandler ValueChanged;

		public DvScrollBar(MainWindow mainWindow)
			: this(mainWindow, ScrollStyle.Horizontal)
		{
		}

		public override PelteMex.Themes.ThemeClassType ClassType
		{
			get { return PelteMex.Themes.ThemeClassType.ScrollBar; }
		}

		public DvScrollBar(MainWindow mainWindow, ScrollStyle style)
			: base(mainWindow)
		{
			Style = style;
		}

		public ScrollStyle Style { get; set; }

		public int Minimum { get { return _minimum; } }
		public int Maximum { get { return _maximum; } }
		public int SmallChange { get { return _smallChange; } }
		public int LargeChange { get { return _largeChange; } }

		/// <summary>
		/// Setting the value from code keeps it in range and raises no event.
		/// </summary>
		public int Value
		{
			get { return _value; }
			set
			{
				_value = Clamp(value);
				Invalidate();
			}
		}

		public void Set(int value, int minimum, int maximum, int smallChange, int largeChange)
		{
			Set(value, minimum, maximum, smallChange, largeChange, false);
		}

		/// <summary>
		/// Sets the value, in range; notify raises ValueChanged.
		/// </summary>
		public void Set(int value, bool notify)
		{
			Value = value;
			if (notify)
			{
				OnValueChanged();
			}
		}

		/// <summary>
		/// Sets the range and the value at once; notify raises ValueChanged.
		/// </summary>
		public void Set(int value, int minimum, int maximum, int smallChange, int largeChange, bool notify)
		{
			_minimum = minimum;
			_maximum = Math.Max(minimum, maximum);
			_smallChange = smallChange;
			_largeChange = largeChange;
			Value = value;
			if (notify)
			{
				OnValueChanged();
			}
		}

		public override void OnMouseDown(MouseEventArgs e)
		{
			_tracking = true;
			MoveToward(new Point(e.X, e.Y));
		}

		public override void OnMouseMove(MouseEventArgs e)
		{
			if (_tracking && (Style & (ScrollStyle.TrackBar | ScrollStyle.ProgressBar)) != 0)
			{
				MoveToward(new Point(e.X, e.Y));
			}
		}

		public override void OnMouseUp(MouseEventArgs e)
		{
			_tracking = false;
		}

		private void MoveToward(Point local)
		{
			bool vertical = (Style & ScrollStyle.Vertical) != 0;
			Rectangle client = ClientRect;
			int length = vertical ? client.Height : client.Width;
			int offset = vertical ? local.Y - client.Y : local.X - client.X;
			int target = length <= 0 ? _minimum : _minimum + (int)Math.Round((double)offset * (_maximum - _minimum) / length);
			int newValue;
			if ((Style & (ScrollStyle.TrackBar | ScrollStyle.ProgressBar)) != 0)
			{
				newValue = target;
			}
			else if ((Style & ScrollStyle.NoPageScroll) != 0)
			{
				return;
			}
			else
			{
				newValue = target > _value ? _value + _largeChange : _value - _largeChange;
			}
			newValue = Clamp(newValue);
			if (newValue != _value)
			{
				Value = newValue;
				OnValueChanged();
			}
		}

		private int Clamp(int value)
		{
			return Math.Max(_minimum, Math.Min(_maximum, value));
		}

		protected virtual void OnValueChanged()
		{
			ValueChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
