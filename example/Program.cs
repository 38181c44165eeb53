using UnityEngine;

/// <summary>
/// The engine's part: builds the scenes, then plays level 1 into level 2 through StandIn (clicks, presses, the
/// player moved and its collisions delivered as physics would), the logs telling what happened.
/// Needs the backend stand-in running (dotnet run --project stubs/Server).
/// </summary>
public static class Program
{
    public static void Main()
    {
        Scenes.Start();
        Run(1f);
        Say("GDPR popup shown: " + (GameObject.Find("GDPRPopup(Clone)") != null) + "; accept");
        Scenes.Click("Accept");
        Run(0.5f);

        Say("click Play, level " + GameManager.Instance.levelManager.currentLevel);
        Scenes.Click("Play");
        Run(0.5f);
        PlayerController player = PlayerController.player;
        Say("finish off-screen to the right, arrow shown: " + GameManager.Instance.uiManager.rightArrowImg.gameObject.activeSelf);

        StandIn.SetMouseButton(true, new Vector3(540f, 960f));
        Run(0.1f);
        Say("press: hooked the target at " + player.hookedTarget.transform.position);
        // Physics: the rope swings the player forward and up.
        player.transform.position = new Vector3(6f, 2f);
        player._rb.velocity = new Vector2(6f, 3f);
        Run(0.3f);
        StandIn.SetMouseButton(false, new Vector3(540f, 960f));
        Run(0.1f);
        Say("release: velocity " + player._rb.velocity + ", progress " + GameManager.Instance.uiManager.progressBar.fillAmount);

        // Physics: the player falls into the bottom camera limits.
        player.transform.position = new Vector3(8f, -12f);
        player.gameObject.SendMessage("OnTriggerStay2D", GameObject.Find("CameraLimitsBottom").GetComponent<Collider2D>());
        Run(0.5f);
        Say("death: respawned at " + player.transform.position);

        // Physics: a jump lands the player on the finish, still going up.
        player.transform.position = new Vector3(player.finishLine.transform.position.x, 0.5f);
        player._rb.velocity = new Vector2(3f, 1f);
        Run(0.1f);
        player.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(GameObject.Find("Finish")));
        Run(0.5f);
        Say("finish: time scale " + Time.timeScale + ", level cleared shown " + GameManager.Instance.uiManager.levelClearedText.gameObject.activeSelf);
        Run(2.5f);

        Say("end screen shown " + GameManager.Instance.uiManager.endGameCanvas.activeSelf + "; click Next");
        Scenes.Click("Next");
        Run(1f);
        // The end-game display may be the rate popup (AdsManager.displays, by games finished).
        if (GameObject.Find("Later") != null)
        {
            Say("rate popup shown; click Later");
            Scenes.Click("Later");
        }
        Run(2f);
        Say("level " + GameManager.Instance.levelManager.currentLevel + " loaded, label " + GameObject.Find("LevelText").GetComponent<TMPro.TextMeshProUGUI>().text
            + ", finish at x " + PlayerController.player.finishLine.transform.position.x);
    }

    private static void Run(float seconds)
    {
        for (float t = 0f; t < seconds; t += 1f / 60f)
        {
            StandIn.Step(1f / 60f);
        }
    }

    private static void Say(string what)
    {
        Debug.Log("[example] " + what);
    }
}
