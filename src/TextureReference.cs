/*
 * Resolves a texture by its string id through a shared static list of id and texture pairs.
 */
using System.Collections.Generic;
using UnityEngine;

public class TextureReference {
    public string id;

    ~TextureReference()
    {
    }

    public Texture2D Find()
    {
        return ApexTexture.Find (id);
    }
}

public class ApexTexture {
    public string id;
    public Texture2D texture;

    static List<ApexTexture> textures = new List<ApexTexture>();

    /// <summary>
    /// Linear scan comparing ids; the first matching entry wins, and null is returned when none
    /// matches.
    /// </summary>
    public static Texture2D Find(string id)
    {
        for (int i = 0; i < textures.Count; i++) {
            if (textures [i].id == id)
                return textures [i].texture;
        }
        return null;
    }
}
