/// <summary>
/// The system's on-screen keyboard of a touch device, shared by the APEX input fields.
/// </summary>
public class VirtualKeyboard
{
}
