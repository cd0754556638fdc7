// A stand-in for UnityEngine.Advertisements (Unity Ads), written from its callers: src/ only imports
// the namespace, and GlobalManager shows a rewarded ad with a result callback. No ad is ever shown:
// Show answers at once with Advertisement.Result, which is ShowResult.Skipped (not watched) unless
// a test sets it (e.g. Advertisement.Result = ShowResult.Finished).
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		/// <summary>What every Show reports; set by tests only.</summary>
		public static ShowResult Result = ShowResult.Skipped;

		public static void Show(string placementId, ShowOptions options) {
			if (options != null && options.resultCallback != null) options.resultCallback(Result);
		}
	}
}
