/*
 * Declares the entry points of the native LeicaConnect library that talks to a Bluetooth measuring
 * device, as static methods with no managed state. The native object is created by
 * CreateNativeObject and released by DestroyNativeObject. Distance and inclination readings come
 * from their getters, and each has a changed flag that the caller reads and clears through its
 * Get/Set pair.
 */
using System.Runtime.InteropServices;

public class BluetoothLeicaConnector
{
    [DllImport("LeicaConnect")]
    public static extern int GetVersionNumber();

    [DllImport("LeicaConnect")]
    public static extern void CreateNativeObject();

    [DllImport("LeicaConnect")]
    public static extern void DestroyNativeObject();

    [DllImport("LeicaConnect")]
    public static extern double GetDistanceFromDisto();

    [DllImport("LeicaConnect")]
    public static extern double GetInclinationFromDisto();

    [DllImport("LeicaConnect")]
    public static extern bool ConnectToBTandDisto();

    [DllImport("LeicaConnect")]
    public static extern bool IsLeicaInstanceExisting();

    [DllImport("LeicaConnect")]
    public static extern bool IsDistoConnected();

    /// <summary>
    /// The caller sets this flag back to false after consuming a reading;
    /// LeicaController.ResetChangedFlags does that for both flags.
    /// </summary>
    [DllImport("LeicaConnect")]
    public static extern bool GetIsDistanceChanged();

    [DllImport("LeicaConnect")]
    public static extern void SetIsDistanceChanged(bool isDistanceChanged);

    [DllImport("LeicaConnect")]
    public static extern bool GetIsInclinationChanged();

    [DllImport("LeicaConnect")]
    public static extern void SetIsInclinationChanged(bool isInclinationChanged);

    [DllImport("LeicaConnect")]
    public static extern bool IsDistoStillConnected();

    /// <summary>
    /// The returned native pointer is marshalled as a UTF-16 string because of the LPWStr return
    /// attribute.
    /// </summary>
    [DllImport("LeicaConnect", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.LPWStr)]
    public static extern string GetDistoName();

    [DllImport("LeicaConnect", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.LPWStr)]
    public static extern string GetDeviceName();

    [DllImport("LeicaConnect", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.LPWStr)]
    private static extern string GetLogs();
}
