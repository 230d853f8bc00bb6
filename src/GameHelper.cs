/*
 * Gathers app-wide services on one scene object: a store rating link, a feedback email, sharing a
 * screenshot through an Android share intent, and ad SDK startup. Awake publishes the instance and
 * copies the Android ad keys into static fields, which InitIronSoure later reads. Start fills in
 * defaults, hides the objects in androidHideList, shows the version and starts ad initialization.
 * ShareScreenshot deletes the old capture and requests a new one. The DelayedShare coroutine then
 * waits for the file before Share builds the intent.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameHelper : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so it holds the most recently awakened GameHelper.
	/// </summary>
	public static GameHelper instance;

	public Text version;

	string gameName;
	string urlRate;

	[Header ("Ads")]
	public static bool unityInit;
	public static bool ironSourceInit;
	public static string uinityAdGameId = string.Empty;
	public static string ironSourceAppKey = string.Empty;

	/// <summary>
	/// Shown in brackets after Application.version, e.g. "1.2 (1701010000)".
	/// </summary>
	public int buildVersion = 1701010000;

	[Header ("Android")]
	public string unityAdGameIdAndroid = "YOUR_UNITY_ADS_GAME_ID_ANDROID";
	public string ironSourceAppKeyAndroid = "YOUR_IRONSOURCE_APP_KEY_ANDROID";
	public string androidAppId = string.Empty;
	public string androidAppUrl = string.Empty;
	/// <summary>
	/// The {0} placeholder is filled with androidAppId to form urlRate.
	/// </summary>
	string androidRatingURI = "http://play.google.com/store/apps/details?id={0}";

	[Header ("iOS")]
	public string unityAdGameIdiOS = "YOUR_UNITY_ADS_GAME_ID_IOS";
	public string ironSourceAppKeyiOS = "YOUR_IRONSOURCE_APP_KEY_IOS";
	public string iOSAppId = string.Empty;
	public string iOSAppUrl = string.Empty;
	string iOSRatingURI = "itms://itunes.apple.com/us/app/apple-store/id{0}?mt=8";

	[Header ("Share Info")]
	public string shareScreenshot = "screenshot.png";
	public string shareDescription = "Are you better than me? DOWNLOAD NOW:\n";
	public string subjectDefault = "Hi Melderia!";
	public string email = "feedback@studio.example";
	public string emailCC = string.Empty;

	[Header ("Hide GameObject On Platform")]
	public List<GameObject> androidHideList = new List<GameObject> ();
	public List<GameObject> iOSHideList = new List<GameObject> ();

	void Awake ()
	{
		// Done in Awake so the static key is in place before any Start runs InitIronSoure.
		instance = this;
		urlRate = string.Format (androidRatingURI, androidAppId);
		uinityAdGameId = unityAdGameIdAndroid;
		ironSourceAppKey = ironSourceAppKeyAndroid;
	}

	void Start ()
	{
		// Falls back to the product name, which becomes the feedback subject and the default share
		// subject.
		if (string.IsNullOrEmpty (gameName))
			gameName = Application.productName;
		if (string.IsNullOrEmpty (shareScreenshot))
			shareScreenshot = Application.productName + ".png";
		// Rebuilt here so a change to androidAppId made after Awake is still picked up.
		urlRate = string.Format (androidRatingURI, androidAppId);

		foreach (GameObject go in androidHideList)
			go.SetActive (false);
		version.text = Application.version + " (" + buildVersion.ToString () + ")";

		// Does nothing when already initialized or offline, so a later call is needed to
		// initialize once connected.
		InitIronSoure ();
	}

	void OnApplicationPause (bool pause)
	{
		// Passes Unity's pause and resume events on to the ad SDK.
		IronSource.Agent.onApplicationPause (pause);
	}

	public void Rate ()
	{
		try {
			Application.OpenURL (urlRate);
		} catch (Exception ex) {
			Debug.LogWarning ("Unable to open URL: " + ex.Message);
		}
	}

	public void Feedback (string data = "")
	{
		// Each part is escaped on its own because the body is built from up to two escaped pieces
		// joined together.
		string subject = escapeURL ("Feedback from " + gameName);
		string body = string.Empty;
		if (!string.IsNullOrEmpty (data))
			body += escapeURL ("LOG DATA:\n" + data + "\n\n\n\n\n");
		body += escapeURL ("Please enter your message here\n\n\n\n\n!!! Please DO NOT modify this: \n" +
		                                                  "Application version: " + Application.version + "\n" + 
		                                                  "Build version: " + buildVersion + "\n" + 
		                                                  "Device Model: " + SystemInfo.deviceModel + "\n" + 
		                                                  "System Memory: " + SystemInfo.systemMemorySize + "\n" + 
		                                                  "Graphics Memory: " + SystemInfo.graphicsMemorySize + "\n" + 
		                                                  "Graphics Name: " + SystemInfo.graphicsDeviceName + "\n" + 
		                                                  "Graphics Vendor: " + SystemInfo.graphicsDeviceVendor + "\n" + 
		                                                  "Graphics Version: " + SystemInfo.graphicsDeviceVersion);
		UILogView.Log (body);

		// The cc parameter is added only when emailCC is set.
		if (!string.IsNullOrEmpty (emailCC))
			Application.OpenURL ("mailto:" + email + "?cc=" + emailCC + "&subject=" + subject + "&body=" + body);
		else
			Application.OpenURL ("mailto:" + email + "?subject=" + subject + "&body=" + body);
	}

	string escapeURL (string text)
	{
		return WWW.EscapeURL (text).Replace ("+", "%20");
	}

	public void ShareScreenshot ()
	{
		ShareScreenshot (gameName);
	}

	public void ShareScreenshot (string subject, string text = "")
	{
		// On mobile, CaptureScreenshot writes a relative file name under persistentDataPath, so
		// this is where the image will appear.
		string screenshotFilePath = Application.persistentDataPath + "/" + shareScreenshot;
		// Removing the old capture stops the wait in DelayedShare from finding a stale file at
		// once.
		if (File.Exists (screenshotFilePath))
			File.Delete (screenshotFilePath);
		ScreenCapture.CaptureScreenshot (shareScreenshot);

		if (string.IsNullOrEmpty (text))
			text = shareDescription + androidAppUrl;
		StartCoroutine (DelayedShare (subject, text, screenshotFilePath));
	}

	IEnumerator DelayedShare (string subject, string text, string screenShotPath, string url = "")
	{
		UIToast.ShowLoading ("Creating screenshot to share...", 5f);
		float elapsedTime = 0;
		// Polls once a second for at most three waits. elapsedTime goes 0, 1, 2, 3, so the wait
		// gives up after about 3 seconds, inside the 5 second loading toast.
		while (!File.Exists (screenShotPath) && elapsedTime < 3) {
			elapsedTime += 1f;
			yield return new WaitForSeconds (1);
		}

		// A final check catches a file written during the last wait.
		if (File.Exists (screenShotPath))
			Share (subject, text, screenShotPath, url);
		else
			UILogView.LogError ("[CaptureScreenshot] TimeOut!!!");

		// The toast is hidden whether the share started or timed out.
		UIToast.Hide ();
	}

	public void Share (string subject, string shareText, string imagePath, string url)
	{
		try {
			// Builds an Android ACTION_SEND intent through JNI. Off Android these calls throw and
			// the catch only logs the error.
			AndroidJavaClass intentClass = new AndroidJavaClass ("android.content.Intent");
			AndroidJavaObject intentObject = new AndroidJavaObject ("android.content.Intent");
			intentObject.Call<AndroidJavaObject> ("setAction", intentClass.GetStatic<string> ("ACTION_SEND"));

			AndroidJavaClass uriClass = new AndroidJavaClass ("android.net.Uri");
			AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject> ("parse", "file://" + imagePath);
			intentObject.Call<AndroidJavaObject> ("putExtra", intentClass.GetStatic<string> ("EXTRA_STREAM"), uriObject);

			intentObject.Call<AndroidJavaObject> ("setType", "image/png");

			// Subject and text are attached only when they are non-empty.
			if (!string.IsNullOrEmpty (subject))
				intentObject.Call<AndroidJavaObject> ("putExtra", intentClass.GetStatic<string> ("EXTRA_SUBJECT"), subject);
			
			if (!string.IsNullOrEmpty (shareText))
				intentObject.Call<AndroidJavaObject> ("putExtra", intentClass.GetStatic<string> ("EXTRA_TEXT"), shareText);

			AndroidJavaClass unity = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject> ("currentActivity");

			// The chooser title joins both strings, e.g. "MyGame - Are you better than me?
			// ...", or is the text alone when there is no subject.
			AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject> ("createChooser", new object[] {
				intentObject, string.IsNullOrEmpty (subject) ? shareText : subject + " - " + shareText
			});
			currentActivity.Call ("startActivity", chooser);
		} catch (Exception ex) {
			UILogView.LogError ("[Share] Exception: " + subject + "\n" + shareText + "\n" + ex.Message);
		}
	}

	public static void InitIronSoure ()
	{
		// Skipped when already initialized or when there is no connection.
		if (!ironSourceInit && ConnectionHelper.IsConnected) {
			UILogView.Log ("[IronSource] Start Init");
			IronSourceConfig.Instance.setClientSideCallbacks (true);
			IronSource.Agent.reportAppStarted ();
			IronSource.Agent.validateIntegration ();
			// The device's unique identifier is used as the SDK user id.
			IronSource.Agent.setUserId (SystemInfo.deviceUniqueIdentifier);
			IronSource.Agent.init (ironSourceAppKey, IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.INTERSTITIAL);
            
			// Starts with the device id, replaces it with the SDK advertiser id, and falls back to
			// the device id again if that comes back empty.
			string advertiserId = SystemInfo.deviceUniqueIdentifier;
			if (IronSource.Agent != null)
				advertiserId = IronSource.Agent.getAdvertiserId ();
            
			if (string.IsNullOrEmpty (advertiserId)) {
				advertiserId = SystemInfo.deviceUniqueIdentifier;
			}
			// Set after init so later calls return at the guard.
			ironSourceInit = true;

			UILogView.Log ("[IronSource] Init  AppKey: " + ironSourceAppKey + " - Version: " + IronSource.unityVersion () + " - AdvertiserId: " + advertiserId + " - UserId: " + SystemInfo.deviceUniqueIdentifier);

            // The tracking helper is initialized once, with the advertiser id chosen above.
            if (!SoomlaAdsTrackingHelper.isInit) {
                SoomlaAdsTrackingHelper.Initialize(advertiserId);
            }
		}
	}

	public static void InitUnityAd ()
	{
		if (!unityInit) {

		}
	}
}
