/*
 * Flattens a DrawingPath into drawable shapes. Line, arc, Bezier and clipping parts are appended
 * as SVG-style path commands to a shared builder. The local EndCurrentPath turns each run of these
 * parts into one PathDrawShape, whose bounds are the union of its parts' bounds. A start part, a
 * close part or the end of the input ends a run. Ellipse parts, rectangle parts and recursively
 * drawn nested paths are added at once, so they come before the run still being built.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    internal static class DrawingPathDrawer
    {
        public static List<IDrawShape> Draw(DrawingPath path, Pen pen, Brush brush)
        {
            var shapes = new List<IDrawShape>();

            var pathBuilder = new StringBuilder();
            var currentParts = new List<IPathPart>();

            // Shares pathBuilder and currentParts with the loop; bounds are taken before both are
            // cleared, and a run with no parts adds nothing.
            void EndCurrentPath()
            {
                if (currentParts.Count > 0)
                {
                    shapes.Add(new PathDrawShape(pathBuilder.ToString(), pen, brush, GetPathBounds(currentParts)));
                    currentParts.Clear();
                    pathBuilder.Clear();
                }
            }

            foreach (var part in path.Parts)
            {
                // Cases are tested in order, so a part matching several patterns takes the first.
                switch (part)
                {
                    case StartPathPart _:
                        EndCurrentPath();
                        break;

                    case ClosePathPart _:
                        pathBuilder.Append("Z");
                        EndCurrentPath();
                        break;

                    case ArcPathPart arc:
                        currentParts.Add(part);
                        // Angles are in degrees. For a 100 by 50 box at the origin with start 0
                        // and sweep 90, the centre is (50, 25), the start point (100, 25) and the
                        // end point (50, 50).
                        var cx = arc.X + arc.Width / 2f;
                        var cy = arc.Y + arc.Height / 2f;
                        var x1 = cx + (arc.Width / 2f) * Math.Cos(arc.StartAngle * Math.PI / 180);
                        var y1 = cy + (arc.Height / 2f) * Math.Sin(arc.StartAngle * Math.PI / 180);
                        var x2 = cx + (arc.Width / 2f) * Math.Cos((arc.StartAngle + arc.SweepAngle) * Math.PI / 180);
                        var y2 = cy + (arc.Height / 2f) * Math.Sin((arc.StartAngle + arc.SweepAngle) * Math.PI / 180);
                        // The first command of a run moves to its start point; later commands draw
                        // a line to it, which joins the parts.
                        pathBuilder.Append(pathBuilder.Length == 0 ? "M" : "L");
                        pathBuilder.Append(" ");
                        pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", x1);
                        pathBuilder.Append(" ");
                        pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", y1);
                        pathBuilder.Append(" A");
                        pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", arc.Width / 2f);
                        pathBuilder.Append(" ");
                        pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", arc.Height / 2f);
                        pathBuilder.Append(" 0 ");
                        // The large-arc flag is 1 when the sweep exceeds 180 degrees in either
                        // direction, and the sweep flag is 1 for a positive sweep.
                        pathBuilder.Append(Math.Abs(arc.SweepAngle) > 180 ? "1" : "0");
                        pathBuilder.Append(arc.SweepAngle > 0 ? " 1 " : " 0 ");
                        pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", x2);
                        pathBuilder.Append(" ");
                        pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", y2);
                        pathBuilder.Append(" ");
                        break;

                    case BezierPath bezier:
                        currentParts.Add(part);
                        pathBuilder.Append(pathBuilder.Length == 0 ? "M" : "L");
                        pathBuilder.Append(" ");
                        // p1 is where the curve starts; p2 and p3 are the C command's control
                        // points and p4 is its end point.
                        pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", bezier.p1.X);
                        pathBuilder.Append(" ");
                        pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", bezier.p1.Y);
                        pathBuilder.Append(" ");
                        pathBuilder.Append("C");
                        pathBuilder.Append(" ");
                        pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", bezier.p2.X);
                        pathBuilder.Append(" ");
                        pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", bezier.p2.Y);
                        pathBuilder.Append(" ");
                        pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", bezier.p3.X);
                        pathBuilder.Append(" ");
                        pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", bezier.p3.Y);
                        pathBuilder.Append(" ");
                        pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", bezier.p4.X);
                        pathBuilder.Append(" ");
                        pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", bezier.p4.Y);
                        pathBuilder.Append(" ");
                        break;

                    case LinePathPart line:
                        currentParts.Add(part);
                        pathBuilder.Append(pathBuilder.Length == 0 ? "M" : "L");
                        pathBuilder.Append(" ");
                        // The end point follows the start with no command letter, which path
                        // syntax reads as an implicit line.
                        pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", line.Start.X);
                        pathBuilder.Append(" ");
                        pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", line.Start.Y);
                        pathBuilder.Append(" ");
                        pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", line.End.X);
                        pathBuilder.Append(" ");
                        pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", line.End.Y);
                        pathBuilder.Append(" ");
                        break;

                    case ClippingPathPart clipping:
                        currentParts.Add(part);
                        // The clipping part writes its own path text, given the same pen and
                        // brush.
                        pathBuilder.Append(clipping.DrawClippingPath(pen, brush));
                        break;

                    case PathPart _:
                        // Nested path shapes are added straight to the list without ending the
                        // current run.
                        shapes.AddRange(Draw((part as PathPart).Path, pen, brush));
                        break;

                    case EllipsePathPart ellipse:
                        // Ellipses keep the pen and brush but are emitted as separate shapes, not
                        // as path text.
                        shapes.Add(new EllipseDrawShape(ellipse.X, ellipse.Y, ellipse.Width, ellipse.Height,
                            pen, brush));
                        break;

                    case RectanglePathPart r:
                        shapes.Add(new RectDrawShape(r.Rect, pen, brush));
                        break;
                }
            }

            // Flushes a run that no start or close part ended.
            EndCurrentPath();

            return shapes;
        }

        /// <summary>
        /// Union of all part bounds that have a value; parts without bounds are ignored. Returns
        /// RectangleF.Empty when no part has bounds.
        /// </summary>
        private static RectangleF GetPathBounds(IEnumerable<IPathPart> parts)
        {
            var all = parts.Select(p => p.GetBounds())
                .Where(b => b.HasValue)
                .Select(b => b.Value)
                .ToList();
            // Parts with bounds (0, 0, 10, 10) and (20, 5, 5, 5) give (0, 0, 25, 10).
            return all.Count == 0 ? RectangleF.Empty : all.Aggregate((bounds, bound) => RectangleF.Union(bounds, bound));
        }
    }
}
