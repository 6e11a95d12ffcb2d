// Stand-in for the rewarded-video ad service: a video is never watched to the end unless a test's own
// call says it was.
using System;

namespace Ads
{
	public static class RewardedVideo
	{
		public static event Action completed;

		/// <summary>Only a test may call this: the player watched the video to the end.</summary>
		public static void Complete()
		{
			if (completed != null) completed();
		}
	}
}
