/*
 * Holds media playback and size settings; Clone copies every property into a new instance.
 */
using System;

namespace Impression.Persistence
{
	public class MediaOptions : ICloneable
	{
		public bool AutoPlay { get; set; }
		public bool Loop { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		/// <summary>
		/// Starts as an empty string rather than null.
		/// </summary>
		public string CaptionsFile { get; set; } = String.Empty;

		public object Clone()
		{
			return new MediaOptions
			{
				CaptionsFile = this.CaptionsFile,
				AutoPlay = this.AutoPlay,
				Loop = this.Loop,
				Width = this.Width,
				Height = this.Height,
			};
		}
	}
}
