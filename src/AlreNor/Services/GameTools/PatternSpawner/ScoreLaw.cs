/*
 * Chooses a pattern difficulty from a score. The score, or a debug score, selects the first band
 * whose MaxValue exceeds it, and that band picks a difficulty by weighted chance. A fresh
 * parameter set holding that difficulty and any given position then goes to the picker's random
 * search.
 */
using System;
using RSG;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.GameTools.PatternSpawner
{
    [Serializable]
    public class ScoreLaw: ISpawnLaw
    {

        
        [SerializeField]
        internal List<ProbabilitiesDefinition> DifficultyLevels;

        [SerializeField]
        internal DebugProbability DebugProbability;

        public IPromise<PatternController> GetRandomPattern(IPatternPicker patternPicker,  Dictionary<string, object> parameters, PatternController last = null)
        {
            if (!DebugProbability.IsActive && !parameters.ContainsKey(PatternSpawnerManager.SCORE_KEY))
                return Promise<PatternController>.Rejected(new SystemException("No " + PatternSpawnerManager.SCORE_KEY + " founded in parameters."));

            // SCORE_KEY must hold a boxed float; unboxing a boxed int or double throws
            // InvalidCastException.
            float score = DebugProbability.IsActive ? DebugProbability.DebugScore : (float)parameters[PatternSpawnerManager.SCORE_KEY];

            int difficulty = GetRandomDifficulty(score);

            Dictionary<string, object> patternParameters;

            // A new dictionary, so the picker's INDEX_KEY writes do not reach the caller's
            // parameters.
            patternParameters = new Dictionary<string, object>()
            {
                { PatternSpawnerManager.DIFFICULTY_KEY, difficulty }
            };

            if (parameters.ContainsKey(PatternSpawnerManager.POSITION_KEY))
                patternParameters.Add(PatternSpawnerManager.POSITION_KEY, parameters[PatternSpawnerManager.POSITION_KEY]);

            return patternPicker.GetRandomPattern(patternParameters, last);
        }


        internal int GetRandomDifficulty(float value)
        {
            // A single band applies to every score, even one above its MaxValue.
            if (DifficultyLevels.Count == 1)
                return DifficultyLevels[0].GetRandomDifficulty();

            // Bands are expected in ascending MaxValue order, e.g. 100 then 500. A score of 250
            // uses the second band, while 600 falls through to 0, as does an empty list.
            foreach (var item in DifficultyLevels)
            {
                if (value < item.MaxValue)
                    return item.GetRandomDifficulty();
            }

            return 0;
        }

    }

    [Serializable]
    internal class ProbabilitiesDefinition
    {

        [SerializeField]
        internal float MaxValue;

        [SerializeField]
        internal List<ProbabiltyDefinition> Probabilities;

        /// <summary>
        /// Weighted pick. With weights 1 and 3, max is 4 and selected is 0..3; value 0 gives
        /// the first entry and 1..3 the second.
        /// </summary>
        internal int GetRandomDifficulty()
        {
            int max = 0;
            foreach (var item in Probabilities)
            {
                max += item.Weight;
            }

            // The int Range excludes max. With all weights zero, max is 0, selected stays 0,
            // nothing goes below zero, and the fallback 0 is returned.
            int selected = UnityEngine.Random.Range(0, max);

            foreach (var item in Probabilities)
            {
                selected -= item.Weight;
                if (selected < 0)
                    return item.Difficulty;
            }

            return 0;
        }

    }



    /// <summary>
    /// Weight is a relative share; Difficulty is matched against PatternControllerLevelList.Tag by
    /// the picker.
    /// </summary>
    [Serializable]
    internal class ProbabiltyDefinition
    {
        [SerializeField]
        internal int Difficulty;

        [SerializeField]
        internal int Weight;
    }

    [Serializable]
    internal class DebugProbability
    {
        [SerializeField]
        internal bool IsActive;

        [SerializeField]
        internal float DebugScore;
    }
}
