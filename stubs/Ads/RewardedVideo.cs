// Stand-in for a mobile ad network SDK's rewarded video: no ad is ever served here. By default a
// video is unavailable (Failed); only a test's own call to SetNextResult makes the next Show report
// another result, such as Finished (watched to the end).
using System;

namespace Ads {

    public enum ShowResult {
        Failed,
        Skipped,
        Finished
    }

    public static class RewardedVideo {

        private static ShowResult nextResult = ShowResult.Failed;

        /// <summary>
        /// Shows a video and reports how it ended; the result set by SetNextResult is used once.
        /// </summary>
        public static void Show(Action<ShowResult> resultCallback) {
            ShowResult result = nextResult;
            nextResult = ShowResult.Failed;
            resultCallback(result);
        }

        /// <summary>
        /// Test-only: the result the next Show reports.
        /// </summary>
        public static void SetNextResult(ShowResult result) {
            nextResult = result;
        }
    }
}
