/*
 * Drives a run through the game methods that the plugin patches and checks that each random choice
 * follows the seed: level order, layout steps, enemy picks and spawns, orb values, valuables and
 * truck text. Most tests begin with NewGame, which rebuilds the world, sets the seed and starts a
 * new game. They then call game methods directly and compare two runs with the same seed, or
 * compare against System.Random seeded from the number plus an offset. Numeric seeds show the
 * offsets used: the level stream gets the number plus 2, the shop stream plus 3, and the single
 * enemy's orb stream below plus 5.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace RepoSeeded.Tests
{
    public class RunTests
    {
        static RunManager Run => RunManager.instance;
        static EnemyDirector Enemies => EnemyDirector.instance;
        static ValuableDirector Valuables => ValuableDirector.instance;

        static void NewGame(string seed)
        {
            Game.Scene(seed);
            Game.NewGame();
        }

        /// <summary>
        /// Spawns from the setup's first spawn object at x on the ground line, passing the setup so
        /// the plugin can give the enemy its orb stream.
        /// </summary>
        static void Spawn(EnemySetup setup, float x) => LevelGenerator.Instance.EnemySpawnObject(setup.spawnObjects[0], new Vector3(x, 0f, 0f), setup);

        [Fact]
        public void LevelChoiceFollowsTheSeedAndNeverRepeats()
        {
            string Levels(string seed)
            {
                NewGame(seed);
                var chosen = new List<string>();
                for (int i = 0; i < 8; i++)
                {
                    Run.SetRunLevel();
                    chosen.Add(Run.levelCurrent.name);
                    Run.ChangeLevel(true, false);
                }
                // No level is picked twice in a row across the eight picks.
                Assert.All(Enumerable.Range(1, 7), i => Assert.NotEqual(chosen[i - 1], chosen[i]));
                return string.Join(",", chosen);
            }
            var levels = Levels("levels");
            // The run's level list is reordered by the seed: for this seed it ends as Alpha, Beta,
            // Gamma, while seed 5 below gives Gamma, Alpha, Beta.
            Assert.Equal(new[] { "Level - Alpha", "Level - Beta", "Level - Gamma" }, Run.levels.Select(l => l.name));
            Assert.Equal(levels, Levels("levels"));
            Assert.NotEqual(levels, Levels("other levels"));
        }

        [Fact]
        public void LevelChoiceDropsDestroyedAndWorkInProgressLevels()
        {
            NewGame("5");
            var (gamma, alpha, beta) = (Run.levels[0], Run.levels[1], Run.levels[2]);
            // Picking a level moves previousRunLevel into SaveHijack.previousLevel, clears it and
            // resets the bad-luck count.
            Run.previousRunLevel = gamma;
            Run.cosmeticWorldObjectBadLuckCount = 3;
            Run.SetRunLevel();
            Assert.Equal((gamma, null, 0), (SaveHijack.previousLevel, Run.previousRunLevel, Run.cosmeticWorldObjectBadLuckCount));

            // With Alpha destroyed and Beta work in progress while Areas are active, only Gamma is
            // left.
            Run.levelsCompleted = 1;
            Object.Destroy(alpha);
            beta.status = Level.Status.WorkInProgress;
            GameManager.instance.wipActive.Add(DebugCommandHandler.WIPTypes.Areas);
            Run.previousRunLevel = null;
            Run.SetRunLevel();
            Assert.Equal(gamma, Run.levelCurrent);
            // Gamma is picked again even though it was the previous level, since no other level is
            // available.
            Run.previousRunLevel = gamma;
            Run.SetRunLevel();
            Assert.Equal(gamma, Run.levelCurrent);
            // With both remaining levels now work in progress, Beta is picked rather than the
            // previous Gamma.
            gamma.status = Level.Status.WorkInProgress;
            Run.SetRunLevel();
            Assert.Equal(beta, Run.levelCurrent);

            // Resetting the seed restarts the level stream, System.Random(5 + 2).
            RepoSeeded.setSeed("5");
            Run.levels.Clear();
            // With the list empty the current level stays Gamma, and the assertion below shows
            // that no draw was taken from the level stream.
            Run.SetRunLevel();
            Assert.Equal(gamma, Run.levelCurrent);
            Assert.Equal(new System.Random(7).Next(), RepoSeeded.LevelRandom.Next());
        }

        [Fact]
        public void LevelChangeCheckpointsTheStreamsAndSeedsTheShop()
        {
            NewGame("10");
            Game.ChangeLevel();
            // Seed 10 gives a level stream from 12 and a shop stream from 13; the level change
            // took one draw from each.
            var (level, shop) = (new System.Random(12), new System.Random(13));
            int draw = shop.Next();
            // The shop's temporary streams are seeded from that shop draw and from the draw plus
            // 1.
            Assert.Equal(new System.Random(draw).Next(), RepoSeeded.shopTemporaryRandom.Next());
            Assert.Equal(new System.Random(draw + 1).Next(), RepoSeeded.shopKeepTemporaryRandom.Next());
            int engine = UnityEngine.Random.Range(0, int.MaxValue);
            // The engine generator was seeded with the level stream's first draw, so reseeding it
            // here reproduces the value it just gave.
            UnityEngine.Random.InitState(level.Next());
            Assert.Equal(UnityEngine.Random.Range(0, int.MaxValue), engine);
            Game.ChangeLevel();
            // The next change records each stream's second draw as LevelSeed and ShopSeed.
            Assert.Equal((level.Next(), shop.Next()), (RepoSeeded.LevelSeed, RepoSeeded.ShopSeed));
        }

        [Fact]
        public void EachLayoutStepReseedsFromTheLevelStream()
        {
            NewGame("20");
            // Seed 20 gives level stream 22; each layout step reseeds the engine from it.
            var level = new System.Random(22);
            World.Run(LevelGenerator.Instance.TileGeneration());
            World.Run(LevelGenerator.Instance.ModuleGeneration());
            var expected = new List<int>();
            // Traced here: steps 0 to 3 are tiles and each takes one extra level draw after
            // reseeding; steps 4 to 7 are modules and take none; the fourth step of each group
            // records no value, so each list holds three numbers.
            for (int step = 0; step < 8; step++)
            {
                UnityEngine.Random.InitState(level.Next());
                if (step < 4) level.Next();
                if (step % 4 < 3) expected.Add(UnityEngine.Random.Range(0, 1000));
            }
            Assert.Equal(expected, LevelGenerator.Instance.tiles.Concat(LevelGenerator.Instance.modules));
        }

        [Fact]
        public void EnemyPicksFollowTheSeed()
        {
            string Picks(string seed)
            {
                NewGame(seed);
                Enemies.Start();
                Spawn(Enemies.enemiesDifficulty1[0], 0f);
                // Picking from all three difficulties eight times; the engine must take every pick
                // from the seeded streams.
                for (int i = 0; i < 8; i++) Enemies.PickEnemies(Enemies.enemiesDifficulty1.Concat(Enemies.enemiesDifficulty2).Concat(Enemies.enemiesDifficulty3).ToList());
                Assert.Equal(Enemies.enemyList, Enemies.enemyListCurrent);
                // Picking enemies clears the orb streams that the spawn above created.
                Assert.Empty(RepoSeeded.EnemyOrbRandoms);
                // The idle pause timer is part of the result, so it too must follow the seed.
                return string.Join(",", Enemies.enemyListCurrent.Select(e => e.name)) + Enemies.spawnIdlePauseTimer;
            }
            Assert.Equal(Picks("enemies"), Picks("enemies"));
            Assert.NotEqual(Picks("enemies"), Picks("other enemies"));
        }

        [Fact]
        public void EnemyWeightsWindowsAndWorkInProgress()
        {
            NewGame("weights");
            var (duck, gnome, robe) = (Enemies.enemiesDifficulty1[0], Enemies.enemiesDifficulty1[1], Enemies.enemiesDifficulty3[0]);
            EnemySetup Pick(params EnemySetup[] choices)
            {
                Enemies.PickEnemies(choices.ToList());
                return Enemies.enemyListCurrent.Last();
            }
            // Counts how often the gnome wins fifty picks between duck and gnome, with the spawned
            // list and the current enemy list set before each pick.
            int Gnomes(EnemySetup[] spawned, EnemySetup[] listed) => Enumerable.Range(0, 50).Count(i =>
            {
                (Run.enemiesSpawned, Enemies.enemyList) = (spawned.ToList(), listed.ToList());
                return Pick(duck, gnome) == gnome;
            });
            // With nothing spawned or listed, the gnome wins 5 to 25 of the 50.
            Assert.InRange(Gnomes(new EnemySetup[0], new EnemySetup[0]), 5, 25);
            // Ducks already spawned, or already listed, push the choice to the gnome in 40 or more
            // of the 50.
            Assert.InRange(Gnomes(new[] { duck, duck, duck }, new EnemySetup[0]), 40, 50);
            Assert.InRange(Gnomes(new EnemySetup[0], Enumerable.Repeat(duck, 9).ToArray()), 40, 50);
            Run.enemiesSpawned = Enumerable.Repeat(duck, 10).ToList();
            // A sole choice is still picked however often it has spawned.
            Assert.Equal(duck, Pick(duck));

            (robe.levelsCompletedCondition, robe.levelsCompletedMin, Run.levelsCompleted) = (true, 2, 5);
            // Minimum 2 with 5 levels completed lets the robe through; a maximum of 3 then rules
            // it out.
            Assert.Equal(robe, Pick(robe));
            robe.levelsCompletedMax = 3;
            Assert.Null(Pick(robe));
            (robe.levelsCompletedMax, Run.levelsCompleted) = (0, 1);
            // Maximum 0 with 1 level completed still gives nothing, as 1 is under the minimum of
            // 2.
            Assert.Null(Pick(robe));

            GameManager.instance.wipActive.Add(DebugCommandHandler.WIPTypes.Enemies);
            duck.status = EnemySetup.Status.WorkInProgress;
            // With Enemies marked active as work in progress, the work-in-progress duck loses to
            // the gnome every time but is still taken when it is the only choice.
            Assert.All(Enumerable.Range(0, 10), i => Assert.Equal(gnome, Pick(duck, gnome)));
            Assert.Equal(duck, Pick(duck));
        }

        [Fact]
        public void EnemySpawnGivesEachEnemyItsOrbStream()
        {
            NewGame("spawn");
            var duck = Enemies.enemiesDifficulty1[0];
            Spawn(duck, 7f);
            var parent = World.Spawned<EnemyParent>().Single();
            // A spawned parent finishes setup, gets its own orb stream and is kept in
            // firstSpawnPoints.
            Assert.True(parent.SetupDone && RepoSeeded.EnemyOrbRandoms.ContainsKey(parent) && Enemies.firstSpawnPoints.Contains(parent));
            // The enemy stands at the spawn x, 7, and the spawn target counts 1.
            Assert.Equal((7f, 1), (parent.Enemy.transform.position.x, LevelGenerator.Instance.EnemiesSpawnTarget));

            GameManager.instance.gameMode = 1;
            Spawn(duck, 8f);
            // A missing resource is logged rather than thrown.
            Assert.Contains("couldn't spawn enemy Enemies/Missing", Game.Log(() => LevelGenerator.Instance.EnemySpawnObject(new PrefabRef<GameObject> { ResourcePath = "Enemies/Missing" }, Vector3.zero, duck)));
            // Only the two real spawns count, so the target is 2.
            Assert.Equal((2, 2), (World.Spawned<EnemyParent>().Length, LevelGenerator.Instance.EnemiesSpawnTarget));

            var bare = new GameObject("Bare Enemy", typeof(EnemyParent));
            bare.transform.parent = World.Resources;
            GameManager.instance.gameMode = 0;
            // A prefab with no Enemy component is logged, yet with gameMode 0 it still raises the
            // target to 3.
            Assert.Contains("has no Enemy component", Game.Log(() => LevelGenerator.Instance.EnemySpawnObject(new PrefabRef<GameObject> { ResourcePath = "Enemies/Bare", Prefab = bare }, Vector3.zero, null)));
            Assert.Equal(3, LevelGenerator.Instance.EnemiesSpawnTarget);
        }

        [Fact]
        public void OrbValuesFollowEachEnemysOwnStream()
        {
            string Orbs(bool reverse)
            {
                NewGame("orbs");
                Spawn(Enemies.enemiesDifficulty1[0], 0f);
                Spawn(Enemies.enemiesDifficulty2[0], 5f);
                var enemies = World.Spawned<EnemyParent>();
                // Killing in either order must give the same orbs, because each enemy draws from
                // its own stream.
                foreach (var enemy in reverse ? enemies.Reverse() : enemies)
                {
                    enemy.Enemy.Health.healthCurrent = 0;
                    enemy.Despawn();
                    // Each despawn sets a timer between 30 and 60.
                    Assert.InRange(enemy.DespawnedTimer, 30f, 60f);
                }
                // Sorting by x ties each orb to its enemy: the difficulty 1 enemy at 0 drops a
                // small orb, the difficulty 2 enemy at 5 a medium one.
                return string.Join(",", World.Spawned<ValuableObject>().OrderBy(v => v.transform.position.x).Select(v => v.name + v.dollarValueCurrent));
            }
            var orbs = Orbs(false);
            Assert.StartsWith("Enemy Valuable - Small(Clone)", orbs);
            Assert.Contains("Enemy Valuable - Medium(Clone)", orbs);
            Assert.Equal(orbs, Orbs(true));

            NewGame("30");
            Spawn(Enemies.enemiesDifficulty1[0], 0f);
            var alive = World.Spawned<EnemyParent>().Single();
            (GameManager.instance.gameMode, Photon.Pun.PhotonNetwork.IsMasterClient) = (1, false);
            alive.Despawn();
            // The despawn above, in gameMode 1 without being master client, did nothing: the enemy
            // stays idle.
            Photon.Pun.PhotonNetwork.IsMasterClient = true;
            Assert.Equal(EnemyState.Idle, alive.Enemy.CurrentState);
            // Seed 30 gives orb stream 35, and two draws are already spent, so the untouched
            // stream's next draw is the third.
            var orb = new System.Random(35);
            orb.Next();
            orb.Next();
            Assert.Equal(orb.Next(), RepoSeeded.EnemyOrbRandom.Next());
            alive.DespawnedTimeMin = alive.DespawnedTimeMax = 0.1f;
            // A 0.1 second window still leaves a timer of 1, and with health left the enemy is set
            // to drop no valuable.
            alive.Despawn();
            Assert.Equal((EnemyState.Despawned, 1f, 0), (alive.Enemy.CurrentState, alive.DespawnedTimer, alive.Enemy.Health.spawnValuableCurrent));
        }

        [Fact]
        public void ValuablesFollowTheSeedWhateverTheSceneOrder()
        {
            string Spawned(string seed, bool reverse)
            {
                NewGame(seed);
                Run.SetRunLevel();
                LevelGenerator.Instance.Level = Run.levelCurrent;
                var volumes = Object.FindObjectsByType<ValuableVolume>(FindObjectsSortMode.None);
                // The first volume is moved before cloning, and its clone keeps that position.
                volumes[0].transform.position = new Vector3(-3f, 0f, 9f);
                // Recreating the volumes in reverse changes their scene order, which must not
                // change what spawns where.
                if (reverse)
                    foreach (var volume in volumes.Reverse())
                    {
                        Object.Instantiate(volume.gameObject);
                        Object.Destroy(volume.gameObject);
                    }
                World.Run(Valuables.SetupHost());
                Assert.True(Valuables.setupComplete);
                return string.Join(",", World.Spawned<ValuableObject>().Select(v => v.name + v.transform.position + v.dollarValueCurrent));
            }
            var valuables = Spawned("valuables", false);
            Assert.Equal(valuables, Spawned("valuables", true));
            Assert.NotEqual(valuables, Spawned("other valuables", false));
            // The spawned value ends above the maximum value, and the amount equals the target
            // amount.
            Assert.True(Valuables.totalCurrentValue > Valuables.totalMaxValue && Valuables.totalMaxAmount == Valuables.valuableTargetAmount);
        }

        [Fact]
        public void ValuableAmountsCurvesAndDebugModes()
        {
            ValuableDirector Setup(int levelsCompleted, System.Action change = null)
            {
                NewGame("amounts");
                (Run.levelCurrent, Run.levelsCompleted, LevelGenerator.Instance.Level) = (Run.levels[0], levelsCompleted, Run.levels[0]);
                change?.Invoke();
                World.Run(Valuables.SetupHost());
                return Valuables;
            }
            // 15 levels completed give a maximum value of 80 and 6 tiny slots; 5 levels give 40
            // and 4.
            Assert.Equal((80f, 6), (Setup(15).totalMaxValue, Valuables.tinyMaxAmount));
            Assert.Equal((40f, 4), (Setup(5).totalMaxValue, Valuables.tinyMaxAmount));
            // The arena level overrides the usual amounts: value 50, one tiny slot and four items
            // in all.
            Setup(15, () => Run.levelCurrent = Run.levelArena = new Level { name = "Arena" });
            Assert.Equal((50f, 1, 4), (Valuables.totalMaxValue, Valuables.tinyMaxAmount, Valuables.totalMaxAmount));
            // Debug modes set the target directly: MaxAmount gives 8, NoValuables 0; a level with
            // no presets also gives 0.
            Assert.Equal(8, Setup(0, () => Valuables.valuableDebug = ValuableDirector.ValuableDebug.MaxAmount).valuableTargetAmount);
            Assert.Equal(0, Setup(0, () => Valuables.valuableDebug = ValuableDirector.ValuableDebug.NoValuables).valuableTargetAmount);
            Assert.Equal(0, Setup(0, () => Run.levels[0].ValuablePresets.Clear()).valuableTargetAmount);
            // Four bad-luck levels force a common cosmetic object.
            Assert.Equal(new[] { SemiFunc.Rarity.Common }, Setup(0, () => Run.cosmeticWorldObjectBadLuckCount = 4).cosmeticWorldObjectsSpawned);
            Assert.Equal(4, Setup(0, () => Valuables.cosmeticWorldObjectDebug = ValuableDirector.CosmeticWorldObjectDebug.CommonOnly).cosmeticWorldObjectTargetAmount);

            // Setting gameMode 1 must not change the values dollar for dollar.
            string single = string.Join(",", World.Spawned<ValuableObject>().Select(v => v.dollarValueCurrent));
            Setup(0, () => (Valuables.cosmeticWorldObjectDebug, GameManager.instance.gameMode) = (ValuableDirector.CosmeticWorldObjectDebug.CommonOnly, 1));
            Assert.Equal(single, string.Join(",", World.Spawned<ValuableObject>().Select(v => v.dollarValueCurrent)));
            // A missing resource returns null and is logged rather than thrown.
            Assert.Contains("couldn't spawn valuable Valuables/Missing", Game.Log(() => Assert.Null(Valuables.SpawnValuable(new PrefabRef { ResourcePath = "Valuables/Missing" }, Object.FindObjectsByType<ValuableVolume>(FindObjectsSortMode.None)[0]))));
        }

        [Fact]
        public void TruckTextFollowsTheSeed()
        {
            string Lines(string seed)
            {
                NewGame(seed);
                World.Run(LevelGenerator.Instance.TileGeneration());
                var truck = Object.FindObjectsByType<TruckScreenText>(FindObjectsSortMode.None).Single();
                // Eight lines in a row, each chosen by NextLine, must match for equal seeds and
                // differ otherwise.
                return string.Join("|", Enumerable.Range(0, 8).Select(i =>
                {
                    truck.NextLine(i);
                    return truck.currentLine;
                }));
            }
            Assert.Equal(Lines("truck"), Lines("truck"));
            Assert.NotEqual(Lines("truck"), Lines("other truck"));
        }

        [Fact]
        public void ExtractionMessageNoLongerPingsEnemies()
        {
            Game.Scene("message");
            // The extraction message is rewritten to read ENABLED; other messages pass through
            // unchanged.
            SemiFunc.UIBigMessage("EXTRACTION POINT ACTIVATED", "", 1f, Color.white, Color.white);
            Assert.Equal("EXTRACTION POINT ENABLED", SemiFunc.bigMessage);
            SemiFunc.UIBigMessage("TRUCK ACTIVATED", "", 1f, Color.white, Color.white);
            Assert.Equal("TRUCK ACTIVATED", SemiFunc.bigMessage);
        }
    }
}
