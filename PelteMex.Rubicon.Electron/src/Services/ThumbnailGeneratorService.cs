using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Electron.ExecutionContexts;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Electron.Services
{
	/// <summary>
	/// Has the front end draw the render data into an image. The front end answers with the
	/// image bytes, or with them as base64 text (a data URL's prefix is skipped).
	/// </summary>
	internal class ThumbnailGeneratorService : IThumbnailGeneratorService
	{
		private readonly Func<object, Task<object>> _generateThumbnail;

		public ThumbnailGeneratorService(IDictionary<string, object> parameters)
		{
			_generateThumbnail = (Func<object, Task<object>>) parameters["GenerateThumbnail"];
		}

		public byte[] GenerateThumbnail(IEnumerable<AtomRenderData> update, AtomSizeF size, bool useJpegCompression)
		{
			var args = new { update = update.ToArray(), size, useJpegCompression };
			var result = JsCallbackContext.RunCallback(() => _generateThumbnail(args)).Result;
			if (result is string text)
			{
				return Convert.FromBase64String(text.Substring(text.IndexOf(',') + 1));
			}
			return (byte[]) result;
		}
	}
}
