/*
 * Reports whether the device can reach the internet over a local network or mobile data, based on
 * Unity's reachability value.
 */
using UnityEngine;

public class NetworkReachability {

	public static bool IsNetworkAvailable() {
        bool isNetwork = false;
        bool isCarrierData = true;

        switch( Application.internetReachability ){
        case UnityEngine.NetworkReachability.ReachableViaLocalAreaNetwork:
            isNetwork = true;
            break;
        case UnityEngine.NetworkReachability.ReachableViaCarrierDataNetwork:
            // Mobile data counts as available because isCarrierData stays true.
            isNetwork = isCarrierData;
            break;
        default:
            isNetwork = false;
            break;
        }

        return isNetwork;
    }
}
