/*
 * A PropertyAttribute with no data, used only to tag fields for a custom inspector drawer.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class EnumFlagAttribute : PropertyAttribute
{
    public EnumFlagAttribute() { }
}
