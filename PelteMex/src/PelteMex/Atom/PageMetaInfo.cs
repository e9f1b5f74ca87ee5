using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using ProjectSys;
using PelteMex.Core;
using DataManager;

namespace PelteMex.Atom
{
	/// <summary>
	/// Name and bounding box of a page, read from its stored layout.
	/// </summary>
	public class PageMetaInfo
	{
		private MpsPage _pageRec;

		#region "Properties"

		/// <summary>
		/// Gets the Page's Property list.
		/// </summary>
		public ContentPropertyList Properties { get { return _pageRec == null ? null : _pageRec.Properties; } }

		/// <summary>
		/// Gets the Atom.Page's Name.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Rectangle bounding box of the Atom.Page.
		/// </summary>
		public Rectangle BoundingBox { get; private set; }

		/// <summary>
		/// Size of the Atom.Page.
		/// </summary>
		public Size Size { get { return BoundingBox.Size; } }
		#endregion

		/// <summary>
		/// Smallest width and height, in pixels, allowed for the bounding box.
		/// </summary>
		private int _minimumSize = 10;

		/// <summary>
		/// Constructs the Atom.PageMetaInfo instance.
		/// </summary>
		/// <param name="pageRec">The ProjectSys.MpsPage instance representing the page to examine.</param>
		public PageMetaInfo(MpsPage pageRec)
		{
			_pageRec = pageRec;
		}

		/// <summary>
		/// Load Atom.Page Meta Information.
		/// </summary>
		/// <param name="pageRec">ProjectSys.MpsPage instance.</param>
		/// <returns>Atom.PageMetaInfo instance containing the loaded information.</returns>
		internal static PageMetaInfo Load(MpsPage pageRec)
		{
			if (pageRec == null)
			{
				return null;
			}

			// The layout is read from alternate stream 0 of the page record; a missing stream
			// means no meta info.
			DataManager.DataRecord.AltStream pageAltStream = pageRec.GetAltStream(0);
			if (pageAltStream == null)
			{
				return null;
			}

			PageMetaInfo pageMetaInfo = new PageMetaInfo(pageRec);
			// Any failure while reading the stream, including a missing boundingBox, yields null
			// and not a partly filled instance.
			if (pageAltStream.Load(delegate (BinaryReader reader, object tag)
			{
				return pageMetaInfo.Load(reader.BaseStream);
			}, null) == false)
			{
				return null;
			}
			return pageMetaInfo;
		}
		private bool Load(Stream stream)
		{
			// Any XML or conversion exception is reported as a failed load.
			try
			{
				if (stream == null)
				{
					return false;
				}
				using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings()))
				{
					// Only the first node is read here; the nested Load walks on from it, so the
					// loop body runs at most once.
					while (reader.Read())
					{
						if (Load(reader) == true)
						{
							return true;
						}
						return false;
					}
					return false;
				}
			}
			catch
			{
				return false;
			}
		}

		private bool Load(XmlReader reader)
		{
			while (reader.Read())
			{
				// Scans forward to the first AtomOpen node; anything before it is skipped.
				if (String.Equals(reader.Name, AtomOpen.XmlNode_Object, StringComparison.OrdinalIgnoreCase))
				{
					if (LoadAtomOpenMetaInfo(reader) == false)
					{
						return false;
					}
					return true;
				}
			}
			return false;
		}
		private bool LoadAtomOpenMetaInfo(XmlReader reader)
		{
			// Read and ignore the AtomOpen node
			while (reader.Read())
			{
				if (String.Equals(reader.Name, Atom.XmlNode_Object, StringComparison.OrdinalIgnoreCase))
				{
					if (LoadAtomMetaInfo(reader) == false)
					{
						return false;
					}
					return true;
				}
			}
			return false;
		}

		private bool LoadAtomMetaInfo(XmlReader reader)
		{
			// Name is taken from the first Atom node's attribute, before its bounding box is
			// found.
			Name = reader.GetAttribute("name", String.Empty);

			float x, y;
			float width, height;

			while (reader.Read())
			{
				if (String.Equals(reader.Name, "boundingBox", StringComparison.OrdinalIgnoreCase))
				{
					// Missing or unreadable values fall back to 10 for the position and 50 for the
					// size.
					x = TextConverter.Float(reader.GetAttribute("X", String.Empty), 10);
					y = TextConverter.Float(reader.GetAttribute("Y", String.Empty), 10);
					width = TextConverter.Float(reader.GetAttribute("Width", String.Empty), 50);
					height = TextConverter.Float(reader.GetAttribute("Height", String.Empty), 50);

					// Raise any size below the minimum, so for example a width of 4 becomes 10.
					if (width < _minimumSize)
					{
						width = _minimumSize;
					}
					if (height < _minimumSize)
					{
						height = _minimumSize;
					}

					// Rounds half away from zero: X of 2.5 gives 3 and X of -2.5 gives -3.
					BoundingBox = new Rectangle((int)(x + ((x < 0f) ? -0.5f : 0.5f)),
						(int)(y + ((y < 0f) ? -0.5f : 0.5f)), (int)(width + 0.5f), (int)(height + 0.5f));
					return true;
				}
			}
			return false;
		}
	}
}
