/*
 * Each helper builds a fixed event name and a parameter dictionary and hands them to LogEvent,
 * which passes the name, the optional value and the parameters unchanged to FB.LogAppEvent.
 */
using System.Collections.Generic;
using Facebook.Unity;

/// <summary>Hands the game's analytics events to the Facebook SDK.</summary>
public static class FacebookSdkManager
{
    public static void LogEvent(string name, float? value = null, Dictionary<string, object> parameters = null)
    {
        FB.LogAppEvent(name, value, parameters);
    }

    public static void LogCompletedTutorialEvent(string name, bool success)
    {
        LogEvent("CompletedTutorial", null, new Dictionary<string, object> { { "ContentID", name }, { "Success", success } });
    }

    public static void LogAchievedLevelEvent(string level)
    {
        LogEvent("AchievedLevel", null, new Dictionary<string, object> { { "Level", level } });
    }
}
