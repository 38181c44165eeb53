/*
 * Chooses patterns from hand-made stage layouts, where each LevelDefinition lists the pattern
 * slots of one stage. GetRandomPattern reads a level and slot from the parameters, clamps both to
 * the last entry, and turns the slot into difficulty and index parameters for the picker. It uses
 * the picker's random search when the slot asks for randomness and a direct pick otherwise. The
 * other methods map a stage number to its length or its definition, and an active debug level
 * overrides the stage in all three.
 */
using System;
using RSG;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.GameTools.PatternSpawner
{
    [Serializable]
    public class StageLaw: ISpawnLaw
    {
        
        [SerializeField]
        internal List<LevelDefinition> LevelDefinitions;

        [SerializeField]
        internal DebugLevel DebugLevel;

        public IPromise<PatternController> GetRandomPattern(IPatternPicker patternPicker, Dictionary<string, object> parameters, PatternController last = null)
        {
            // A null dictionary becomes empty, so it ends in the missing-level rejection unless
            // debug is on.
            if (parameters == null) parameters = new Dictionary<string, object>();

            if (!DebugLevel.IsActive)
            {
                if (!parameters.ContainsKey(PatternSpawnerManager.LEVEL_KEY))
                    return Promise<PatternController>.Rejected(new Exception("No parameter level found."));

                if (!parameters.ContainsKey(PatternSpawnerManager.PATTERN_KEY))
                    return Promise<PatternController>.Rejected(new Exception("No parameter pattern found."));
            }

            // In debug mode the debug level replaces the level key, but the pattern key is still read,
            // so a missing one throws KeyNotFoundException rather than rejecting.
            int levelIndex = DebugLevel.IsActive ? DebugLevel.LevelIndex : (int)parameters[PatternSpawnerManager.LEVEL_KEY];
            int patternIndex = (int)parameters[PatternSpawnerManager.PATTERN_KEY];

            // Only the upper end is clamped, e.g. level 9 with 4 definitions reads index 3, while
            // a negative level is used as given.
            if (levelIndex >= LevelDefinitions.Count) levelIndex = LevelDefinitions.Count - 1;
            // The length comes from the same definition the selection below indexes.
            int patternLength = LevelDefinitions[levelIndex].Patterns.Count;

            if (patternIndex >= patternLength) patternIndex = patternLength-1;
            PatternSelection selection = LevelDefinitions[levelIndex].Patterns[patternIndex];

            Dictionary<string, object> patternParameters;

            patternParameters = new Dictionary<string, object>()
            {
                { PatternSpawnerManager.DIFFICULTY_KEY, selection.Difficulty },
                {PatternSpawnerManager.INDEX_KEY, selection.Index }
            };

            if (selection.IsFullyRandom)
                patternParameters[PatternSpawnerManager.DIFFICULTY_KEY] = UnityEngine.Random.Range(3, LevelDefinitions.Count);

            // The random search overwrites INDEX_KEY, so selection.Index matters only for direct
            // picks.
            if(selection.IsRandomIndex || selection.IsFullyRandom)
                return patternPicker.GetRandomPattern(patternParameters, last);

            return patternPicker.GetSpecificPattern(patternParameters);
        }

        public int GetLengthOfLevel(int level)
        {
            if (DebugLevel.IsActive) level = DebugLevel.LevelIndex;

            // Clamps both ends, e.g. -2 gives 0 and a level past the list gives the last
            // definition.
            level = level < 0 ? 0 : level >= LevelDefinitions.Count ? LevelDefinitions.Count-1 : level;

            return LevelDefinitions[level].Patterns.Count;
        }

        internal LevelDefinition GetCurrentLevelDefinition(int levelIndex)
        {
            LevelDefinition current = null;

            if (DebugLevel.IsActive) levelIndex = DebugLevel.LevelIndex;

            if (levelIndex < 0) levelIndex = 0;

            // Returns the first definition whose inclusive range holds the stage, and otherwise
            // the one with the highest ToStage seen. For example, ranges 0-4 and 5-9 with stage 12
            // give 5-9, and an empty list gives null.
            foreach (var item in LevelDefinitions)
            {
                if (item.IsInRange(levelIndex))
                    return item;

                // == is not overloaded, so current == null is a plain reference check that runs
                // before the ToStage comparison.
                if (current == null || current < item)
                    current = item;
            }

            return current;
        }


    }

    [Serializable]
    internal class LevelDefinition
    {
        [Tooltip("Inclusive number")]
        [SerializeField]
        internal int FromStage;

        [Tooltip("Inclusive number")]
        [SerializeField]
        internal int ToStage;

        [SerializeField]
        internal List<PatternSelection> Patterns;

        internal bool IsInRange(int StageIndex)
        {
            return FromStage <= StageIndex && StageIndex <= ToStage; 
        }

        /// <summary>
        /// Ordering looks only at ToStage; C# requires &lt; and &gt; to be declared together.
        /// </summary>
        public static bool operator > (LevelDefinition a, LevelDefinition b)
        {
            return a.ToStage > b.ToStage;
        }

        public static bool operator < (LevelDefinition a, LevelDefinition b)
        {
            return a.ToStage < b.ToStage;
        }
    }

    [Serializable]
    internal class PatternSelection
    {
        /// <summary>
        /// IsFullyRandom ignores both Difficulty and Index, while IsRandomIndex keeps Difficulty
        /// but lets the picker choose the index.
        /// </summary>
        [SerializeField]
        internal bool IsFullyRandom;

        [SerializeField]
        internal int Difficulty;

        [SerializeField]
        internal bool IsRandomIndex;

        [SerializeField]
        internal int Index;
    }

    [Serializable]
    internal class DebugLevel
    {
        [SerializeField]
        internal bool IsActive;

        [SerializeField]
        internal int LevelIndex;
    }

}
