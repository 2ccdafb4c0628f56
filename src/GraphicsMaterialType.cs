/*
 * Two material kinds, numbered from 1 rather than 0.
 */
using UnityEngine;

public enum GraphicsMaterialType
{
    Outlines = 1,
    Main = 2
}
