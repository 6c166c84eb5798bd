/*
 * Stand-in for AForge.Controls.VideoSourcePlayer, which no package source here serves: only the
 * members AddUpWindow calls. It shows nothing; it starts and stops the video source it is given.
 */
using AForge.Video;

namespace AForge.Controls
{
	public class VideoSourcePlayer
	{
		public IVideoSource VideoSource { get; set; }

		public void Start()
		{
			VideoSource?.Start();
		}

		public void SignalToStop()
		{
			VideoSource?.SignalToStop();
		}

		public void WaitForStop()
		{
			VideoSource?.WaitForStop();
		}
	}
}
