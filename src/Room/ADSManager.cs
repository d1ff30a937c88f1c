using System;
using UnityEngine.Advertisements;

/// <summary>
/// Rewarded ads: Show starts one; OnShowingStarted fires when it starts and OnShowingFinished with
/// its result when it ends.
/// </summary>
public static class ADSManager
{
	public static Action OnShowingStarted;
	public static Action<ShowResult> OnShowingFinished;

	public static void Show()
	{
		if (OnShowingStarted != null)
		{
			OnShowingStarted();
		}

		ShowOptions options = new ShowOptions();
		options.resultCallback = OnAdFinished;
		Advertisement.Show(options);
	}

	private static void OnAdFinished(ShowResult result)
	{
		if (OnShowingFinished != null)
		{
			OnShowingFinished(result);
		}
	}
}
