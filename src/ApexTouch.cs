/*
 * Tracks up to two touches each frame, and uses the mouse as the primary touch whenever the touch
 * count is not one or two. Init must run before UpdateTouches, because both UpdateTouches and
 * UpdateTouchPositions use the per-finger map. UpdateTouches derives began and ended flags and
 * positions from Input. It reads each finger's previous position from the map filled at the end of
 * the prior call, then refills the map. OnFocus marks the stored mouse position invalid, so the
 * next mouse frame starts with a zero delta.
 */
using UnityEngine;
using System.Collections.Generic;

public static class ApexTouch
{
    /// <summary>
    /// Keyed by fingerId rather than touch index, so a finger's previous position is still found if
    /// its index in Input changes between frames.
    /// </summary>
    static Dictionary<int, Vector2> fingerToPrevTouch;
    
    public static int numTouches = 0;

    public static bool touchBegan = false;
    public static bool touchEnded = false;
    public static bool isTouching = false;
    
    public static bool touchBegan2 = false;
    public static bool touchEnded2 = false;
    public static bool isTouching2 = false;
    
    public static Vector2 touchPos = Vector2.zero;
    public static Vector2 touchPos2 = Vector2.zero;
    
    public static Vector2 prevTouchPos = Vector2.zero;
    public static Vector2 prevTouchPos2 = Vector2.zero;
    
    public static Vector2 startTouchPos = Vector2.zero;
    public static Vector2 startTouchPos2 = Vector2.zero;
    
    /// <summary>
    /// Zero on the frame a touch begins or ends, because prevTouchPos and touchPos are made equal
    /// on those frames.
    /// </summary>
    public static Vector2 deltaPos { get { return (touchPos - prevTouchPos); } }
    public static Vector2 deltaPos2 { get { return (touchPos2 - prevTouchPos2); } }
    
    public static Vector2 prevMousePos = Vector2.zero;
    public static bool prevMouseValid = false;
    
    public static bool appHasFocus = true;

    public static void Init()
    {
        fingerToPrevTouch = new Dictionary<int, Vector2>();
    }
    
    public static void OnFocus(bool focus)
    {
        appHasFocus = focus;
        //make sure we don't do any touch logic this frame - certain platform send up a touchbegan
        //event when we are resuming
        prevMouseValid = false;
    }

    public static bool IsMouseOnScreen()
    {
        // False until an UpdateTouches call has run while the app has focus, and false again after
        // each OnFocus call until the next focused update.
        return prevMouseValid && prevMousePos.x >= 0 && prevMousePos.x < Screen.width && prevMousePos.y >= 0 && prevMousePos.y < Screen.height;
    }
    
    static void UpdateTouchPositions()
    {
        // Stored every frame but marked valid only while focused, so after a focus change the next
        // mouse frame resets prevTouchPos instead of producing a jump.
        prevMousePos = Input.mousePosition;
        if (appHasFocus)
        {
            prevMouseValid = true;
        }
        
        // Rebuilt from scratch, so only fingers present this frame have previous positions on the
        // next call.
        fingerToPrevTouch.Clear();
        for (int t = 0; t < Input.touchCount; t++)
        {
            Touch tt = Input.GetTouch(t);
            fingerToPrevTouch.Add(tt.fingerId, tt.position);
        }
    }

    public static void UpdateTouches()
    {
        int _prevNumTouches = numTouches;

        numTouches = Input.touchCount;
        
        // Fires only on the frame the count changes to four: going from 3 to 4 toggles once, and
        // holding four fingers does not toggle again.
        if(numTouches == 4 && _prevNumTouches != numTouches)
        	CameraController.self.ToggleFPS();
        
        
        // Default previous position for the mouse path; the touch path overwrites it from the
        // per-finger map.
        prevTouchPos = touchPos;
        
        touchBegan = false;
        touchEnded = false;
        
        touchBegan2 = false;
        touchEnded2 = false;
        
        touchPos = Vector2.zero;
        touchPos2 = Vector2.zero;
        
        // Zero touches, or three or more, use the mouse path below.
        if (numTouches == 1 || numTouches == 2)
        {
            Touch t0 = Input.GetTouch(0);
            // Also counts as a begin when the previous frame had no touches, even without a Began
            // phase; the isTouching check keeps it to a single frame.
            touchBegan = (!isTouching && (t0.phase == TouchPhase.Began || _prevNumTouches < 1));
            touchEnded = (isTouching && t0.phase == TouchPhase.Ended);
            
            touchPos = t0.position;
            // On a miss, TryGetValue leaves zero, so the fallback gives a new finger a zero delta
            // instead of a delta equal to its full position.
            if (!fingerToPrevTouch.TryGetValue(t0.fingerId, out prevTouchPos))
            {
                prevTouchPos = t0.position;
            }

            if (numTouches == 2)
            {
                Touch t1 = Input.GetTouch(1);
                // Same rule for the second touch: a jump from one to two touches counts as its
                // begin.
                touchBegan2 = (!isTouching2 && (t1.phase == TouchPhase.Began || _prevNumTouches < 2));
                touchEnded2 = (isTouching2 && t1.phase == TouchPhase.Ended);
                
                touchPos2 = t1.position;
                if (!fingerToPrevTouch.TryGetValue(t1.fingerId, out prevTouchPos2))
                {
                    prevTouchPos2 = t1.position;
                }
            }
        }
        else
        {
            touchBegan = (!isTouching && Input.GetMouseButtonDown(0));
            touchEnded = (isTouching && Input.GetMouseButtonUp(0));
            
            touchPos = Input.mousePosition;
            
            // Before the first focused update, or after OnFocus, the previous position is reset to
            // the current one so deltaPos is zero.
            if (!prevMouseValid)
            {
                prevTouchPos = prevMousePos = touchPos;
            }
        }
        
        //deal with missing touch end events
        if (isTouching && numTouches < 1 && !Input.GetMouseButton(0))
        {
            // Ends the primary touch when no touches remain and the left button is up, even if no
            // Ended phase or button-up event arrived.
            touchEnded = true;
        }
        
        // touchBegan requires isTouching to be false and touchEnded requires it to be true, so at
        // most one of these two blocks runs per frame.
        if (touchBegan)
        {
            isTouching = true;
            
            startTouchPos = touchPos;
            prevTouchPos = touchPos;
        }
        
        if (touchEnded)
        {
            isTouching = false;
            
            // Reports the previous position on the end frame, so deltaPos is zero.
            touchPos = prevTouchPos;
        }

        //deal with missing touch end events
        if (isTouching2 && numTouches < 2)
        {
            // The second touch ends as soon as fewer than two touches remain, without waiting for
            // an Ended phase.
            touchEnded2 = true;
        }
        
        if (touchBegan2)
        {
            isTouching2 = true;
            
            startTouchPos2 = touchPos2;
            prevTouchPos2 = touchPos2;
        }
        
        if (touchEnded2)
        {
            isTouching2 = false;
            
            touchPos2 = prevTouchPos2;
        }
        
        // Must run after every flag and position is computed, since it overwrites the positions
        // the next call reads as previous.
        UpdateTouchPositions();
    }
}
