/*
 * Declares TrickType, an enum of four values with single-letter names.
 */
using UnityEngine;
using UnityEngine.UI;

public enum TrickType
{
    A,
    B,
    C,
    D
}
