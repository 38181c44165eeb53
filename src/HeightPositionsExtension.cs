/*
 * Flag helpers for HeightPosition, used to check whether a pattern's entry heights fit the
 * previous pattern's exit heights.
 */
using AlreNor.Services.GameTools.PatternSpawner;
using System.Collections.Generic;
using UnityEngine;

public static class HeightPositionsExtension
{

    public static List<HeightPosition> getTypes(this HeightPosition type)
    {
        List<HeightPosition> result = new List<HeightPosition>();
        int enumValue = (int)type;
        // Only bits 1 to 64 are examined, e.g. value 5 gives the entries 1 and 4, and 0 gives an
        // empty list.
        foreach (int bit in new List<int>() {1, 2, 4, 8, 16, 32, 64})
        {
            if ((enumValue & bit) != 0)
                result.Add((HeightPosition)bit);
        }
        return result;
    }

    public static bool contains(this HeightPosition type, HeightPosition target)
    {
        // True when any flag is shared, e.g. 3 and 6 share 2.
        return (type & target) != 0;
    }

    public static bool matches(this HeightPosition type, HeightPosition target)
    {
        var types = type.getTypes();

        // True as soon as one single flag of type is present in target, which agrees with contains
        // for the seven bits examined.
        foreach (var item in types)
        {
            if (target.contains(item))
                return true;
        }

        return false;
    }

    public static string GetString(this HeightPosition type)
    {
        string res = string.Empty;

        var list = type.getTypes();

        // Joins flag names with a comma and a space; an empty set gives an empty string.
        for (int i = 0; i < list.Count; i++)
        {
            res += list[i].ToString();
            if (i < list.Count-1)
                res += ", ";
        }

        return res;
    }

}
