// Stand-in for prime31's TouchKit (gesture recognizers): recognizers are kept in a list; no touch arrives, so no gesture is recognized.
using System;
using System.Collections.Generic;

public abstract class TKAbstractGestureRecognizer
{
}

public class TKPinchRecognizer : TKAbstractGestureRecognizer
{
    public event Action<TKPinchRecognizer> gestureRecognizedEvent;
    public float deltaScale;
}

public class TouchKit
{
    private static readonly List<TKAbstractGestureRecognizer> gestureRecognizers = new List<TKAbstractGestureRecognizer>();

    public static void addGestureRecognizer(TKAbstractGestureRecognizer recognizer)
    {
        gestureRecognizers.Add(recognizer);
    }

    public static void removeAllGestureRecognizers()
    {
        gestureRecognizers.Clear();
    }
}
