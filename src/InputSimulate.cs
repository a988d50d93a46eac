/*
 * Lets code inject key presses that read like real input. The static Set methods add a key to a
 * down, held or up list on the registered instance, and the static Get methods return true when
 * the key is in that list or Unity's Input reports it. All three lists are emptied in LateUpdate,
 * so an injected key is seen only until then in the frame it was set.
 */
using System.Collections.Generic;
using UnityEngine;

public class InputSimulate : MonoBehaviour
{
    List<KeyCode> downKeyCodes = new List<KeyCode>();
    List<KeyCode> pressKeyCodes = new List<KeyCode>();
    List<KeyCode> upKeyCodes = new List<KeyCode>();

    /// <summary>
    /// Set by whichever instance woke last and cleared on its destruction; every static method
    /// needs a live instance.
    /// </summary>
    static InputSimulate _instance;
    void Awake()
    {
        _instance = this;
    }

    void OnDestroy()
    {
        _instance = null;
    }

    #region Simulate
    public static void SetKeyDown(KeyCode key)
    {
        _instance.AddKeyToList(_instance.downKeyCodes, key);
    }

    public static void SetKey(KeyCode key)
    {
        _instance.AddKeyToList(_instance.pressKeyCodes, key);
    }

    public static void SetKeyUp(KeyCode key)
    {
        _instance.AddKeyToList(_instance.upKeyCodes, key);
    }

    public static bool GetKeyDown(KeyCode key)
    {
        return _instance.downKeyCodes.Contains(key) || Input.GetKeyDown(key);
    }

    public static bool GetKey(KeyCode key)
    {
        return _instance.pressKeyCodes.Contains(key) || Input.GetKey(key);
    }

    public static bool GetKeyUp(KeyCode key)
    {
        return _instance.upKeyCodes.Contains(key) || Input.GetKeyUp(key);
    }

    void AddKeyToList(List<KeyCode> keyCodeList, KeyCode key)
    {
        if (!keyCodeList.Contains(key))
        {
            keyCodeList.Add(key);
        }
    }

    #endregion

    #region Helper Unity Calls
    void Update()
    {
    }

    void LateUpdate()
    {
        ClearIfNotEmpty(downKeyCodes);
        ClearIfNotEmpty(pressKeyCodes);
        ClearIfNotEmpty(upKeyCodes);
    }

    /// <summary>
    /// Copies the real Input state for one key into the same lists, without duplicates.
    /// </summary>
    void CheckGetKeys(KeyCode key)
    {
        if (Input.GetKeyDown(key))
        {
            Add(downKeyCodes, key);
        }
        if (Input.GetKey(key))
        {
            Add(pressKeyCodes, key);
        }
        if (Input.GetKeyUp(key))
        {
            Add(upKeyCodes, key);
        }
    }

    void ClearIfNotEmpty(List<KeyCode> keyCodeList)
    {
        if (keyCodeList.Count > 0) { keyCodeList.Clear(); }
    }

    void Add(List<KeyCode> keyCodeList, KeyCode key)
    {
        if (!keyCodeList.Contains(key))
        {
            keyCodeList.Add(key);
        }
    }
    #endregion
}
