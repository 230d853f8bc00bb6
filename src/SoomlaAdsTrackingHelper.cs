/*
 * Sets a static Soomla user id: a fixed id in debug mode, otherwise the advertising id passed in.
 * initializeTraceback is a false constant, so SoomlaTraceback.Initialize is skipped and only
 * userId and isInit change. An exception is logged, and if it happens before isInit is set, isInit
 * stays unchanged.
 */
using System;
using Soomla.Traceback;
using UnityEngine;


public class SoomlaAdsTrackingHelper: MonoBehaviour {
	
	const bool initializeTraceback = false;

	public static string appKey = "YOUR_SOOMLA_APP_KEY";
	public static string userId = string.Empty;

	public static bool isInit = false;

	public static void Initialize(string advertisingId)
	{		
		try
		{
            Debug.Log("[Soomla] Initialize");

            if (UILogView.isDebugMode)
            {
                userId = "2e7572c5-8d28-4031-9eec-45d6494f0a76";
            }
            else
            {
                userId = advertisingId;
            }

            if (initializeTraceback) 
            {
                SoomlaTraceback.Initialize(appKey, userId, UILogView.isDebugMode);
            }

            isInit = true;

            Debug.Log("[Soomla] userId=" + userId);
        }
		catch(Exception e)
		{
            UILogView.LogError("[Soomla] "+ e.Message);
        }
	}
}
