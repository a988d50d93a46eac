/// <summary>
/// Begin and End have empty bodies, so calls to them do nothing.
/// </summary>
public sealed class EasyProfile
{
	public static void Begin(string name)
	{
	}

	public static void End()
	{
	}
}
