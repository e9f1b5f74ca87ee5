/*
 * Turns an atom into image bytes at a given scale, optionally JPEG-compressed.
 */
using PelteMex.Atom;

namespace PelteMex.Rubicon.Images
{
    public interface IAtomImageGenerator
    {
        byte[] GenerateImage(Atom.Atom atom, float scale, bool useJpegCompression);
    }
}
