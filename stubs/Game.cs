// Stand-ins for the game's own types that the mod patches or reads, not the game: members are public, as a mod sees
// them, each answer comes from a plain field that the host sets, and KeyHints' own work is not rebuilt.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public class KeyHints : MonoBehaviour
{
    public GameObject m_combatHints;
    public bool m_keyHintsEnabled = true;

    public void Awake()
    {
    }

    public void UpdateHints()
    {
    }

    public void OnDestroy()
    {
    }
}

public class UIInputHint : MonoBehaviour
{
    public GameObject m_mouseKeyboardHint;
    public GameObject m_gamepadHint;
    public List<object> m_inputLayoutSettings = new List<object>();
}

public class Player
{
    public static Player m_localPlayer;
    public bool m_riding;
    public bool m_dead;

    public bool IsRiding() => m_riding;
    public bool IsDead() => m_dead;
}

public class Game
{
    public static bool m_paused;

    public static bool IsPaused() => m_paused;
}

public class Chat
{
    public static Chat instance;
    public bool m_dialogVisible;

    public bool IsChatDialogWindowVisible() => m_dialogVisible;
}

public class InventoryGui
{
    public static InventoryGui instance;
    public static bool m_visible;
    public bool IsSkillsPanelOpen;
    public bool IsTrophisPanelOpen;
    public bool IsAchievementsPanelOpen;
    public bool IsTextPanelOpen;

    public static bool IsVisible() => m_visible;
}

public class Hud
{
    public static bool m_inRadial;

    public static bool InRadial() => m_inRadial;
}

public class Localization
{
    public static Localization instance;
    // The words a "$word" stands for, as the host fills them.
    public readonly Dictionary<string, string> m_words = new Dictionary<string, string>();
    // The texts it has localized, kept to be localized again.
    public readonly List<TMP_Text> m_cache = new List<TMP_Text>();

    /// <summary>
    ///     Replaces each "$word" that the table holds in every text under the transform, inactive ones too.
    /// </summary>
    public void Localize(Transform root)
    {
        foreach (TMP_Text text in root.gameObject.GetComponentsInChildren<TMP_Text>(true))
        {
            text.text = Regex.Replace(text.text, @"\$(\w+)",
                word => m_words.TryGetValue(word.Groups[1].Value, out string value) ? value : word.Value);
            if (!m_cache.Contains(text)) m_cache.Add(text);
        }
    }

    public void RemoveTextFromCache(TMP_Text text) => m_cache.Remove(text);
}
