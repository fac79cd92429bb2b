// Stand-in for Unity Ads (UnityEngine.Advertisements): no ad is ever available, a Show reports Failed.
// Test hook: a test sets `Advertisement.StandInNextResult = ShowResult.Finished` (or Skipped) before its own
// call; once Initialize has run, the next IsReady answers true and the next Show reports that result, then the hook clears.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static ShowResult? StandInNextResult;
        static string gameId;

        public static void Initialize(string gameId) { Advertisement.gameId = gameId; }

        public static bool IsReady(string placementId) { return gameId != null && StandInNextResult.HasValue; }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            ShowResult result = ShowResult.Failed;
            if (gameId != null && StandInNextResult.HasValue) { result = StandInNextResult.Value; StandInNextResult = null; }
            if (showOptions != null && showOptions.resultCallback != null) showOptions.resultCallback(result);
        }
    }
}
