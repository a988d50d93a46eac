/*
 * Wraps the native connector for scene code. Connect creates the native object, tries the
 * Bluetooth link and reports the result as a notification; the other members forward readings and
 * changed flags. IsEqualSignTriggered keeps the last readings in prevDistance and prevInclination
 * between calls and signals when a new reading repeats them.
 */
using UnityEngine;

public class LeicaController : MonoBehaviour
{
    private bool                                        _isConnected;

    public  bool                                        IsConnected { get { return _isConnected; } }
    public  double                                      prevDistance;
    public  double                                      prevInclination;

    private void Awake()
    {
        _isConnected = false;
    }

    private void Update()
    {
    }

    public bool Connect()
    {
        BluetoothLeicaConnector.CreateNativeObject();
        NotificationController.ShowWithInfoIcon("Created an instance of the Bluetooth Leica Connector.");
        // This result gates IsEqualSignTriggered, which returns false while it is false.
        _isConnected = BluetoothLeicaConnector.ConnectToBTandDisto();

        if (_isConnected == true)
        {
            NotificationController.ShowWithInfoIcon("Successfully connected to Bluetooth and Disto");
            Debug.Log("Successfully connected to Bluetooth and Disto");
        }
        else
        {
            NotificationController.ShowWithInfoIcon("Failed to connect to Bluetooth and Disto");
            Debug.Log("Failed to connect to Bluetooth and Disto");
        }

        return _isConnected;
    }

    /// <summary>
    /// Resets only this component's state and stored readings. IsEqualSignTriggered stays false
    /// until Connect succeeds again.
    /// </summary>
    public void Disconnect()
    {
        _isConnected    = false;
        prevDistance    = 0;
        prevInclination = 0;
        NotificationController.ShowWithInfoIcon("Disconnected to Bluetooth and Disto");
    }

    public double GetDistance()
    {
        return BluetoothLeicaConnector.GetDistanceFromDisto();
    }

    public double GetInclination()
    {
        return BluetoothLeicaConnector.GetInclinationFromDisto();
    }

    public bool IsDistanceChanged()
    {
        return BluetoothLeicaConnector.GetIsDistanceChanged();
    }

    public void SetDistanceChanged(bool isChanged)
    {
        BluetoothLeicaConnector.SetIsDistanceChanged(isChanged);
    }

    public bool IsInclinationChanged()
    {
        return BluetoothLeicaConnector.GetIsInclinationChanged();
    }

    public void SetInclinationChanged(bool isChanged)
    {
        BluetoothLeicaConnector.SetIsInclinationChanged(isChanged);
    }

    public bool IsDistoStillConnected()
    {
        return BluetoothLeicaConnector.IsDistoStillConnected();
    }

    /// <summary>
    /// Only reacts when the native distance flag is set. The trigger fires when the new distance
    /// equals the stored one, or when the inclination flag is set and the inclination equals the
    /// stored one. Example: 1.234 then 1.234 returns true on the second call and resets the
    /// readings and both flags.
    /// </summary>
    public bool IsEqualSignTriggered()
    {
        if (_isConnected == false)
            return false;

        if (IsDistanceChanged())
        {
            double distance    = GetDistance();
            double inclination = GetInclination();

            if (IsInclinationChanged() && prevInclination == inclination ||
                prevDistance == distance)
            {
                prevDistance    = 0;
                prevInclination = 0;
                ResetTrackers();
                ResetChangedFlags();
                return true;
            }
            // On no match the readings are stored for the next comparison, and the native flags
            // are left as they are.
            prevDistance    = distance;
            prevInclination = inclination;
        }

        return false;
    }

    public void ResetTrackers()
    {
        prevDistance = 0;
        prevInclination = 0;
    }

    public void ResetChangedFlags()
    {
        SetInclinationChanged(false);
        SetDistanceChanged(false);
    }
}
