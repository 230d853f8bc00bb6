// Soomla Traceback SDK stand-in: the tracker's start (records the user it was started for) and the SDK's JSON
// type that the game's copied SDK editor script declares.
using System;

public class JSONObject { }

namespace Soomla.Traceback
{
    public static class SoomlaTraceback
    {
        public static string UserId { get; private set; }
        public static void Initialize(string appKey, string userId, bool debug)
        {
            UserId = userId;
            Console.WriteLine("[Soomla] Traceback started for " + userId);
        }
    }
}
