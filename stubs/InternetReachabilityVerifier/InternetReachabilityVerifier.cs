// Stand-in for the Internet Reachability Verifier plug-in (see README): a scene component that always reports the net verified.
using UnityEngine;

public class InternetReachabilityVerifier : MonoBehaviour
{
    public enum Status { NetVerified }

    public static InternetReachabilityVerifier Instance { get; private set; }

    public Status status = Status.NetVerified;

    void Awake() { Instance = this; }

    void OnDestroy() { if (Instance == this) Instance = null; }
}
