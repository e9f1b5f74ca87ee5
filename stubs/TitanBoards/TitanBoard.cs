// Stand-in for the legacy board library: one board, as TitanHelper reads it. See TitanHelper.cs.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace PelteMex.TitanConverter
{
    public class TitanBoard : IEnumerable<TitanButton>
    {
        public string Path { get; set; }
        public string Name { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public List<TitanButton> ButtonList { get; } = new List<TitanButton>();
        public List<TitanMacro> MacroList { get; } = new List<TitanMacro>();
        public int MacroCount { get { return MacroList.Count; } }

        public bool IsPopup { get; set; }
        public bool HasQuickMode { get; set; }
        public bool HasQuickPicture { get; set; }
        public bool HasPreviewDisplay { get; set; }

        /// <summary>Board size in view units after RecalculateViewCoordinates.</summary>
        public SizeF ViewSize { get; private set; }

        /// <summary>
        /// Works out view coordinates of the board, its buttons and their items from board units times scale.
        /// The text measurement service is taken as the converter hands it in; the stand-in needs no measuring.
        /// </summary>
        public void RecalculateViewCoordinates(double scale, object textMeasurementService)
        {
            ViewSize = new SizeF((float)(Width * scale), (float)(Height * scale));
            foreach (TitanButton button in ButtonList)
            {
                button.ViewBounds = Scale(button.Bounds, scale);
                foreach (TitanItem item in button.ItemList)
                    item.ViewBounds = Scale(item.Bounds, scale);
            }
        }

        private static RectangleF Scale(Rectangle bounds, double scale)
        {
            return new RectangleF((float)(bounds.X * scale), (float)(bounds.Y * scale), (float)(bounds.Width * scale), (float)(bounds.Height * scale));
        }

        public IEnumerator<TitanButton> GetEnumerator() { return ButtonList.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
