using System;
using System.Collections.Generic;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.TitanConverter
{
	/// <summary>
	/// Counts the conversion's stages and hands each one on to the caller's progress handler as a share of Steps.
	/// </summary>
	public class Progress
	{
		private readonly ConvertActivityProgressHandler _onProgress;
		private int _step;

		public Progress(ConvertActivityProgressHandler onProgress)
		{
			_onProgress = onProgress;
		}

		public int Steps { get; set; }

		public void Report(string messageKey)
		{
			Report(messageKey, new Dictionary<string, string>());
		}

		/// <summary>The last report: the conversion is done, whatever steps it skipped.</summary>
		public void Finish()
		{
			_step = Math.Max(_step, Steps - 1);
			Report("complete");
		}

		public void Report(string messageKey, Dictionary<string, string> messageParams)
		{
			_step++;
			float percentage = Steps > 0 ? Math.Min(100f, 100f * _step / Steps) : 0f;
			if (_onProgress != null)
				_onProgress(new ConvertActivityProgress(percentage, messageKey, messageParams));
		}
	}
}
