/*
 * Asynchronous source of pattern controllers: a random pattern, optionally given the previous one,
 * or a specific pattern chosen by parameters.
 */
using System.Collections.Generic;
using RSG;

namespace AlreNor.Services.GameTools.PatternSpawner
{
    public interface IPatternPicker
    {
        IPromise<PatternController> GetRandomPattern(Dictionary<string, object> parameters, PatternController last = null);
        IPromise<PatternController> GetSpecificPattern(Dictionary<string, object> parameters);
    }
}
