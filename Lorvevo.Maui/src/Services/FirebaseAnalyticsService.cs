/*
 * Sends analytics events and the user id to Firebase Analytics on Android, using the instance for
 * the current activity. The two shorter LogEvent overloads build a string dictionary and pass it
 * to the dictionary overload, which turns it into a Bundle.
 */
using System.Collections.Generic;
using Android.OS;
using Firebase.Analytics;
using Lorvevo.Helpers;
using Java.Lang;
using Microsoft.Maui.ApplicationModel;

namespace Lorvevo.Services
{
    public class FirebaseAnalyticsService : IFirebaseAnalyticsService
    {
        public void LogEvent(string eventId)
        {
            LogEvent(eventId, new Dictionary<string, string>());
        }

        public void LogEvent(string eventId, string paramName, string value)
        {
            LogEvent(eventId, new Dictionary<string, string> { { paramName, value } });
        }

        public void SetUserId(string userId)
        {
            FirebaseAnalytics.GetInstance(Platform.CurrentActivity).SetUserId(userId);
        }

        public void LogEvent(string eventName, IDictionary<string, string> parameters)
        {
            var firebaseAnalytics = FirebaseAnalytics.GetInstance(Platform.CurrentActivity);
            // A null dictionary logs the event with a null Bundle, while an empty one still sends
            // an empty Bundle.
            if (parameters == null)
            {
                firebaseAnalytics.LogEvent(eventName, null);
                return;
            }

            var bundle = new Bundle();
            foreach (var parameter in parameters)
            {
                bundle.PutString(parameter.Key, parameter.Value);
            }

            firebaseAnalytics.LogEvent(eventName, bundle);
        }
    }
}
