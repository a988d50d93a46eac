// The kind of moulding a Skirting profile is swept along.
public enum ProfileType
{
    BASE = 0,
    CORNICE,
    DOOR_ARCH,
    WINDOW_ARCH,
    SILL,
    APRON,
    BENCH_TOP,

    // The skirting board along the bottom of walls (and objects) is the base profile
    SKIRTING = BASE,
    /// <summary>
    /// Another alias of BASE. A switch cannot have cases for both.
    /// </summary>
    GENERAL = BASE,
}
