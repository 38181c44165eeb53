using System.Collections;
using System.Collections.Generic;
using AlreNor.Services.DevTools.Cache;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads the level scenes in turn. currentLevel is 1-based and kept across restarts; past the last scene the
/// levels start over from the first.
/// </summary>
public class LevelManager : MonoBehaviour
{
    private const string CurrentLevelKey = "CurrentLevelKey";

    public List<SceneField> levels = new List<SceneField>();
    public CameraBoundariesSetter cameraBoundariesSetter;
    public ColorChanger colorChanger;

    public int currentLevel = 1;

    private void Awake()
    {
        currentLevel = DataCache.GetValue(CurrentLevelKey, 1, false);
    }

    public void LoadLevel()
    {
        SceneManager.LoadScene(levels[(currentLevel - 1) % levels.Count]);
        StartCoroutine(SetCameraOnLoad());
    }

    /// <summary>
    /// Counts up, moves to the next skin every NbLevelsToChange levels, and loads.
    /// </summary>
    public void NextLevel()
    {
        currentLevel++;
        DataCache.CacheValue(CurrentLevelKey, currentLevel, -1, TIME_UNIT.Milliseconds, false);
        if ((currentLevel - 1) % colorChanger.NbLevelsToChange == 0)
        {
            colorChanger.SetLevelColor();
        }
        LoadLevel();
    }

    private IEnumerator SetCameraOnLoad()
    {
        // The scene is in place one frame after LoadScene.
        yield return null;
        cameraBoundariesSetter.SetCameraBoundaries();
    }
}
