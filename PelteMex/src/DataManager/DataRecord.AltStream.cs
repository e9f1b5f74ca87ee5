/*
 * Loads an image from the stream through Load and ImageFactory and returns null unless the image
 * is valid. It also passes out the invalid-meta flag that ImageFactory set.
 */
using System.IO;

using PelteMex.Atom.Render;

namespace DataManager
{
	public partial class DataRecord
	{
		public partial class AltStream
		{
			public IImage LoadImage(out bool isInvalidMetaImage)
			{
				IImage rtrnImg = null;
				bool bIsInvalidMetaImage = false;

				isInvalidMetaImage = false;
				Load(
				(BinaryReader reader, object tag) =>
				{
						rtrnImg = ImageFactory.LoadFromReader(reader, out bIsInvalidMetaImage);
						// Load is told whether a usable image came back.
						return (rtrnImg != null && rtrnImg.IsValid);
					}, null);

				isInvalidMetaImage = bIsInvalidMetaImage;

				if (rtrnImg == null || rtrnImg.IsValid == false)
					return null;

				return rtrnImg;
			}
			public IImage LoadImage()
			{
				bool tmp;

				return LoadImage(out tmp);
			}
		}
	}
}
