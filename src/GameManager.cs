using UnityEngine;

/// <summary>
/// The start of the game: holds the managers, has the level manager load the current level and shows the menu.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    public UIManager uiManager;
    public LevelManager levelManager;
    public AnalyticsManager analyticsManager;
    public AdsManager adsManager;

    private void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        levelManager.LoadLevel();
        // Shown after the load, so the prop the menu's BalancingPlayerManager spawns is not unloaded with the main scene.
        uiManager.mainMenuCanvas.SetActive(true);
    }
}
