// Stand-in for the Unity Ads service (UnityEngine.Advertisements): an ad is always ready and reports Finished on the next frame.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed, Skipped, Finished
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		public static bool IsReady(string placementId)
		{
			return true;
		}

		public static void Show(string placementId, ShowOptions showOptions)
		{
			Debug.Log("Advertisement.Show " + (placementId ?? "default"));
			Action<ShowResult> done = showOptions?.resultCallback;
			if (done != null)
			{
				Engine.Post(() => done(ShowResult.Finished));
			}
		}
	}
}
