// Stand-in for the game's run, level, enemy and valuable classes (global namespace): plain fields and bodies, not the game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class Level : ScriptableObject
{
    public enum Status { Release, WorkInProgress }
    public string NarrativeName;
    public Status status;
    public List<LevelValuables> ValuablePresets = new List<LevelValuables>();
}

public class LevelValuables : ScriptableObject
{
    public List<PrefabRef> tiny = new List<PrefabRef>(), small = new List<PrefabRef>(), medium = new List<PrefabRef>(), big = new List<PrefabRef>(),
        wide = new List<PrefabRef>(), tall = new List<PrefabRef>(), veryTall = new List<PrefabRef>();
}

public class RunManager : MonoBehaviour
{
    public enum ChangeLevelType { Normal, Shop }
    public static RunManager instance;
    public List<Level> levels = new List<Level>();
    public Level levelShop, levelArena, levelCurrent, previousRunLevel;
    public int levelsCompleted, runLives = 3, loadLevel, cosmeticWorldObjectBadLuckCount;
    public List<EnemySetup> enemiesSpawned = new List<EnemySetup>();
    void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetRunLevel()
    {
        levelCurrent = levels[UnityEngine.Random.Range(0, levels.Count)];
    }

    /// <summary>Completing a run level makes it the previous one; a change into the shop goes to the shop level.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChangeLevel(bool _completedLevel, bool _levelFailed, ChangeLevelType _changeLevelType = ChangeLevelType.Normal)
    {
        if (_completedLevel && levels.Contains(levelCurrent))
        {
            previousRunLevel = levelCurrent;
            levelsCompleted++;
        }
        if (_changeLevelType == ChangeLevelType.Shop) levelCurrent = levelShop;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetProgress()
    {
        levelsCompleted = 0;
        enemiesSpawned.Clear();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LeaveToMainMenu() => levelCurrent = null;
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public Level Level;
    public int EnemiesSpawnTarget;
    /// <summary>What each generation step rolled.</summary>
    public List<int> tiles = new List<int>(), modules = new List<int>();
    void Awake() => Instance = this;

    public IEnumerator TileGeneration()
    {
        for (int i = 0; i < 3; i++)
        {
            tiles.Add(UnityEngine.Random.Range(0, 1000));
            yield return null;
        }
    }

    public IEnumerator ModuleGeneration()
    {
        for (int i = 0; i < 3; i++)
        {
            modules.Add(UnityEngine.Random.Range(0, 1000));
            yield return null;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EnemySpawnObject(PrefabRef _enemy, Vector3 _position, EnemySetup _setup) => UnityEngine.Object.Instantiate(_enemy.Prefab, _position, Quaternion.identity);

    public IEnumerator PrefabsPrepare(IEnumerable<PrefabRef> _prefabs, Action _onDone, Action<float> _onProgress)
    {
        yield break;
    }
}

public class RarityPreset : ScriptableObject
{
    public float chance;
}

public class EnemySetup : ScriptableObject
{
    public enum Status { Release, WorkInProgress }
    public Status status;
    public bool levelsCompletedCondition;
    public int levelsCompletedMin, levelsCompletedMax;
    public RarityPreset rarityPreset;
    public List<PrefabRef> spawnObjects = new List<PrefabRef>();
}

public enum EnemyState { Idle, Despawned }

public class EnemyRigidbody : MonoBehaviour
{
    public bool grabbed;
    public float grabStrengthTimer;
    public void GrabRelease(bool forceRelease) => grabbed = false;
}

public class EnemyHealth : MonoBehaviour
{
    public int healthCurrent = 100, spawnValuableMax = 1, spawnValuableCurrent;
    public bool spawnValuable = true;
}

public class Enemy : MonoBehaviour
{
    public EnemyState CurrentState;
    public EnemyRigidbody Rigidbody;
    public EnemyHealth Health;
    public Transform CustomValuableSpawnTransform, CenterTransform;
    public bool HasRigidbody => Rigidbody;
    public bool HasHealth => Health;
    public void EnemyTeleported(Vector3 _teleportPosition) => transform.position = _teleportPosition;
}

public class EnemyParent : MonoBehaviour
{
    public enum Difficulty { Small, Medium, Big }
    public Difficulty difficulty;
    public Enemy Enemy;
    public PhotonView photonView;
    public bool SetupDone;
    public float DespawnedTimer, DespawnedTimeMin = 10f, DespawnedTimeMax = 20f, valuableSpawnTimer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Despawn() => DespawnRPC();

    /// <summary>A player is always close here, so a killed enemy may drop its valuable.</summary>
    public void PlayerCloseCheck() => valuableSpawnTimer = 10f;
    public void DespawnRPC() => gameObject.SetActive(false);
}

public class EnemyDirector : MonoBehaviour
{
    public static EnemyDirector instance;
    public List<EnemySetup> enemiesDifficulty1 = new List<EnemySetup>(), enemiesDifficulty2 = new List<EnemySetup>(), enemiesDifficulty3 = new List<EnemySetup>();
    public List<EnemySetup> enemyList = new List<EnemySetup>(), enemyListCurrent = new List<EnemySetup>();
    public List<EnemyParent> firstSpawnPoints = new List<EnemyParent>();
    public float despawnedDecreaseMultiplier = 1f, despawnedTimeMultiplier = 1f, spawnIdlePauseTimer;
    void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() => spawnIdlePauseTimer = UnityEngine.Random.Range(60f, 120f);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PickEnemies(List<EnemySetup> _enemiesList) => enemyList.Add(_enemiesList[UnityEngine.Random.Range(0, _enemiesList.Count)]);

    public void FirstSpawnPointAdd(EnemyParent _enemyParent) => firstSpawnPoints.Add(_enemyParent);
}

public class ValuableObject : MonoBehaviour
{
    public Value valuePreset;
    public float dollarValueCurrent;
    public void DollarValueSetLogic() => dollarValueCurrent = Mathf.RoundToInt(UnityEngine.Random.Range(valuePreset.valueMin, valuePreset.valueMax));
}

public class ValuableVolume : MonoBehaviour
{
    public enum Type { Tiny, Small, Medium, Big, Wide, Tall, VeryTall }
    public Type VolumeType;
}

public class ValuableDirector : MonoBehaviour
{
    public enum ValuableDebug { Normal, NoValuables, MaxAmount }
    public enum CosmeticWorldObjectDebug { Nothing, CommonOnly }

    public class CosmeticWorldObjectSetup
    {
        public PrefabRef prefab;
        public SemiFunc.Rarity rarity;
        public AnimationCurve chanceCurve;
    }

    public static ValuableDirector instance;
    public PhotonView PhotonView;
    public ValuableDebug valuableDebug;
    public CosmeticWorldObjectDebug cosmeticWorldObjectDebug;
    public float totalMaxValue, totalCurrentValue;
    public int totalMaxAmount, tinyMaxAmount, smallMaxAmount, mediumMaxAmount, bigMaxAmount, wideMaxAmount, tallMaxAmount, veryTallMaxAmount;
    public AnimationCurve totalMaxValueCurve1, tinyMaxAmountCurve1, smallMaxAmountCurve1, mediumMaxAmountCurve1, bigMaxAmountCurve1, wideMaxAmountCurve1, tallMaxAmountCurve1, veryTallMaxAmountCurve1;
    public AnimationCurve totalMaxValueCurve2, tinyMaxAmountCurve2, smallMaxAmountCurve2, mediumMaxAmountCurve2, bigMaxAmountCurve2, wideMaxAmountCurve2, tallMaxAmountCurve2, veryTallMaxAmountCurve2;
    public List<PrefabRef> tinyValuables = new List<PrefabRef>(), smallValuables = new List<PrefabRef>(), mediumValuables = new List<PrefabRef>(), bigValuables = new List<PrefabRef>(),
        wideValuables = new List<PrefabRef>(), tallValuables = new List<PrefabRef>(), veryTallValuables = new List<PrefabRef>();
    public List<ValuableVolume> tinyVolumes, smallVolumes, mediumVolumes, bigVolumes, wideVolumes, tallVolumes, veryTallVolumes;
    public string tinyPath = "Valuables/Tiny", smallPath = "Valuables/Small", mediumPath = "Valuables/Medium", bigPath = "Valuables/Big",
        widePath = "Valuables/Wide", tallPath = "Valuables/Tall", veryTallPath = "Valuables/Very Tall";
    public int tinyChance = 100, smallChance = 100, mediumChance = 100, bigChance = 100, wideChance = 100, tallChance = 100, veryTallChance = 100;
    public int valuableTargetAmount, valuableSpawnPlayerReady, cosmeticWorldObjectTargetAmount, cosmeticWorldObjectSpawnPlayerReady;
    public List<GameObject> valuableSpawnPlayerReadyList = new List<GameObject>(), cosmeticWorldObjectSpawnPlayerReadyList = new List<GameObject>();
    public List<CosmeticWorldObjectSetup> cosmeticWorldObjectSetups = new List<CosmeticWorldObjectSetup>();
    public int cosmeticWorldObjectsLevelLoop = 4;
    public AnimationCurve cosmeticWorldObjectsSpawnCurve = new AnimationCurve(new Keyframe(0f, 0.5f));
    /// <summary>The rarities of the cosmetic objects spawned.</summary>
    public List<SemiFunc.Rarity> cosmeticWorldObjectsSpawned = new List<SemiFunc.Rarity>();
    public bool setupComplete;
    void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IEnumerator SetupHost()
    {
        // Yields at once and spawns no valuables, whereas the game's SetupHost places the level's
        // valuables into its volumes.
        yield break;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ValuableObject SpawnValuable(PrefabRef _valuable, ValuableVolume _volume) => null;

    public List<PrefabRef> GetPossibleValuables(List<PrefabRef> _valuables) => new List<PrefabRef>(_valuables);
    /// <summary>
    /// Always true, so no waiting on other players ever happens, whereas the game checks the ready
    /// list against the players.
    /// </summary>
    public bool SetupPlayersReady(List<GameObject> _readyList) => true;
    public int CosmeticWorldObjectLevelLoopsGet() => RunManager.instance.levelsCompleted / cosmeticWorldObjectsLevelLoop;
    public int CosmeticWorldObjectLevelLoopsClampedGet() => Math.Min(CosmeticWorldObjectLevelLoopsGet(), 3);

    public void SpawnCosmeticWorldObject(SemiFunc.Rarity _rarity, int[] _volumeIndex, List<ValuableVolume>[] _volumes)
    {
        cosmeticWorldObjectsSpawned.Add(_rarity);
        cosmeticWorldObjectTargetAmount++;
    }

    public void ValuablesTargetSetRPC(int _amount) => valuableTargetAmount = _amount;
    public void CosmeticWorldObjectTargetSetRPC(int _amount) => cosmeticWorldObjectTargetAmount = _amount;
    public void VolumesAndSwitchSetup() { }
    /// <summary>
    /// Always true, with VolumesAndSwitchSetup doing nothing, so volume setup is never waited for
    /// here.
    /// </summary>
    public bool VolumesAndSwitchReady() => true;
}
