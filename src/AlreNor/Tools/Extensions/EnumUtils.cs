using System;
using System.Collections.Generic;

namespace AlreNor.Tools.Extensions
{
    public static class EnumUtils
    {
        /// <summary>
        /// Every value of the enum; the argument only gives its type.
        /// </summary>
        public static IEnumerable<T> GetEnumValues<T>(T anyValue) where T : struct, Enum
        {
            return Enum.GetValues<T>();
        }
    }
}
