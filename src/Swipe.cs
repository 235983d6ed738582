using DG.Tweening;
using MoreMountains.NiceVibrations;
using UnityEngine;
using UnityEngine.Assertions;

/// <summary>
/// Directions include diagonals; None stands for no swipe.
/// </summary>
public enum Swipe
{
    None,
    Up,
    Down,
    Left,
    Right,
    UpLeft,
    UpRight,
    DownLeft,
    DownRight
}

/// <summary>
/// Reads the mouse each frame; on release, a drag longer than minSwipeLength pixels raises
/// OnSwipeDetected with its direction, one of the eight, and its speed in pixels per second.
/// </summary>
public class SwipeManager : MonoBehaviour
{
    public float minSwipeLength = 50f;

    public static event System.Action<Swipe, Vector2> OnSwipeDetected;

    /// <summary>The direction of each eighth of a turn, from -180 degrees round to 180.</summary>
    private static readonly Swipe[] directions =
    {
        Swipe.Left, Swipe.DownLeft, Swipe.Down, Swipe.DownRight, Swipe.Right, Swipe.UpRight, Swipe.Up, Swipe.UpLeft, Swipe.Left
    };

    private Vector2 startPosition;
    private float dragTime;

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            startPosition = Input.mousePosition;
            dragTime = 0;
        }

        dragTime += Time.unscaledDeltaTime;
        if (Input.GetMouseButtonUp(0))
        {
            Vector2 drag = (Vector2)Input.mousePosition - startPosition;
            if (drag.magnitude > minSwipeLength && OnSwipeDetected != null)
            {
                int eighth = (int)System.Math.Round(System.Math.Atan2(drag.y, drag.x) / (System.Math.PI / 4));
                OnSwipeDetected(directions[eighth + 4], drag / dragTime);
            }
        }
    }
}
