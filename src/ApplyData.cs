/*
 * Groups related ApplyType bits into masks and answers each question about a menu pick with one
 * bitwise test. A pick that sets any single bit of a mask counts as that kind of pick.
 */
using UnityEngine;

// What a selection menu picked (a material, a style, a profile, a variant or a value), carried to
// CameraController.ApplyMaterial together with what it is applied to (the ApplyType flags).
public class ApplyData
{
    /// <summary>
    /// Door and window architraves, sills and aprons are treated together as architrave parts.
    /// </summary>
    const ApplyType ArchitraveTypes = ApplyType.DOOR_ARCH | ApplyType.WINDOW_ARCH | ApplyType.SILL | ApplyType.APRON;
    /// <summary>
    /// Skirting objects are skirting, cornice, or any of the architrave parts.
    /// </summary>
    const ApplyType SkirtingObjTypes = ApplyType.SKIRTING_OR_CORNICE | ArchitraveTypes;
    const ApplyType KitchenBenchTypes = ApplyType.BENCH_TOP | ApplyType.BENCH_FRONT;
    /// <summary>
    /// Every stair part and stair option bit; any one of them makes a pick stair related.
    /// </summary>
    const ApplyType StairTypes = ApplyType.STAIR_STEP | ApplyType.STAIR_RISER | ApplyType.STAIR_SUPPORT
        | ApplyType.STAIR_SUPPORT_TYPE | ApplyType.STAIR_BENEATH_TYPE | ApplyType.STAIR_RISER_PRESENCE
        | ApplyType.STAIR_REVERSE | ApplyType.STAIR_WINDER_STYLE;

    public ApplyType type;
    public Material material;
    public string resourcePath;
    /// <summary>
    /// Starts at -1, which differs from every index from zero up.
    /// </summary>
    public int intValue = -1;
    public int whichSide;
    public bool includeLocked;
    public bool useLatestColor;

    public ApplyData(Material _material, ApplyType _type)
    {
        material = _material;
        type = _type;
    }

    public ApplyData(ApplyType _type, string _resourcePath)
    {
        type = _type;
        resourcePath = _resourcePath;
    }

    /// <summary>
    /// True when the two masks share at least one bit, not only when all of bits are set; e.g.
    /// BENCH_TOP | MATERIAL tested against KitchenBenchTypes is true.
    /// </summary>
    public static bool ApplyTypeHas(ApplyType applyType, ApplyType bits)
    {
        return (applyType & bits) != 0;
    }

    public static bool IsStairRelated(ApplyType applyType)
    {
        return ApplyTypeHas(applyType, StairTypes);
    }

    public static bool IsSkirtingObjRelated(ApplyType applyType)
    {
        return ApplyTypeHas(applyType, SkirtingObjTypes);
    }

    public static bool IsKitchenBenchRelated(ApplyType applyType)
    {
        return ApplyTypeHas(applyType, KitchenBenchTypes);
    }

    public bool HasAny(ApplyType bits)
    {
        return ApplyTypeHas(type, bits);
    }

    public bool IsMaterialRelated()
    {
        return HasAny(ApplyType.MATERIAL);
    }

    public bool IsDoorRelated()
    {
        return HasAny(ApplyType.DOOR);
    }

    // The door's panel material, rather than its style
    public bool IsDoorMaterial()
    {
        // Two separate tests, because HasAny(DOOR | MATERIAL) would already be true with either
        // bit alone.
        return HasAny(ApplyType.DOOR) && HasAny(ApplyType.MATERIAL);
    }

    public bool IsArchitrave()
    {
        return HasAny(ArchitraveTypes);
    }

    public bool IsSkirtOrCornice()
    {
        // SKIRTING_OR_CORNICE is two bits, so a pick with only skirting or only cornice answers
        // true.
        return HasAny(ApplyType.SKIRTING_OR_CORNICE);
    }

    public bool IsSkirtingObjRelated()
    {
        return IsSkirtingObjRelated(type);
    }
}
