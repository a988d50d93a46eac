using System;
using UnityEngine;

// Moves a vector to a target over a time, component by component, a step each Update(), and reports
// each step (and the last one as finished) to its callback. A target it is at already still reports
// finished, on the next Update(), so that its callback runs.
public class AnimateVector
{
    public AnimateValue[] mValues;

    readonly Action<Vector3, bool> callback;
    bool finishPending;

    public AnimateVector(Vector3 initialValue, Action<Vector3, bool> _callback)
    {
        mValues = new AnimateValue[3];
        // Components get no callback of their own; only the combined vector is reported.
        for (int i = 0; i < 3; i++)
            mValues[i] = new AnimateValue(initialValue[i], null);
        callback = _callback;
    }

    public bool IsActive()
    {
        if (finishPending)
            return true;
        for (int i = 0; i < 3; i++)
        {
            if (mValues[i].IsActive())
                return true;
        }
        return false;
    }

    public bool SetTarget(Vector3 target, float duration)
    {
        bool started = false;
        for (int i = 0; i < 3; i++)
        {
            if (mValues[i].SetTarget(target[i], duration))
                started = true;
        }
        // If no component had to move, a finish is still owed, so the next Update() calls back
        // with finished true.
        finishPending = !started;
        return started;
    }

    public Vector3 GetTarget()
    {
        return new Vector3(mValues[0].mTargetValue, mValues[1].mTargetValue, mValues[2].mTargetValue);
    }

    Vector3 GetCurrent()
    {
        return new Vector3(mValues[0].mCurrentValue, mValues[1].mCurrentValue, mValues[2].mCurrentValue);
    }

    public void Update()
    {
        if (!IsActive())
            return;
        // Cleared before stepping, so the IsActive() below reports finished once all three
        // components stop.
        finishPending = false;
        for (int i = 0; i < 3; i++)
            mValues[i].Update();
        if (callback != null)
            callback(GetCurrent(), !IsActive());
    }

    public void Cancel()
    {
        finishPending = false;
        for (int i = 0; i < 3; i++)
            mValues[i].Cancel();
    }

    public void UpdateCurrentVec(Vector3 value)
    {
        for (int i = 0; i < 3; i++)
            mValues[i].UpdateCurrentValue(value[i]);
    }
}
