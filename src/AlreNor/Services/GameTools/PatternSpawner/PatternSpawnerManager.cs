/*
 * Entry point that spawns level patterns. SpawnPattern resolves an inspector-selected picker and
 * spawn law, lets the law choose a pattern from the parameters with the last spawned one as
 * context, and records the result in spawnedPatterns. SpawnLevel calls it once per pattern of a
 * stage definition, strictly one after another. Reset despawns everything and clears the shared
 * end point, so the next pattern starts at the origin. The static strings name the parameter
 * dictionary entries that the laws and the picker read.
 */
using AlreNor.Tools.Extensions;
using RSG;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.GameTools.PatternSpawner
{
    public class PatternSpawnerManager : MonoBehaviour
    {

        /// <summary>
        /// Values stored under these keys are unboxed with exact casts, so an entry read as int
        /// must hold a boxed int.
        /// </summary>
        public static string DIFFICULTY_KEY = "difficulty";

        public static string POSITION_KEY = "position";

        public static string SCORE_KEY = "score";

        public static string INDEX_KEY = "index";

        public static string LEVEL_KEY = "level";

        public static string PATTERN_KEY = "pattern";

        [SerializeField]
        internal PICKER_TYPE selectionType;

        [SerializeField]
        internal DifficultyPicker DifficultyPicker;

        [SerializeField]
        internal LAW_TYPE selectedLaw;

        [SerializeField]
        internal ScoreLaw firstLaw;

        [SerializeField]
        internal StageLaw secondLaw;


        /// <summary>
        /// Locked both when a pattern is added and when the list is cleared, since SpawnPattern's
        /// callback and Reset both touch it.
        /// </summary>
        private List<PatternController> spawnedPatterns = new List<PatternController>();

        public List<PatternController> SpawnedPatterns
        {
            get
            {
                return spawnedPatterns;
            }
        }

        public IPromise<PatternController> SpawnPattern(Dictionary<string, object> parameters)
        {

            IPatternPicker picker = null;

            // DIFFICULTY is the only picker type handled; any other value leads to the rejection
            // below.
            switch (selectionType)
            {
                case PICKER_TYPE.DIFFICULTY:
                    picker = DifficultyPicker;
                    break;
            }

            if (picker == null) 
                return Promise<PatternController>.Rejected(new SystemException("No picker was founded for "+selectionType));
            ISpawnLaw law = null;

            switch (selectedLaw)
            {
                case LAW_TYPE.RANDOM_PROBA:
                    law = firstLaw;
                    break;
                case LAW_TYPE.LEVEL:
                    law = secondLaw;
                    break;
            }

            if (law == null)
                return Promise<PatternController>.Rejected(new SystemException("No law was founded for " + selectedLaw));

            // The most recent spawned pattern, taken with Last(), guides height matching in the
            // picker.
            return law.GetRandomPattern(picker, parameters, spawnedPatterns.Last())
                .Then(pattern =>
                {
                    lock (spawnedPatterns)
                    {
                        spawnedPatterns.Add(pattern);
                    }
                    
                    return pattern;
                });
        }

        public IPromise<bool> SpawnLevel(int level, Vector2 position = default(Vector2))
        {
            // Levels past the last definition reuse it, e.g. level 7 with 3 definitions reads
            // index 2. The unclamped level still goes into LEVEL_KEY, and StageLaw clamps it the
            // same way.
            int lvlIndex = Mathf.Min(secondLaw.LevelDefinitions.Count - 1, level);
            int nbPatterns = secondLaw.LevelDefinitions[lvlIndex].Patterns.Count;

            int i = 0;

            Promise<bool> prm = new Promise<bool>();

            // Declared before assignment so the lambda can call itself.
            Action spawnNext = null;

            spawnNext = () =>
            {
                if(i >= nbPatterns)
                {
                    prm.Resolve(true);
                    return;
                }

                var tmpParams = new Dictionary<string, object>();
                tmpParams[LEVEL_KEY] = level;
                tmpParams[PATTERN_KEY] = i;

                // Each spawn starts only after the previous one has resolved on the main thread,
                // so OldEnd chains in order. The first rejection rejects prm and stops the chain.
                SpawnPattern(tmpParams)
                    .ThenInMainThread((p) => {
                        i++;
                        spawnNext();
                    })
                    .Catch((err) =>
                    {
                        prm.Reject(err);
                    });
            };

            spawnNext();

            return prm;
        }

        #region Extensions

        public int GetLengthOfStage(int level)
        {
            // Only the stage law defines stage lengths; the other law types throw.
            switch (selectedLaw)
            {
                case LAW_TYPE.LEVEL:
                return secondLaw.GetLengthOfLevel(level);

                case LAW_TYPE.RANDOM_PROBA:
                default:
                throw new SystemException("No.");
            }
        }

        public Vector3 GetOldEndPosition()
        {
            // Needs OldEnd to be set; after Reset it is null, and this throws
            // NullReferenceException.
            return DifficultyPicker.OldEnd.position;
        }

        public void SetOldEndPosition(Transform initSpawnTransf)
        {
            DifficultyPicker.OldEnd = initSpawnTransf;
        }

        public void Reset()
        {
            lock (spawnedPatterns)
            {
                foreach (var item in spawnedPatterns)
                    item.Despawn();

                spawnedPatterns.Clear();
            }
            // Clearing OldEnd makes the next pattern start at Vector3.zero.
            SetOldEndPosition(null);
        }

        #endregion
    }

    [Serializable]
    internal class PatternTransformDefinition
    {
        [SerializeField]
        internal int difficulty;

        [SerializeField]
        internal List<PatternController> patterns;
    }

}
