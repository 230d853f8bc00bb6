/*
 * Wraps the Firebase SDK behind static members that are backed by one persistent MonoBehaviour
 * instance. Start runs the dependency check. Initialize then sets up the database, analytics and
 * messaging, and CheckStatus lets a coroutine wait for both steps within a 7.5 second limit. Once
 * Status is Initialized, GetGameConfig and GetGameContents read a database path once and pass a
 * parsed object or list to a callback, together with a status. The user property setters forward
 * values to analytics, and the push message handler either stores and applies an infinite-life
 * gift or opens a link.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Firebase;
using Firebase.Analytics;
using Firebase.Database;
using Firebase.Messaging;
using Firebase.Unity.Editor;
using UnityEngine;

public class FirebaseHelper : MonoBehaviour
{
	[SerializeField]
	private string url = "https://sample-project-db.example";

	/// <summary>
	/// Backing value for the static DependencyStatus property; Start resets it to UnavailableOther
	/// and CheckAndFixDependencies stores the SDK result here.
	/// </summary>
	[SerializeField]
	private DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;

	/// <summary>
	/// Set by OnMessageReceived when a push message carries infinityLife; it is reset to 0 only
	/// when the gift can be applied right away, otherwise the amount stays stored here.
	/// </summary>
	public static int infinityLifeGift;

	/// <summary>
	/// Backing value for Status, written only through the static property.
	/// </summary>
	private FirebaseStatus status;

	/// <summary>
	/// Shared limit in seconds: CheckStatus counts it in fixed 0.1 second steps, while GetData and
	/// GetListData count it in frame time.
	/// </summary>
	private static float timeOut = 7.5f;

	private static string topic = "Gift";

	/// <summary>
	/// Reads and writes go to the stored instance; with no instance the getter reports
	/// UnavailableOther and the setter does nothing, so a check result has nowhere to be kept.
	/// </summary>
	private static DependencyStatus DependencyStatus
	{
		get
		{
			if (instance)
			{
				return instance.dependencyStatus;
			}
			return DependencyStatus.UnavailableOther;
		}
		set
		{
			if (instance)
			{
				instance.dependencyStatus = value;
			}
		}
	}

	/// <summary>
	/// Without an instance Status reads as Faulted, which fails the Initialized checks in the fetch
	/// and database methods; the setter is private, so only this class moves the state.
	/// </summary>
	public static FirebaseStatus Status
	{
		get
		{
			if (instance)
			{
				return instance.status;
			}
			return FirebaseStatus.Faulted;
		}
		private set
		{
			if (instance)
			{
				instance.status = value;
			}
		}
	}

	public static FirebaseHelper instance { get; set; }

	/// <summary>
	/// Only the first FirebaseHelper becomes the static instance; DontDestroyOnLoad keeps this
	/// object alive across scene loads, so the static state survives them.
	/// </summary>
	private void Awake()
	{
		try
		{
			if (instance == null)
			{
				instance = this;
			}
			UnityEngine.Object.DontDestroyOnLoad(this);
		}
		catch (Exception ex)
		{
			Debug.LogError("[FirebaseHelper] Exception: " + ex.Message);
		}
	}

	private void Start()
	{
		// Both values are reset before the check, so a fresh run starts from UnAvailable, which
		// CheckStatus treats as still pending.
		Status = FirebaseStatus.UnAvailable;
		DependencyStatus = DependencyStatus.UnavailableOther;
		// Called without a callback: it only records the dependency result and does not call
		// Initialize.
		CheckAndFixDependencies();
	}

	/// <summary>
	/// Runs the dependency check and, on success, Initialize, then waits until the callback chain
	/// finishes, Status leaves Checking and UnAvailable, or about 7.5 seconds pass. actionOnDone is
	/// called in every case, so it is no success signal; callers read Status afterwards.
	/// </summary>
	public static IEnumerator CheckStatus(Action actionOnDone)
	{
		bool isProcess = true;
		float elapsedTime = 0f;
		// If dependencies are already Available this callback runs synchronously, so isProcess can
		// be false before the loop is reached.
		CheckAndFixDependencies(delegate(FirebaseStatus checkResult)
		{
			if (checkResult == FirebaseStatus.Available)
			{
				// Initialize always calls its callback, even when it skips the work because Status
				// is already Initialized or Checking or the device is offline, so isProcess is
				// always cleared on this path.
				Initialize(delegate
				{
					isProcess = false;
				});
			}
			else
			{
				isProcess = false;
			}
		});
		// elapsedTime grows by a fixed 0.1 per pass instead of measured time, so the limit is
		// about 75 passes of WaitForSeconds(0.1) even if the check is still running.
		while ((Status == FirebaseStatus.Checking || Status == FirebaseStatus.UnAvailable) && elapsedTime < timeOut && isProcess)
		{
			Debug.LogWarning(Status + " " + elapsedTime.ToString("0.0"));
			elapsedTime += 0.1f;
			yield return new WaitForSeconds(0.1f);
		}
		if (actionOnDone != null)
		{
			actionOnDone();
		}
	}

	/// <summary>
	/// Skips the SDK check when an earlier run already found dependencies Available and reports
	/// Available at once. Otherwise it starts the asynchronous check, and actionOnDone, when given,
	/// is called exactly once with Available or Faulted from the task continuation or a catch
	/// block.
	/// </summary>
	public static void CheckAndFixDependencies(Action<FirebaseStatus> actionOnDone = null)
	{
		if (DependencyStatus != DependencyStatus.Available)
		{
			try
			{
				// The continuation sees every outcome of the task: only a run that completed and
				// returned Available counts as success, and a faulted or cancelled task is
				// reported as Faulted.
				FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(delegate(Task<DependencyStatus> task)
				{
					if (task != null && task.Status == TaskStatus.RanToCompletion)
					{
						// Stored even when it is not Available, so a later call runs the check
						// again instead of taking the early Available branch.
						DependencyStatus = task.Result;
						if (DependencyStatus == DependencyStatus.Available)
						{
							Debug.Log("[Firebase] CheckDependencies: " + DependencyStatus);
							if (actionOnDone != null)
							{
								actionOnDone(FirebaseStatus.Available);
							}
						}
						else
						{
							Debug.LogError("[Firebase] CheckDependencies: " + DependencyStatus);
							UIToast.ShowWaring($"Could not resolve all Firebase dependencies: {DependencyStatus}");
							if (actionOnDone != null)
							{
								actionOnDone(FirebaseStatus.Faulted);
							}
						}
					}
					else
					{
						Debug.LogError("[Firebase] CheckDependencies: " + DependencyStatus);
						if (actionOnDone != null)
						{
							actionOnDone(FirebaseStatus.Faulted);
						}
					}
				});
			}
			catch (FirebaseException ex)
			{
				// These handlers catch only errors thrown while starting the check; failures
				// inside the task reach the continuation instead.
				Debug.LogError("[Firebase] CheckDependencies: " + ex.Message);
				if (actionOnDone != null)
				{
					actionOnDone(FirebaseStatus.Faulted);
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("[Firebase] CheckDependencies: " + ex.Message);
				if (actionOnDone != null)
				{
					actionOnDone(FirebaseStatus.Faulted);
				}
			}
		}
		else if (actionOnDone != null)
		{
			actionOnDone(FirebaseStatus.Available);
		}
	}

	/// <summary>
	/// Sets up database, analytics and messaging only when Status is neither Initialized nor
	/// Checking and the device is connected; otherwise it reports the current Status unchanged.
	/// result, when given, is called once with the final Status on every path.
	/// </summary>
	public static void Initialize(Action<FirebaseStatus> result = null)
	{
		if (Status != FirebaseStatus.Initialized && Status != FirebaseStatus.Checking && ConnectionHelper.IsConnected)
		{
			try
			{
				// Marked Checking before any SDK call, so a second call during setup takes the
				// skip branch and CheckStatus keeps waiting.
				Status = FirebaseStatus.Checking;
				Debug.Log("[Firebase] Initialize " + Status);
				FirebaseApp defaultInstance = FirebaseApp.DefaultInstance;
				if (defaultInstance != null)
				{
					// The serialized url is applied first and is replaced by the app options'
					// database URL whenever the options carry one.
					defaultInstance.SetEditorDatabaseUrl(instance.url);
					if (defaultInstance.Options.DatabaseUrl != null)
					{
						defaultInstance.SetEditorDatabaseUrl(defaultInstance.Options.DatabaseUrl);
					}
					Debug.Log("[Firebase] FirebaseDatabase Initialized");
				}
				FirebaseAnalytics.SetAnalyticsCollectionEnabled(enabled: true);
				Debug.Log("[Firebase] FirebaseAnalytics Initialized");
				// Handlers are added only here; a successful run leaves Status Initialized, which
				// stops later calls from adding them again.
				FirebaseMessaging.TokenReceived += OnTokenReceived;
				FirebaseMessaging.MessageReceived += OnMessageReceived;
				Debug.Log("[Firebase] FirebaseMessaging Initialized");
				Status = FirebaseStatus.Initialized;
				Debug.Log("[Firebase] Status " + Status);
				if (result != null)
				{
					result(Status);
				}
			}
			catch (FirebaseException ex)
			{
				// Any failure leaves Status as UnkownError, which is neither Initialized nor
				// Checking, so a later Initialize call runs the whole setup again.
				Status = FirebaseStatus.UnkownError;
				Debug.LogError("[Firebase] Initialize " + Status + "\n" + ex.Message);
				if (result != null)
				{
					result(Status);
				}
			}
			catch (Exception ex)
			{
				Status = FirebaseStatus.UnkownError;
				Debug.LogError("[Firebase] Initialize " + Status + "\n" + ex.Message);
				if (result != null)
				{
					result(Status);
				}
			}
		}
		else
		{
			if (result != null)
			{
				result(Status);
			}
			Debug.Log("[Firebase] Status " + Status);
		}
	}

	/// <summary>
	/// Both wrappers yield the generic reader, so the caller's coroutine resumes only after the
	/// result callback has run.
	/// </summary>
	public static IEnumerator GetGameConfig(Action<GameConfig, FirebaseStatus> result, string path)
	{
		yield return GetData(result, path);
	}

	/// <summary>
	/// Each child of the node at path becomes one Track.
	/// </summary>
	public static IEnumerator GetGameContents(Action<List<Track>, FirebaseStatus> result, string path)
	{
		yield return GetListData(result, path);
	}

	/// <summary>
	/// Reads the node at path once, parses its whole JSON into T and passes the object to result
	/// with Completed. result is called exactly once: with null and Faulted when not initialized,
	/// offline, on a database error, an empty node or a parse failure, and with null and TimeOut
	/// when no answer comes within timeOut.
	/// </summary>
	private static IEnumerator GetData<T>(Action<T, FirebaseStatus> result, string path) where T : class
	{
		if (Status == FirebaseStatus.Initialized && ConnectionHelper.IsConnected)
		{
			bool isProcess = true;
			DatabaseReference reference = FirebaseDatabase.DefaultInstance.GetReference(path);
			EventHandler<ValueChangedEventArgs> onValueChanged = null;
			onValueChanged = delegate(object s, ValueChangedEventArgs e)
			{
				// One answer is taken: later changes on the server call result no more.
				reference.ValueChanged -= onValueChanged;
				if (e.DatabaseError != null)
				{
					result(null, FirebaseStatus.Faulted);
					Debug.Log("[Firebase] GetData IsFaulted - " + path);
					isProcess = false;
					return;
				}
				// A node with no children, such as a missing path or a single plain value, counts
				// as a failure; an object node with 30 fields has ChildrenCount 30 and is parsed.
				if (e.Snapshot != null && e.Snapshot.ChildrenCount > 0)
				{
					try
					{
						Debug.Log("[Firebase] GetData IsCompleted - " + e.Snapshot.Key);
						string rawJsonValue = e.Snapshot.GetRawJsonValue();
						T value = JsonUtility.FromJson<T>(rawJsonValue);
						result(value, FirebaseStatus.Completed);
					}
					catch (Exception ex)
					{
						result(null, FirebaseStatus.Faulted);
						Debug.LogError("[Firebase] GetData Exception " + ex.Message);
					}
				}
				else
				{
					result(null, FirebaseStatus.Faulted);
					Debug.Log("[Firebase] GetData sFaulted - " + e.Snapshot.Key);
				}
				// Cleared last, so the waiting loop ends only after result has run.
				isProcess = false;
			};
			reference.ValueChanged += onValueChanged;
			float elapsedTime = 0f;
			// Advanced by Time.deltaTime, so the wait is timeOut seconds of frame time, with one
			// check per frame.
			while (elapsedTime < timeOut && isProcess)
			{
				elapsedTime += Time.deltaTime;
				yield return null;
			}
			// Still pending after the limit: the handler is removed first, so a late answer cannot
			// call result a second time.
			if (isProcess)
			{
				reference.ValueChanged -= onValueChanged;
				result(null, FirebaseStatus.TimeOut);
				Debug.LogError("[Firebase] GetData TimeOut " + elapsedTime.ToString("0.0"));
			}
		}
		else
		{
			result(null, FirebaseStatus.Faulted);
			Debug.LogError("[Firebase] GetData " + Status);
		}
	}

	/// <summary>
	/// Follows the same flow as GetData, but parses each child of the node into its own T. A child
	/// that throws or parses to null is logged and skipped, so 5 children with one malformed child
	/// give a Completed list of 4; only an error outside the per-child loop becomes Faulted.
	/// </summary>
	private static IEnumerator GetListData<T>(Action<List<T>, FirebaseStatus> result, string path) where T : class
	{
		if (Status == FirebaseStatus.Initialized && ConnectionHelper.IsConnected)
		{
			bool isProcess = true;
			DatabaseReference reference = FirebaseDatabase.DefaultInstance.GetReference(path);
			EventHandler<ValueChangedEventArgs> onValueChanged = null;
			onValueChanged = delegate(object s, ValueChangedEventArgs e)
			{
				// One answer is taken: later changes on the server call result no more.
				reference.ValueChanged -= onValueChanged;
				if (e.DatabaseError != null)
				{
					result(null, FirebaseStatus.Faulted);
					Debug.Log("[Firebase] GetListData IsFaulted - " + path);
					isProcess = false;
					return;
				}
				if (e.Snapshot != null && e.Snapshot.ChildrenCount > 0)
				{
					Debug.Log("[Firebase] GetListData IsCompleted - " + e.Snapshot.Key);
					try
					{
						List<T> items = new List<T>();
						foreach (DataSnapshot child in e.Snapshot.Children)
						{
							try
							{
								string rawJsonValue = child.GetRawJsonValue();
								T item = JsonUtility.FromJson<T>(rawJsonValue);
								if (item != null)
								{
									items.Add(item);
								}
							}
							catch (Exception ex)
							{
								Debug.Log("[Firebase] GetListData Paser Exception: " + ex.Message);
							}
						}
						result(items, FirebaseStatus.Completed);
					}
					catch (Exception ex)
					{
						result(null, FirebaseStatus.Faulted);
						Debug.LogError("[Firebase] GetListData Exception " + ex.Message);
					}
				}
				else
				{
					result(null, FirebaseStatus.Faulted);
					Debug.Log("[Firebase] GetListData IsFaulted - " + e.Snapshot.Key);
				}
				isProcess = false;
			};
			reference.ValueChanged += onValueChanged;
			float elapsedTime = 0f;
			while (elapsedTime < timeOut && isProcess)
			{
				elapsedTime += Time.deltaTime;
				yield return null;
			}
			if (isProcess)
			{
				reference.ValueChanged -= onValueChanged;
				result(null, FirebaseStatus.TimeOut);
				Debug.LogError("[Firebase] GetListData TimeOut " + elapsedTime.ToString("0.0"));
			}
		}
		else
		{
			result(null, FirebaseStatus.Faulted);
			Debug.LogError("[Firebase] GetListData " + Status);
		}
	}

	/// <summary>
	/// Both database switches only log unless an instance exists, Status is Initialized and the
	/// database instance is present; SDK exceptions are logged and not rethrown.
	/// </summary>
	public static void DatabaseOnline()
	{
		if (instance == null || Status != FirebaseStatus.Initialized || FirebaseDatabase.DefaultInstance == null)
		{
			Debug.LogError("[Firebase] DatabaseOnline: " + Status);
			return;
		}
		try
		{
			FirebaseDatabase.DefaultInstance.GoOnline();
		}
		catch (Exception ex)
		{
			Debug.LogError("[Firebase] DatabaseOnline: " + ex.Message);
		}
	}

	public static void DatabaseOffline()
	{
		if (instance == null || Status != FirebaseStatus.Initialized || FirebaseDatabase.DefaultInstance == null)
		{
			Debug.LogError("[Firebase] DatabaseOffline: " + Status);
			return;
		}
		try
		{
			FirebaseDatabase.DefaultInstance.GoOffline();
		}
		catch (Exception ex)
		{
			Debug.LogError("[Firebase] DatabaseOffline: " + ex.Message);
		}
	}

	/// <summary>
	/// Each method from here to UserStarCollect passes its argument unchanged to SetUser under a
	/// fixed property name.
	/// </summary>
	public static void UserSetVip(bool vip)
	{
		SetUser("isVip", vip);
	}

	public static void UserTotalTimePlay(long totalTimePlay)
	{
		SetUser("total_time", totalTimePlay);
	}

	public static void UserPlayTime(long playTime)
	{
		SetUser("play_time", playTime);
	}

	public static void UserBannerImpression(int impression)
	{
		SetUser("pro_bad_imp", impression);
	}

	public static void UserBannerClick(int click)
	{
		SetUser("pro_bad_click", click);
	}

	public static void UserIntersititialImpression(int impression)
	{
		SetUser("pro_fad_imp", impression);
	}

	public static void UserIntersititialClick(int click)
	{
		SetUser("pro_fad_click", click);
	}

	public static void UserRewardedVideoImpression(int impression)
	{
		SetUser("pro_rad_imp", impression);
	}

	public static void UserRewardedVideoClick(int click)
	{
		SetUser("pro_rad_click", click);
	}

	public static void UserSongStart(long total)
	{
		SetUser("pro_song_start", total);
	}

	public static void UserSongPass(int total)
	{
		SetUser("pro_song_pass", total);
	}

	public static void UserSongEnd(int total)
	{
		SetUser("pro_song_end", total);
	}

	public static void UserIAPSuccess(int total)
	{
		SetUser("iapltv", total);
	}

	public static void UserSongBuy(int total)
	{
		SetUser("song_buy", total);
	}

	public static void UserABTesting(string type)
	{
		SetUser("AB", type);
	}

	public static void UserStarsOwn(int stars)
	{
		SetUser("Sown", stars);
	}

	public static void UserStageStarZero(int stars)
	{
		SetUser("zero_star", stars);
	}

	public static void UserStageStarOne(int stars)
	{
		SetUser("one_star", stars);
	}

	public static void UserStageStarTwo(int stars)
	{
		SetUser("two_star", stars);
	}

	public static void UserStageStarThree(int stars)
	{
		SetUser("three_star", stars);
	}

	public static void UserStarCollect(int stars)
	{
		SetUser("Scol", stars);
	}

	/// <summary>
	/// Sends the value as text through ToString, so UserSetVip(true) stores "True" and
	/// UserPlayTime(90) stores "90". It needs only the instance and Available dependencies, not an
	/// Initialized Status, and drops the value without a log when these are missing; SDK errors are
	/// logged.
	/// </summary>
	private static void SetUser(string name, object property)
	{
		try
		{
			if (instance != null && DependencyStatus == DependencyStatus.Available)
			{
				FirebaseAnalytics.SetUserProperty(name, property.ToString());
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("[Firebase] SetUser: " + ex.Message);
		}
	}

	private static void OnTokenReceived(object sender, TokenReceivedEventArgs e)
	{
		Debug.Log("[Firebase] OnTokenReceived\n" + e.Token);
	}

	/// <summary>
	/// Messages without data are ignored; every key and value pair is logged before the
	/// infinityLife and openUrl keys are handled.
	/// </summary>
	public static void OnMessageReceived(object sender, MessageReceivedEventArgs e)
	{
		if (e.Message == null || e.Message.Data == null)
		{
			return;
		}
		string dataLog = string.Empty;
		foreach (KeyValuePair<string, string> pair in e.Message.Data)
		{
			dataLog = dataLog + "[" + pair.Key + "]: " + pair.Value + "\n";
		}
		Debug.Log("[Firebase] OnMessageReceived: " + dataLog);
		if (e.Message.Data.ContainsKey("infinityLife"))
		{
			// A missing or non-numeric value counts as 1; the value "3" gives 3, which is passed
			// on as 3 * 60 = 180.
			infinityLifeGift = 1;
			if (int.TryParse(e.Message.Data["infinityLife"], out int hours)) infinityLifeGift = hours;
			// Applied at once only when user data is loaded, the countdown helper exists and the
			// top menu is shown; otherwise the amount stays in infinityLifeGift.
			if (GameUIManager.UserData != null && LifeCountdownHelper.instance != null && GameUIManager.instance.menuTop.state == UIAnimation.State.IsShow)
			{
				LifeCountdownHelper.InfiniteLife(infinityLifeGift * 60, emitParticle: true);
				infinityLifeGift = 0;
			}
		}
		if (e.Message.Data.ContainsKey("openUrl"))
		{
			string openUrl = e.Message.Data["openUrl"];
			// An empty value opens nothing.
			if (!string.IsNullOrEmpty(openUrl))
			{
				Application.OpenURL(openUrl);
			}
		}
	}
}
