// Stand-in for the analytics service (Facebook.Unity): it prints each event it is handed instead
// of sending it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        /// <summary>Prints "event name value key=value ...".</summary>
        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            string value = valueToSum is float sum ? " " + Engine.Number(sum) : string.Empty;
            string pairs = string.Concat((parameters ?? new Dictionary<string, object>()).Select(p => " " + p.Key + "=" + p.Value));
            Engine.Print("event " + logEvent + value + pairs);
        }
    }
}
