// Stand-in for the Unity Ads plugin (UnityEngine.Advertisements): showing an ad reports at once
// that it was watched to the end (ShowResult.Finished).
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool isInitialized { get { return true; } }
        public static bool IsReady() { return true; }

        public static void Show(ShowOptions options)
        {
            Debug.Log("Unity Ads stand-in: ad shown and watched to the end");
            if (options != null && options.resultCallback != null) options.resultCallback(ShowResult.Finished);
        }
    }
}
