/*
 * Spawn rule that yields a random pattern as a promise, given a picker, parameters and optionally
 * the last pattern.
 */
using System.Collections.Generic;
using RSG;

namespace AlreNor.Services.GameTools.PatternSpawner
{
    public interface ISpawnLaw
    {
        IPromise<PatternController> GetRandomPattern(IPatternPicker patternPicker, Dictionary<string, object> parameters, PatternController last = null);
    }
}
