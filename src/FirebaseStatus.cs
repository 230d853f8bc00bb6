/// <summary>
/// State of the Firebase services and result of a database read.
/// </summary>
public enum FirebaseStatus
{
    Null,
    Checking,
    Available,
    UnAvailable,
    Initialized,
    Completed,
    Faulted,
    TimeOut,
    UnkownError
}
