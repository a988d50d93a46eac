/*
 * Asset that lists named font variants, each with normal, bold, italic and bold-italic fonts.
 * Lookups by name go through a dictionary that is built from the serialized childs array on first
 * access. Default builds a new in-memory family each time it is read. That family holds one
 * "regular" child with the built-in Arial font and no styled variants.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "FontFamily", menuName = "Font/Font Family")]
public class FontFamily : ScriptableObject
{

    #region Nested

    [Serializable]
    public class FontChild
    {
        [SerializeField]
        internal string             name;
        [SerializeField]
        internal Font               normal;
        [SerializeField]
        internal Font               bold;
        [SerializeField]
        internal Font               boldItalic;
        [SerializeField]
        internal Font               italic;
        
        public string Name          { get { return name; } }
        public Font Normal          { get { return normal; } }
        public Font Bold            { get { return bold; } }
        public Font Italic          { get { return italic; } }
        public Font BoldItalic      { get { return boldItalic; } }
    }

    #endregion

    #region Assets

    [SerializeField]
    private FontChild[]                         childs;

    #endregion

    #region Private Properties

    private Dictionary<string, FontChild>       m_childTracker;
    private Dictionary<string, FontChild>       childTracker
    {
        get
        {
            // The dictionary is built only once, so later changes to childs are not seen. Two
            // children with the same name make Add throw.
            if(m_childTracker == null)
            {
                m_childTracker = new Dictionary<string, FontChild>();
                if(childs != null)
                {
                    foreach(var child in childs)
                    {
                        // This goes through the property, which now returns the dictionary just
                        // assigned, so no second dictionary is built.
                        childTracker.Add(child.Name, child);
                    }
                }
            }
            return m_childTracker;
        }
    }

    #endregion

    #region Public Properties

    public static FontFamily Default
    {
        get
        {
            FontFamily family = FontFamily.CreateInstance<FontFamily>();
            FontChild child = new FontChild();
            child.name = "regular";
            child.normal = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
            // The child is added straight to the tracker, because childs is never set on this
            // instance.
            family.childTracker.Add(child.name, child);
            return family;
        }
    }

    #endregion

    #region Public Methods
   
    /// <summary>
    /// Returns null for an unknown key. A null key reaches ContainsKey, which throws
    /// ArgumentNullException.
    /// </summary>
    public FontChild GetChild(string key)
    {
        return childTracker.ContainsKey(key) ? childTracker[key] : null;
    }

    /// <summary>
    /// Unlike GetChild, a null key returns false and never reaches the dictionary.
    /// </summary>
    public bool HasChild(string key)
    {
        return key != null ? childTracker.ContainsKey(key) : false;
    }

    #endregion

}
