/*
 * Picks and places level patterns by difficulty tag. GetRandomPattern finds the pattern list for
 * the difficulty and walks its indexes in shuffled order until a pattern's entry heights overlap
 * the previous pattern's exit heights. It then writes that index into the parameters and hands
 * them to GetSpecificPattern. That method clones the chosen pattern, spawns it, moves it to the
 * end point of the pattern placed before it, and keeps the clone's end point in OldEnd so the next
 * pattern chains on. An active debug selection overrides the difficulty and index read from the
 * parameters.
 */
using System;
using AlreNor.Tools.Extensions;
using RSG;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.GameTools.PatternSpawner
{


    [Serializable]
    public class DifficultyPicker : IPatternPicker
    {
        /// <summary>
        /// End point of the last placed pattern, shared across calls; null places the next pattern
        /// at the world origin.
        /// </summary>
        [SerializeField]
        internal Transform OldEnd;

        [SerializeField]
        internal List<PatternControllerLevelList> Difficulties;

        [SerializeField]
        internal DebugPatternSelection DebugPattern;

        /// <summary>
        /// Mutates the caller's dictionary: INDEX_KEY is replaced on each loop step, and the last
        /// value written is what GetSpecificPattern spawns.
        /// </summary>
        public IPromise<PatternController> GetRandomPattern(Dictionary<string, object> parameters, PatternController last = null)
        {
            if (!DebugPattern.IsActive && !parameters.ContainsKey(PatternSpawnerManager.DIFFICULTY_KEY))
                return Promise<PatternController>.Rejected(new SystemException("No " + PatternSpawnerManager.DIFFICULTY_KEY + " key founded."));

            // In debug mode the debug difficulty replaces the key, as in GetSpecificPattern.
            int difficulty = DebugPattern.IsActive ? DebugPattern.DifficultyTag : (int) parameters[PatternSpawnerManager.DIFFICULTY_KEY];

            PatternControllerLevelList selected = null;

            // When several lists share a tag, the last matching one in Difficulties wins here.
            foreach (var item in Difficulties)
            {
                if (item.Tag == difficulty)
                    selected = item;
            }

            if (selected == null)
                return Promise<PatternController>.Rejected(new SystemException("No difficulty level founded for difficulty : " + difficulty));

            // With no previous pattern every height is accepted, so the first index tried always
            // matches.
            HeightPosition position =  last == null ? 
                HeightPosition.Low | HeightPosition.Mid | HeightPosition.High
            : last.exitPositions;

            HeightPosition patternType = HeightPosition.Low | HeightPosition.Mid | HeightPosition.High;

            List<int> indexes = new List<int>();

            for (int i = 0; i < selected.nbPatterns; i++)
                indexes.Add(i);

            // Shuffling gives a random order while trying each index at most once. The level is
            // expected to hold at least one pattern, since indexes[0] is read before the loop
            // condition is checked.
            indexes.Shuffle();

            int index = 0;

            // Stops at the first pattern whose entry heights share a flag with position, e.g.
            // entry Low|Mid against exit Mid. If no pattern matches, the last shuffled index is
            // kept anyway.
            do
            {

                if (parameters.ContainsKey(PatternSpawnerManager.INDEX_KEY))
                    parameters.Remove(PatternSpawnerManager.INDEX_KEY);

                int i = indexes[index];

                parameters.Add(PatternSpawnerManager.INDEX_KEY, i);

                var pattern = selected.GetSpecificPattern(i);

                patternType = pattern.entryPositions;

                index++;

            } while (!patternType.matches(position) && index < indexes.Count);

            return GetSpecificPattern(parameters);
        }

        /// <summary>
        /// Unlike GetRandomPattern, this uses the first list whose tag matches.
        /// </summary>
        public IPromise<PatternController> GetSpecificPattern(Dictionary<string, object> parameters)
        {
            if (!DebugPattern.IsActive)
            {
                if (!parameters.ContainsKey(PatternSpawnerManager.DIFFICULTY_KEY))
                    return Promise<PatternController>.Rejected(new SystemException("No " + PatternSpawnerManager.DIFFICULTY_KEY + " key founded."));

                if (!parameters.ContainsKey(PatternSpawnerManager.INDEX_KEY))
                    return Promise<PatternController>.Rejected(new SystemException("No " + PatternSpawnerManager.INDEX_KEY + " key founded."));
            }

            // In debug mode both values come from DebugPattern, so an index chosen by
            // GetRandomPattern is ignored.
            var difficulty = DebugPattern.IsActive ? DebugPattern.DifficultyTag : (int)parameters[PatternSpawnerManager.DIFFICULTY_KEY];
            var index = DebugPattern.IsActive ? DebugPattern.PatternIndex : (int)parameters[PatternSpawnerManager.INDEX_KEY];

            PatternController result = null;
            foreach (var item in Difficulties)
            {
                if (item.Tag != difficulty) continue;
                int count = 0;
                // Makes up to 10 attempts, and each non-null attempt instantiates a clone through
                // CheckBeforeSpawn. An index outside the list returns null on every attempt, so
                // that case ends in the rejection below.
                do
                {
                    result = item.GetSpecificPattern(index);
                    if (result != null)
                        result = result.CheckBeforeSpawn();
                        
                    count++;
                } while (result == null && count < 10);

                if (result == null) {
                    return Promise<PatternController>.Rejected( new SystemException("No Pattern founded for difficulty : "+ difficulty + " or index : "+index));
                }

                // Spawn runs AfterSpawn before the move below, so that hook sees the clone at its
                // instantiation position.
                result.Spawn();
                result.transform.position = OldEnd != null ? OldEnd.position : Vector3.zero;
                // The next pattern is placed at this end point, which chains patterns end to
                // start.
                OldEnd = result.GetEndPoint();
                return Promise <PatternController> .Resolved(result);
            }

            return Promise<PatternController>.Rejected(new SystemException("No difficulty level founded for difficulty : "+ difficulty));
        }
    }

    /// <summary>
    /// Patterns grouped under one integer Tag, which is compared against the difficulty value.
    /// </summary>
    [Serializable]
    internal class PatternControllerLevelList {

        [SerializeField]
        internal int Tag;

        [SerializeField]
        internal List<PatternController> Patterns;

        public int nbPatterns
        {
            get
            {
                return Patterns.Count;
            }
        }

        internal PatternController GetRandomPattern()
        {
            if (Patterns.Count == 0)
                return null;

            return Patterns.GetRandomElement();
        }

        internal PatternController GetSpecificPattern(int index)
        {
            // Out-of-range indexes give null instead of throwing, e.g. with 3 patterns both index
            // 3 and index -1 give null.
            if (Patterns.Count - 1 < index || index < 0) return null;
            return Patterns[index];
        }

        internal int GetRandomIndex()
        {
            // The int upper bound is exclusive, so this yields 0..Count-1; with an empty list
            // Unity returns 0.
            return UnityEngine.Random.Range(0, Patterns.Count);
        }

    }



    /// <summary>
    /// Inspector switch that, when IsActive, replaces the parameters' difficulty and index in both
    /// pick methods.
    /// </summary>
    [Serializable]
    internal class DebugPatternSelection
    {
        [SerializeField]
        internal bool IsActive;

        [SerializeField]
        internal int DifficultyTag;

        [SerializeField]
        internal int PatternIndex;
    }
}
