/// <summary>
/// Kind of message UIToast is showing.
/// </summary>
public enum ToastType
{
    Notice,
    Loading,
    Error,
    Warning,
    Unlock
}
