// Stands in for the Unity engine: UnityEngine.Analytics (events are logged, nothing is sent) and UnityEngine.Assertions.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok = 0, NotInitialized = 1, AnalyticsDisabled = 2, TooManyItems = 3, SizeLimitReached = 4, TooManyRequests = 5, InvalidData = 6, UnsupportedPlatform = 7 }
    public enum Gender { Male = 0, Female = 1, Unknown = 2 }

    public static class Analytics
    {
        public static bool enabled { get; set; } = true;
        public static bool limitUserTracking { get; set; }
        public static bool deviceStatsEnabled { get; set; }
        public static AnalyticsResult CustomEvent(string customEventName) => CustomEvent(customEventName, null);
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Debug.Log("Analytics event " + customEventName + (eventData == null ? "" : ": " + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value))));
            return AnalyticsResult.Ok;
        }
        public static AnalyticsResult SetUserId(string userId) => AnalyticsResult.Ok;
        public static AnalyticsResult SetUserGender(Gender gender) => AnalyticsResult.Ok;
        public static AnalyticsResult SetUserBirthYear(int birthYear) => AnalyticsResult.Ok;
        public static AnalyticsResult FlushEvents() => AnalyticsResult.Ok;
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : System.Exception
    {
        public AssertionException(string message, string userMessage) : base(message + (userMessage == null ? "" : " " + userMessage)) { }
    }

    public static class Assert
    {
        public static bool raiseExceptions = true;
        static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogAssertion(message + " " + userMessage);
        }
        public static void IsTrue(bool condition, string message = null) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition, string message = null) { if (condition) Fail("Value was True", message); }
        public static void IsNull(object value, string message = null) { if (!(value == null || value is Object o && o == null)) Fail("Value was not Null", message); }
        public static void IsNotNull(object value, string message = null) { if (value == null || value is Object o && o == null) Fail("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual, string message = null) { if (!EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are not equal. Expected: " + expected + " == " + actual, message); }
        public static void AreNotEqual<T>(T expected, T actual, string message = null) { if (EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are equal. Expected: " + expected + " != " + actual, message); }
    }
}
