using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows and hides the canvases, runs the scene's buttons and fills the progress bar.
/// </summary>
public class UIManager : MonoBehaviour
{
    [Header("Canvases")]
    public GameObject mainMenuCanvas;
    public GameObject inGameCanvas;
    public GameObject endGameCanvas;

    [Header("In game")]
    public Image progressBar;
    public Image leftArrowImg;
    public Image rightArrowImg;
    public Button skipButton;
    public TextMeshProUGUI levelClearedText;

    /// <summary>
    /// While set, the progress bar follows the player from its start to the finish line.
    /// </summary>
    public bool updateProgressBar;

    private void Update()
    {
        if (!updateProgressBar)
        {
            return;
        }
        PlayerController player = PlayerController.player;
        float start = player.startingPos.x;
        float end = player.finishLine.transform.position.x;
        progressBar.fillAmount = Math.Clamp((player._t.position.x - start) / (end - start), 0f, 1f);
    }

    /// <summary>
    /// Empties the bar; it follows the player again unless frozen.
    /// </summary>
    public void ResetProgressBar(bool frozen)
    {
        progressBar.fillAmount = 0f;
        updateProgressBar = !frozen;
    }

    public void ShowSkipButton()
    {
        skipButton.gameObject.SetActive(true);
    }

    public void HideSkipButton()
    {
        skipButton.gameObject.SetActive(false);
    }

    public void ShowEndGame()
    {
        endGameCanvas.SetActive(true);
    }

    #region buttons

    public void Play()
    {
        mainMenuCanvas.SetActive(false);
        inGameCanvas.SetActive(true);
    }

    /// <summary>
    /// A rewarded video, then, when it was watched to the end, the skipped level's end event and the
    /// next level.
    /// </summary>
    public void Skip()
    {
        GameManager.Instance.adsManager.StartRewarded().Then(rewarded =>
        {
            if (rewarded)
            {
                GameManager.Instance.analyticsManager.SendEnd(true);
                NextLevel();
            }
        });
    }

    /// <summary>
    /// The end-game display (interstitial, rate popup or nothing), then the next level.
    /// </summary>
    public void Next()
    {
        GameManager.Instance.adsManager.ShowEndGameDisplay().Then(shown => NextLevel());
    }

    #endregion

    private void NextLevel()
    {
        endGameCanvas.SetActive(false);
        levelClearedText.gameObject.SetActive(false);
        // Re-enabled after the load so the level labels show the new number.
        inGameCanvas.SetActive(false);
        GameManager.Instance.levelManager.NextLevel();
        inGameCanvas.SetActive(true);
    }
}
