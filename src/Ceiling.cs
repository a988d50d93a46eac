/// <summary>
/// Ceiling object holding a reference to the room it belongs to.
/// </summary>
public class Ceiling : BaseObject
{
	public ArchRoom room;
}
