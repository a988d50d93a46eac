using System;

// What a selection menu applies to the selected object. A menu's main content and its sub content are
// combined with | (e.g. BENCH_TOP | MATERIAL for the material of a bench top), and tested with &.
[Flags]
public enum ApplyType
{
    NONE = 0,
    MATERIAL = 1 << 0,
    DOOR = 1 << 1,
    VARIANT = 1 << 2,
    SKIRTING = 1 << 3,
    CORNICE = 1 << 4,
    DOOR_ARCH = 1 << 5,
    WINDOW_ARCH = 1 << 6,
    SILL = 1 << 7,
    APRON = 1 << 8,
    WALL_HEIGHT = 1 << 9,
    BENCH_TOP = 1 << 10,
    BENCH_FRONT = 1 << 11,
    STAIR_STEP = 1 << 12,
    STAIR_RISER = 1 << 13,
    STAIR_SUPPORT = 1 << 14,
    STAIR_SUPPORT_TYPE = 1 << 15,
    STAIR_BENEATH_TYPE = 1 << 16,
    STAIR_RISER_PRESENCE = 1 << 17,
    STAIR_REVERSE = 1 << 18,
    STAIR_WINDER_STYLE = 1 << 19,

    /// <summary>
    /// A combined value. A test against it matches either skirting or cornice. The aliases below
    /// share the bit of the part they name, so both names work in the same flag tests.
    /// </summary>
    SKIRTING_OR_CORNICE = SKIRTING | CORNICE,

    // Names of the parts whose material is changed (the lock bits of an object are looked up with these)
    MATERIAL_TOP = BENCH_TOP,
    MATERIAL_SIDE = BENCH_FRONT,
    STAIR_STEPS = STAIR_STEP,
    STAIR_FRONT = STAIR_RISER,
    STAIR_SIDE = STAIR_SUPPORT,
    STAIR_SUPPORT_SHAPE = STAIR_SUPPORT_TYPE,
    STAIR_BENEATH = STAIR_BENEATH_TYPE,
}
