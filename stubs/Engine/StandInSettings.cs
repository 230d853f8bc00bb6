// Engine stand-in: where the stand-ins read their settings. A value set in code (tests, the start program)
// wins; else the environment variable of the same name.
//   GAME_DATA_PATH     folder used as Application.persistentDataPath
//   GAME_DATABASE      JSON document the Firebase Database stand-in serves (none: an empty database)
//   GAME_FACEBOOK_EMAIL  email the Facebook stand-in logs in as (none: the login is cancelled)
//   GAME_PICKER_FILE   file the native picker stand-in answers with (none: the pick fails)
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class StandInSettings
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static string Get(string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : Environment.GetEnvironmentVariable(key);
        }

        public static void Set(string key, string value) { values[key] = value; }

        public static void Clear() { values.Clear(); }
    }
}
