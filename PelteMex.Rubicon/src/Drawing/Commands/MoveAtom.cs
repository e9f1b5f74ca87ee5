/*
 * Pairs an atom id with an optional location; a given Point is cast to AtomPoint, and a missing
 * one leaves Location null.
 */
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.Commands
{
    public class MoveAtom
    {
        public MoveAtom(string id, Point? location = null)
        {
            Id = id;
            Location = location.HasValue ? (AtomPoint)location.Value : (AtomPoint?)null;
        }

        public string Id { get; }
        public AtomPoint? Location { get; }
    }
}
