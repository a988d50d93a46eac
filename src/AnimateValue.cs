using System;
using UnityEngine;

// Moves a value from its current value to a target over a time, a step each Update(), and reports
// each step (and the last one as finished) to its callback.
public class AnimateValue
{
    public float mCurrentValue;
    public float mTargetValue;

    readonly Action<float, bool> callback;
    float startValue;
    float duration;
    float elapsed;
    bool active;

    public AnimateValue(float initialValue, Action<float, bool> _callback)
    {
        mCurrentValue = initialValue;
        mTargetValue = initialValue;
        callback = _callback;
    }

    public bool IsActive()
    {
        return active;
    }

    // Starts moving to the target; false if the value is there already. A move to that target
    // already under way goes on.
    public bool SetTarget(float target, float _duration)
    {
        // Retargeting to the goal already being moved to keeps the running timer, so calling this
        // every frame does not restart the ease.
        if (active && mTargetValue == target)
            return true;
        mTargetValue = target;
        if (mCurrentValue == target)
        {
            active = false;
            return false;
        }
        startValue = mCurrentValue;
        // A zero or negative duration makes the next Update() jump straight to the target.
        duration = Mathf.Max(_duration, 0f);
        elapsed = 0f;
        active = true;
        return true;
    }

    public void Update()
    {
        if (!active)
            return;

        elapsed += Time.deltaTime;
        float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
        bool finished = t >= 1f;
        // Smoothstep: t = 0.5 gives 0.5, and t = 0.25 gives 0.0625 * 2.5 = 0.15625.
        float eased = t * t * (3f - 2f * t);    // ease in and out
        mCurrentValue = finished ? mTargetValue : Mathf.Lerp(startValue, mTargetValue, eased);
        if (finished)
            active = false;
        if (callback != null)
            callback(mCurrentValue, finished);
    }

    // Stops where it is
    public void Cancel()
    {
        active = false;
    }

    // Tells the animation where the value is now (when it was changed from elsewhere)
    public void UpdateCurrentValue(float value)
    {
        mCurrentValue = value;
        // While moving, the rest of the ease runs from the new value. When idle, the target
        // follows it, so SetTarget to this value returns false.
        if (active)
            startValue = value;
        else
            mTargetValue = value;
    }
}
