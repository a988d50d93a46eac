/// <summary>
/// Four sidebar kinds, numbered 0 to 3, from PHOTOS to DOOR_STYLES.
/// </summary>
public enum SideBarType
{
    PHOTOS = 0,
    TEXTURES = 1,
    PROFILES = 2,
    DOOR_STYLES = 3
}
