using PelteMex.Atom;
using System;

namespace PelteMex.Rubicon.Input
{
	/// <summary>
	/// The data structure used for drag and drop operation.
	/// </summary>
	public class DragItem
	{
		/// <summary>
		/// Every member is a settable property with no validation, so any of them may be null when
		/// a drag handler receives the item.
		/// </summary>
		public string Id { get; set; }
		public string Type { get; set; }
		public string Name { get; set; }
		public string Source { get; set; }
		public byte[] Data { get; set; }
	    public string Url { get; set; }
	    public string ThumbnailUrl { get; set; }
	}
}
