/// <summary>
/// Two sort orders for scenes, Recent as 0 and Name as 1.
/// </summary>
public enum SceneSortOrder
{
    Recent = 0,
    Name = 1
}
