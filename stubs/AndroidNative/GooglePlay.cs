// Stand-in for Stan's Assets Android Native Google Play services: sign-in never connects, so leaderboard calls fail.
using System;
using System.Collections.Generic;
using SA.Common.Pattern;

public enum GP_ConnectionResultCode { SUCCESS = 0, SERVICE_MISSING = 1 }
public enum GPBoardTimeSpan { ALL_TIME }
public enum GPCollectionType { GLOBAL }

public class GooglePlayConnectionResult
{
    public GP_ConnectionResultCode code;
    public bool IsSuccess { get { return code == GP_ConnectionResultCode.SUCCESS; } }
}

public class GooglePlayResult
{
    public bool IsSucceeded { get; private set; }
    public string Message { get; private set; }
    public GooglePlayResult(bool succeeded, string message) { IsSucceeded = succeeded; Message = message; }
}

public class GP_LeaderboardResult : GooglePlayResult
{
    public GP_LeaderboardResult(bool succeeded, string message) : base(succeeded, message) { }
}

public class GooglePlayerTemplate
{
    public string playerId, name;
}

public class GPScore
{
    public int Rank;
    public string PlayerId;
    public long LongScore;
}

// A board as Google sends it after sign-in; with no sign-in none is ever made, so its lists stay empty.
public class GPLeaderBoard
{
    readonly List<GPScore> scores = new List<GPScore>();

    public List<GPScore> GetScoresList(GPBoardTimeSpan timeSpan, GPCollectionType collection) { return new List<GPScore>(scores); }

    public GPScore GetCurrentPlayerScore(GPBoardTimeSpan timeSpan, GPCollectionType collection)
    {
        var player = GooglePlayManager.Instance.player;
        return player == null ? null : scores.Find(s => s.PlayerId == player.playerId);
    }
}

public class GooglePlayConnection : Singleton<GooglePlayConnection>
{
    public static Action ActionPlayerConnected;
    public static Action ActionPlayerDisconnected;
    public static Action<GooglePlayConnectionResult> ActionConnectionResultReceived;

    public bool IsConnected { get { return false; } }

    // No Google Play services on this machine: the attempt ends in a failed result and the disconnected state.
    public void Connect()
    {
        AndroidNativeStandInLoop.Later(() =>
        {
            ActionConnectionResultReceived?.Invoke(new GooglePlayConnectionResult { code = GP_ConnectionResultCode.SERVICE_MISSING });
            ActionPlayerDisconnected?.Invoke();
        });
    }
}

public class GooglePlayManager : Singleton<GooglePlayManager>
{
    public static Action<GP_LeaderboardResult> ActionScoreSubmited;
    public static Action<GooglePlayResult> ActionScoresListLoaded;
    public static Action<GooglePlayResult> ActionLeaderboardsLoaded;

    const string NotConnected = "Google Play is not connected.";
    public GooglePlayerTemplate player;
    public string currentAccount;
    // Boards arrive only after a successful sign-in, so none is known.
    public GPLeaderBoard GetLeaderBoard(string leaderboardId) { return null; }

    public void LoadLeaderBoards()
    {
        AndroidNativeStandInLoop.Later(() => ActionLeaderboardsLoaded?.Invoke(new GooglePlayResult(false, NotConnected)));
    }

    public void LoadTopScores(string leaderboardId, GPBoardTimeSpan span, GPCollectionType collection, int maxResults)
    {
        AndroidNativeStandInLoop.Later(() => ActionScoresListLoaded?.Invoke(new GooglePlayResult(false, NotConnected)));
    }

    public void SubmitScore(string leaderboardName, long score, string tag = "")
    {
        AndroidNativeStandInLoop.Later(() => ActionScoreSubmited?.Invoke(new GP_LeaderboardResult(false, NotConnected)));
    }

    // The board UI needs a connection, which never comes, so nothing opens.
    public void ShowLeaderBoard(string leaderboardName) { }
}
