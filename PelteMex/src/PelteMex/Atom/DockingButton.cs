using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using PelteMex.AtlasCore.Refactor.RubiconRefactorInterfaces;

namespace PelteMex.Atom
{    /// <summary>
     /// A rectangular button the is dockable by a corner.
     /// </summary>
    public class DockingButton : FreeformButton
    {
        /// <summary>
        /// The location to which the button is docked in the user window.
        /// </summary>
        public enum DockLocation
        {
            /// <summary>
            /// Docked to the upper left corner of the user window.
            /// </summary>
            UpperLeftCorner,
            /// <summary>
            /// Docked to the upper right corner of the user window.
            /// </summary>
            UpperRightCorner,
            /// <summary>
            /// Docked to the lower left corner of the user window.
            /// </summary>
            LowerLeftCorner,
            /// <summary>
            /// Docked to the lower right corner of the user window.
            /// </summary>
            LowerRightCorner
        }

        bool _disposed = false;
        private DockLocation _dockedTo = DockLocation.LowerRightCorner;
        /// <summary>
        /// Gets or sets the current dock location of the button.
        /// </summary>
        public DockLocation DockedTo
        {
            get { return _dockedTo; }
            set
            {
                _dockedTo = value;
                // Changing the corner moves both the bounding box and the triangle, so they are
                // rebuilt at once.
                CalcRects();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DockingButton"/> class.
        /// </summary>
        /// <param name="mainWindow">The Main Window for this button.</param>
        public DockingButton(MainWindow mainWindow) : base(mainWindow)
        {
            // Capabilities leave out anything not listed, such as resizing by the user beyond what
            // these flags allow.
            Capabilities = Capability.Selectable | Capability.Modifiable | Capability.Swappable | Capability.SystemButton;
        }

        /// <summary>
        /// Called when a transform is changed.
        /// </summary>
        /// <param name="type">A flag indication the type of transform change to inform other components about.</param>
        public override void OnTransformChanged(AtomTransformType type)
        {
            base.OnTransformChanged(type);
            // Only a size change alters the triangle and its placement; other transform changes
            // keep the current shape.
            if ((type & AtomTransformType.Size) != 0)
                CalcRects();
        }
        
        /// <summary>
        /// Gets the client rectangle: the quarter of the bounding box at the docked corner.
        /// </summary>
        public override Rectangle ClientRect
        {
            get
            {
                // The client area is one quarter of the bounding box, taken at the docked corner.
                // With a 100 by 60 box docked lower right, it is (50, 30, 50, 30).
                switch (DockedTo)
                {
                    case DockLocation.UpperLeftCorner:
                        return new Rectangle(0, 0, _boundingBox.Width / 2, _boundingBox.Height / 2);
                    case DockLocation.UpperRightCorner:
                        return new Rectangle(_boundingBox.Width / 2, 0, _boundingBox.Width / 2, _boundingBox.Height / 2);
                    case DockLocation.LowerRightCorner:
                        return new Rectangle(_boundingBox.Width / 2, _boundingBox.Height / 2, _boundingBox.Width / 2, _boundingBox.Height / 2);
                    // LowerLeftCorner falls through to the default case.
                    default:
                        return new Rectangle(0, _boundingBox.Height / 2, _boundingBox.Width / 2, _boundingBox.Height / 2);
                }
            }
        }

        /// <summary>
        /// Places the bounding box in the docked corner of the container and builds a right
        /// triangle whose right angle sits in that corner.
        /// </summary>
        private void CalcRects()
        {
            Size containerSize;
            // The container is the parent atom when there is one, otherwise the main window.
            if (Parent != null)
                containerSize = new Size(Parent.ClientRect.Width, Parent.ClientRect.Height);
            else
                containerSize = new Size(MainWindow.ClientRect.Width, MainWindow.ClientRect.Height);
            List<VertexArrayItem> vertArray = new List<VertexArrayItem>(3);

            Point startPoint = new Point(0, 0);
            Point secondPoint = new Point(0, 0);
            Point thirdPoint = new Point(0, 0);

            // Triangle points are local to the bounding box. Only the box origin uses the
            // container size. With an 800 by 600 container and an 80 by 40 button docked lower
            // right, the box starts at (720, 560).
            switch (DockedTo)
            {
                case DockLocation.UpperLeftCorner:
                    _boundingBox = new Rectangle(0, 0, Size.Width, Size.Height);
                    startPoint = new Point(0, 0);
                    secondPoint = new Point(this.Size.Width, 0);
                    thirdPoint = new Point(0, this.Size.Height);
                    break;
                case DockLocation.UpperRightCorner:
                    _boundingBox = new Rectangle(containerSize.Width - Size.Width, 0, Size.Width, Size.Height);
                    startPoint = new Point(Size.Width, 0);
                    secondPoint = new Point(0, 0);
                    thirdPoint = new Point(this.Size.Width, this.Size.Height);
                    break;
                case DockLocation.LowerRightCorner:
                    _boundingBox = new Rectangle(containerSize.Width - Size.Width, containerSize.Height - Size.Height, Size.Width, Size.Height);
                    startPoint = new Point(Size.Width, Size.Height);
                    secondPoint = new Point(0, this.Size.Height);
                    thirdPoint = new Point(this.Size.Width, 0);
                    break;
                case DockLocation.LowerLeftCorner:
                    _boundingBox = new Rectangle(0, containerSize.Height - Size.Height, Size.Width, Size.Height);
                    startPoint = new Point(0, Size.Height);
                    secondPoint = new Point(this.Size.Width, this.Size.Height);
                    thirdPoint = new Point(0, 0);
                    break;
            }

            vertArray.Add(new VertexArrayItem(startPoint.X, startPoint.Y, AtomPathPointType.Start));    
            vertArray.Add(new VertexArrayItem(secondPoint.X, secondPoint.Y, AtomPathPointType.Line));
            vertArray.Add(new VertexArrayItem(thirdPoint.X, thirdPoint.Y, AtomPathPointType.Line));
            // The path repeats the start point with the Close flag so the outline is closed back
            // to the corner.
            vertArray.Add(new VertexArrayItem(startPoint.X, startPoint.Y, AtomPathPointType.Line | AtomPathPointType.Close));
            
            VertexArray v = new VertexArray();
            v.SetArray(vertArray);
            // Normalize runs before SetVerticies so the stored path is in the normalized form the
            // base class expects.
            v.Normalize();
            
            SetVerticies(v);
        }
        
        #region IDispose Members

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            //we don't do much but inherit from FreeformButton
            base.Dispose(disposing);
            // The flag is set after base disposal, and repeated calls do nothing more here.
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        #endregion

        /// <summary>Copies or Clones the appropriate data from the passed in <see cref="Atom"/></summary>
        /// <param name="sourceAtom">Source <see cref="Atom"/></param>
        /// <param name="isCopy">Indicates copying <c>true</c> or cloning <c>false</c>.</param>
        /// <param name="fullCopy">if set to <c>true</c> copies everything from <paramref name="sourceAtom"/>.</param>
        protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
        {
            DockingButton dockingButton = sourceAtom as DockingButton;
            // A source that is not a DockingButton is skipped entirely, and the base copy does not
            // run either.
            if (dockingButton == null)
            {
                return;
            }
            // The corner is set before the base copy, and this setter already recalculates the
            // triangle.
            DockedTo = dockingButton.DockedTo;
            base.CopyOrClone(sourceAtom, isCopy, fullCopy);
        }
    } 
}
