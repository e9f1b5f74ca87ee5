/*
 * Renders a page or an atom to thumbnail image bytes; for pages the caller can force JPEG
 * compression.
 */
namespace PelteMex.Atom;

public interface IThumbnailGenerator
{
    byte[] GenerateThumbnail(Page page, bool forceJpegCompression);
    byte[] GenerateThumbnail(Atom atom);
}
