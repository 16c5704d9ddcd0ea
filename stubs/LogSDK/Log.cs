// Stand-in for LogSDK (the maker's log service, not rebuilt here): the call shapes this project uses.
// Nothing is sent: each call writes one line to UnityEngine.Debug output, the message followed by the
// extra message's key=value pairs. The `log` and `useCache` flags only steer the real service's
// sending and caching, so they do not change the line.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LogSDK
{
    // Only its name is used (UIChooseClothingPanel imports its static members and uses none).
    public class LogBaseObject
    {
    }

    public class LogInitParam
    {
        public string project;
        public string logstore;
        public string endpoint;
        public string topic;
        public string accesskeyId;
        public string accessKey;
    }

    public static class Log
    {
        public static void OnInit(LogInitParam param)
        {
            Debug.Log("LogSDK: project " + param.project + ", log store " + param.logstore + ", topic " + param.topic + " (nothing is sent)");
        }

        public static void log(string msg, bool log = true, Dictionary<string, string> extMsg = null, bool useCache = false)
        {
            Debug.Log(Line(msg, extMsg));
        }

        public static void warning(string msg, bool log = true, Dictionary<string, string> extMsg = null, bool useCache = false)
        {
            Debug.LogWarning(Line(msg, extMsg));
        }

        // UIUploadPanel passes the extra message under the name useCache; these overloads take those
        // calls unchanged and treat the dictionary as the extra message.
        public static void log(string msg, Dictionary<string, string> useCache, bool log = true)
        {
            Debug.Log(Line(msg, useCache));
        }

        public static void warning(string msg, Dictionary<string, string> useCache, bool log = true)
        {
            Debug.LogWarning(Line(msg, useCache));
        }

        static string Line(string msg, Dictionary<string, string> extMsg)
        {
            var line = "LogSDK: " + msg;
            if (extMsg != null && extMsg.Count > 0)
            {
                line += " {" + string.Join(", ", extMsg.Select(p => p.Key + "=" + p.Value)) + "}";
            }
            return line;
        }
    }
}
