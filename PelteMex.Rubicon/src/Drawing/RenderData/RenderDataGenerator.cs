/*
 * Renders an atom off screen into a list of render updates. It temporarily resets the atom's
 * transform to a zero origin at a given uniform scale, draws it into a thumbnail drawing context,
 * then restores the saved transform.
 */
using System.Collections.Generic;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;
using SDPoint = System.Drawing.Point;
using SDSize = System.Drawing.Size;
using SDPointF = System.Drawing.PointF;

namespace PelteMex.Rubicon.Drawing.RenderData
{
    public class RenderDataGenerator : IRenderDataGenerator
    {
        private readonly ITextMeasurementService _textMeasurementService;

        public RenderDataGenerator(ITextMeasurementService textMeasurementService)
        {
            _textMeasurementService = textMeasurementService;
        }

        public List<AtomRenderData> GetRenderData(Atom.Atom atom, float scale, SDSize? resize)
        {
            var oldPos = atom.Position;
            var oldSize = atom.Size;
            var oldScale = atom.Scale;
            var oldOffset = atom.Offset;

            // Atoms with no area yield null, before anything is changed or suspended.
            if (oldSize.Width <= 0 || oldSize.Height <= 0)
            {
                return null;
            }

            // Everything from here runs under the finally, which puts the saved transform back
            // while notifications are still suspended and then resumes them, even if drawing
            // throws.
            try
            {
                atom.MainWindow?.SuspendNotification();

                // A scale of 0.5 becomes (0.5, 0.5), with offset and position at the origin.
                atom.SetTransform(SDPoint.Empty, new SDPointF(scale, scale), position: SDPoint.Empty, size: resize);

                var agcImpl = new AtomThumbnailDC(atom, _textMeasurementService);

                agcImpl.StartNewRenderCycle(AtomDC.InvalidateAll);

                atom.Draw(agcImpl);

                return agcImpl.GetRenderUpdates();
            }
            finally
            {
                // Reset stuff
                atom.SetTransform(oldOffset, oldScale, position: oldPos, size: oldSize);

                atom.MainWindow?.ResumeNotification();
            }
        }
    }
}
