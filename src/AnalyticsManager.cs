using AlreNor.Services.ExternalServices.Analytics;
using UnityEngine;

/// <summary>
/// The game's analytics events, for the current level.
/// </summary>
public class AnalyticsManager : MonoBehaviour
{
    private int Level
    {
        get { return GameManager.Instance.levelManager.currentLevel; }
    }

    public void SendStart()
    {
        GameEvents.StartGame(GAME_TYPE.STAGE, Level);
    }

    /// <summary>
    /// A skipped level ends as a fail. The score is the progress reached.
    /// </summary>
    public void SendEnd(bool skipped)
    {
        GameEvents.EndGame(GAME_TYPE.STAGE, skipped ? COMPLETION_STATUS.FAIL : COMPLETION_STATUS.COMPLETE,
            GameManager.Instance.uiManager.progressBar.fillAmount, false, skipped ? "skip" : "finish", Level);
    }

    public void SendRespawn(float progress)
    {
        AnalyticsCenter.SendEvent("stage respawn:" + Level, progress);
    }

    public void ShowRatePopup()
    {
        AnalyticsCenter.SendEvent("rate popup shown");
    }
}
