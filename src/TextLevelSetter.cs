/*
 * Each time it is enabled, writes the current level number plus offset into this object's
 * TextMeshPro text.
 */
using TMPro;

using UnityEngine;

public class TextLevelSetter : MonoBehaviour {
    public int offset;

    private void OnEnable() {
        int level = GameManager.Instance.levelManager.currentLevel + offset;
        GetComponent<TextMeshProUGUI>().text = level.ToString();
    }
}
