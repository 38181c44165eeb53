using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor.Services.DevTools.Cache;
using UnityEngine;

namespace AlreNor.Services.DevTools
{
    /// <summary>
    /// This class contains all utilities necessary to apply patch to locally saved data (in order to handle updates of the app).
    /// In your AppController.cs, call RegisterPatch for all your registered patches and then Apply() when the app initialization is finished (probably, but not only, just before the initialization of the DataCache ans the AutoSaver)
    /// 
    /// Eg.
    /// PatchingApplier.RegisterPatch("0.2.0", OutdatedData.Patch2);
    /// PatchingApplier.RegisterPatch("0.2.38", OutdatedData.Patch3);
    /// PatchingApplier.Apply();
    /// </summary>
    public static class PatchingApplier 
    {
        #region Fields and Properties

        private const string ALREADY_PATCH = "PATCHS ALREADY APPLIED";
        private const string PATCH_ALREADY_EXIST = "A PATCHS ALREADY EXIST FOR THIS VERSION";
        private const string KeyVersion = "PATCH_VERSION";

        private static bool applied = false;
        private static readonly Dictionary<string, Action> registeredPatches = new Dictionary<string, Action>();

        #endregion Fields and Properties

        #region Public Function

        /// <summary>
        /// Add throws on a duplicate version after the warning is logged, so a second patch for the
        /// same version is never stored.
        /// </summary>
        public static void RegisterPatch(string version, Action patch)
        {
            if (registeredPatches.ContainsKey(version))
                Debug.LogWarning(PATCH_ALREADY_EXIST);
            registeredPatches.Add(version, patch);
        }

        /// <summary>
        /// This function apply all registered patches.
        /// </summary>
        /// <param name="startingFromVersion">If not null, perform patch from this version, orherwise take the last saved version. (By DemaultFirstLunch = The first time the aap is executed = = the version number = the actual version)</param>
        public static void Apply(string startingFromVersion = null)
        {
            // Patches run at most once per session even if Apply is called again with another
            // starting version.
            if (applied)
            {
                Debug.LogWarning(ALREADY_PATCH);
                return;
            }
            applied = true;
            ApplyPatches(registeredPatches, startingFromVersion);
        }

        #endregion Public Function

        #region Private Function
        /// <param name="initialVersion">for test</param>
        private static string GetSavedVersion(string initialVersion)
        {
            var cache = (string)DataCache.GetValue(KeyVersion, null, false);

            // With nothing saved, the starting version or else the current app version is used, so
            // a first install matches itself and runs no patches.
            return string.IsNullOrEmpty(cache) ? initialVersion ?? Application.version : cache;
        }

        private static void ApplyPatches(Dictionary<string, Action> patches, string initialVersion)
        {
            var actualVersion = Application.version;
            var savedVersion = GetSavedVersion(initialVersion);

            // Saved before the patches run, so a patch that throws is not retried on the next
            // launch, and on a first install too, so the next upgrade knows what to patch from.
            SaveActualVersion();

            //If actual version patched, End.
            if (savedVersion == actualVersion)
                return;

            var requiredVersions = GetNeededVersionsPatch(patches.Keys.ToArray(), savedVersion);

            // Versions come out in ascending order, so patches apply oldest first.
            foreach (var requiredVersion in requiredVersions)
            {
                if (!patches.ContainsKey(requiredVersion))
                    continue;
                patches[requiredVersion].Invoke();
            }
        }

        /// <summary>
        /// Get all saved version which requires patching.
        /// </summary>
        private static IEnumerable<string> GetNeededVersionsPatch(string[] registeredVersions, string actualVersion)
        {
            var list = registeredVersions.ToList();
            // Sorting uses the same numeric comparison, so "0.10.0" follows "0.9.0" rather than
            // text order.
            list.Sort(CompareVersionString);
            foreach (var requiredVersion in list)
            {
                //Compare returns 1 if the requiredVersion is younger than the actual version.
                if (CompareVersionString(requiredVersion, actualVersion) > 0)
                    yield return requiredVersion;
            }
        }

        /// <summary>
        /// Comparing the format 'X.Y.Z' version string
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns>Returns 1 if the v1 is bigger than the v2, -1 if it's smaller else 0</returns>
        public static int CompareVersionString(string v1, string v2)
        {
            // Null counts as smallest; two nulls give -1, not 0.
            if (v1 == null) return -1;
            if (v2 == null) return 1;

            var v1Array = v1.Split('.'); // { X, Y, Z }
            var v2Array = v2.Split('.'); // { X, Y, Z }
            return CompareVersionArray(v1Array, v2Array);
        }

        /// <summary>
        /// Comparing the array version of a format 'X.Y.Z' version string (split on the '.')
        /// </summary>
        /// <returns>Returns 1 if the v1 is bigger than the v2, -1 if it's smaller else 0</returns>
        public static int CompareVersionArray(string[] v1Array, string[] v2Array)
        {
            return CompareVersionList(v1Array.ToList(), v2Array.ToList());
        }

        /// <summary>
        /// Comparing the list version of a format 'X.Y.Z' version string (split on the '.')
        /// </summary>
        /// <returns>Returns 1 if the v1 is bigger than the v2, -1 if it's smaller else 0</returns>
        public static int CompareVersionList(List<string> v1List, List<string> v2List)
        {
            //Last comparaison
            if (v1List.Count == 0 || v2List.Count == 0)
            {
                if (v1List.Count == 0 && v2List.Count == 0) return 0;
                if (v1List.Count == 0) return -1;
                return 1;
            }

            // Each part must parse as an int or FormatException is thrown, e.g. for "1.2b".
            if (int.Parse(v1List[0]) > int.Parse(v2List[0])) return 1;
            if (int.Parse(v1List[0]) < int.Parse(v2List[0])) return -1;

            // The lists passed in are consumed; CompareVersionArray hands over copies so the
            // callers' arrays are untouched.
            v1List.RemoveAt(0);
            v2List.RemoveAt(0);
            return CompareVersionList(v1List, v2List);
        }

        private static void SaveActualVersion()
        {
            // Stored with no expiry (-1) so the version persists across launches.
            DataCache.CacheValue(KeyVersion, Application.version, -1, TIME_UNIT.Milliseconds, true);
        }

        #endregion Private Function
    }
}
