/*
 * Reads Unity's Application.internetReachability each time IsConnected is read. Carrier data and
 * local network both count as connected and anything else as offline. The last reading is kept in
 * stage.
 */
using UnityEngine;

public class ConnectionHelper
{
    static bool isConnected = false;
    public static NetworkReachability stage;
    public static bool IsConnected
    {
        get
        {
            stage = Application.internetReachability;
            switch (stage)
            {
                case NetworkReachability.ReachableViaCarrierDataNetwork:
                    isConnected = true;
                    break;
                case NetworkReachability.ReachableViaLocalAreaNetwork:
                    isConnected = true;
                    break;
                default:
                    isConnected = false;
                    break;
            }
            return isConnected;
        }
    }
}
