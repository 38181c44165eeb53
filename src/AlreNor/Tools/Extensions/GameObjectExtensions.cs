using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Tools.Extensions
{
    public static class GameObjectExtensions
    {
        /// <summary>
        /// The direct children, as a list taken now, so they can be destroyed while it is walked.
        /// </summary>
        public static List<GameObject> GetChildren(this GameObject gameObject)
        {
            List<GameObject> children = new List<GameObject>();
            foreach (Transform child in gameObject.transform)
                children.Add(child.gameObject);
            return children;
        }
    }
}
