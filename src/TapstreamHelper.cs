/*
 * Holds a Tapstream account name and developer secret as public, Inspector-editable string fields.
 */
using UnityEngine;

public class TapstreamHelper : MonoBehaviour
{
  public string accountName = "YOUR_TAPSTREAM_ACCOUNT_NAME";
  public string developerSecret = "YOUR_TAPSTREAM_DEVELOPER_SECRET";
}
