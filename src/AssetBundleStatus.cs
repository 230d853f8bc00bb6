/// <summary>
/// Result of loading a stage's content. The numbers are the status codes that the content loaders
/// report and DoRollBack reads: 2 no internet, 3 url not found, 4 time-out, 9 disk.
/// </summary>
public enum AssetBundleStatus
{
    Checking = 0,
    Done = 1,
    NoInternet = 2,
    UrlNotFound = 3,
    TimeOut = 4,
    AssetNotFound = 5,
    AssetNull = 6,
    MapGenarateTimeOut = 7,
    CanNotSaveDiskIsFullOrError = 9
}
