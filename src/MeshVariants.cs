/*
 * Serializable data for a component: each variant holds its own material array, and the component
 * keeps an array of variants.
 */
using UnityEngine;

[System.Serializable]
public class MeshVariant
{
    public Material[] materials;
}

public class MeshVariants : MonoBehaviour
{
    public MeshVariant[] variants;
}
