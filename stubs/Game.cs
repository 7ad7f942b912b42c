// Stand-in for the game itself (global namespace): plain classes with the fields and methods the plugin uses, not the game.
// Patched methods are NoInlining so that Harmony's patches always run; bodies the plugin lets run draw from UnityEngine.Random as the game's would.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public static class ListExtension
{
    /// <summary>Fisher–Yates over the engine's generator.</summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }
}

public class PrefabRef
{
    public string ResourcePath;
    public GameObject Prefab;
}

public class PrefabRef<T> : PrefabRef where T : UnityEngine.Object { }

public class Value : ScriptableObject
{
    public float valueMin, valueMax;
}

public class DebugCommandHandler
{
    public enum WIPTypes { Areas, Enemies, ValuableManager }
}

public static class SemiFunc
{
    public enum itemType { item, item_upgrade, upgrade, health_pack, item_consumable }
    public enum itemSecretShopType { None, Secret1, Secret2 }
    public enum Rarity { Common, Rare, SuperRare, UltraRare }

    /// <summary>The last big message shown.</summary>
    public static string bigMessage;

    public static bool IsMultiplayer() => GameManager.Multiplayer();
    public static bool IsMasterClientOrSingleplayer() => !IsMultiplayer() || PhotonNetwork.IsMasterClient;
    public static bool IsNotMasterClient() => IsMultiplayer() && !PhotonNetwork.IsMasterClient;
    public static bool RunIsShop() => RunManager.instance.levelCurrent == RunManager.instance.levelShop;
    public static bool RunIsArena() => RunManager.instance.levelCurrent == RunManager.instance.levelArena;
    public static bool RunIsLevel() => RunManager.instance.levels.Contains(RunManager.instance.levelCurrent);
    public static float RunGetDifficultyMultiplier1() => Mathf.Clamp(RunManager.instance.levelsCompleted / 10f, 0f, 1f);
    public static float RunGetDifficultyMultiplier2() => Mathf.Clamp((RunManager.instance.levelsCompleted - 10) / 10f, 0f, 1f);
    public static int StatGetItemsPurchased(string itemName) => StatsManager.instance.itemsPurchased.TryGetValue(itemName, out int n) ? n : 0;
    public static string ModuleNameGet(Transform transform) => transform.parent ? transform.parent.name : transform.name;
    public static string ModuleNameGet(Vector3 position) => position.ToString();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void UIBigMessage(string message, string emoji, float size, Color colorMain, Color colorFlash) => bigMessage = message;
}

public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    /// <summary>0 single player, 1 multiplayer.</summary>
    public int gameMode;
    public List<DebugCommandHandler.WIPTypes> wipActive = new List<DebugCommandHandler.WIPTypes>();
    void Awake() => instance = this;
    public bool IsWIPActive(DebugCommandHandler.WIPTypes type) => wipActive.Contains(type);
    public static bool Multiplayer() => instance.gameMode == 1;
}

public class GameDirector : MonoBehaviour
{
    public static GameDirector instance;
    public List<GameObject> PlayerList = new List<GameObject>();
    void Awake() => instance = this;
}

public class DataDirector : MonoBehaviour
{
    public enum Setting { EnemyRandomizer }
    public static DataDirector instance;
    void Awake() => instance = this;
    /// <summary>
    /// Always returns 0 and ignores the setting asked for, whereas the game returns the value
    /// stored for that setting.
    /// </summary>
    public int SettingValueFetch(Setting setting) => 0;
}

public class DebugComputerCheck : MonoBehaviour
{
    public static DebugComputerCheck instance;
    public bool DebugDisable, LevelDebug, ModuleOverrideActive;
    public GameObject ModuleOverride;
    void Awake() => instance = this;
}

public class AssetManager : MonoBehaviour
{
    public static AssetManager instance;
    public GameObject enemyValuableSmall, enemyValuableMedium, enemyValuableBig;
    void Awake() => instance = this;
}

public class MenuPageLobby : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ButtonStart() { }
}

public class MenuPageSaves : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnNewGame() { }
}

public class TruckScreenText : MonoBehaviour
{
    public List<string> lines = new List<string>();
    public string currentLine;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void NextLine(int _currentLineIndex) => currentLine = lines[UnityEngine.Random.Range(0, lines.Count)];
}
