/*
 * Sends app events to two analytics back-ends and errors to crash reporting. LogEvent feeds
 * Firebase and then always TrackEvent, while LogException and LogError also echo to the debug
 * output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;

namespace Lorvevo.Services
{
    /// <summary>
    /// Analytics of the app: events go to Firebase and App Center Analytics, exceptions and errors to App Center.
    /// A failing analytics back-end never breaks the caller.
    /// </summary>
    public class AnalyticsService
    {
        private readonly IFirebaseAnalyticsService _firebase;

        public AnalyticsService(IFirebaseAnalyticsService firebase)
        {
            _firebase = firebase;
        }

        public void LogEvent(string name)
        {
            LogEvent(name, null);
        }

        public void LogEvent(string name, Dictionary<string, string> parameters)
        {
            try
            {
                // Firebase is skipped when no service was injected; null parameters pick the
                // overload without a dictionary.
                if (parameters == null)
                    _firebase?.LogEvent(name);
                else
                    _firebase?.LogEvent(name, parameters);
            }
            catch (Exception e)
            {
                Debug.WriteLine($"[Analytics] Firebase {name}: {e.Message}");
            }
            // Outside the try, so App Center still gets the event when Firebase throws.
            TrackEvent(name, parameters);
        }

        public void TrackEvent(string name, Dictionary<string, string> properties)
        {
            try
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(name, properties);
            }
            catch (Exception e)
            {
                Debug.WriteLine($"[Analytics] AppCenter {name}: {e.Message}");
            }
        }

        public void LogException(string where, Exception exception)
        {
            Debug.WriteLine($"[{where}] {exception}");
            try
            {
                // The location string travels as the "where" property of the error report.
                Crashes.TrackError(exception, new Dictionary<string, string> { { "where", where } });
            }
            catch (Exception e)
            {
                Debug.WriteLine($"[Analytics] Crashes: {e.Message}");
            }
        }

        public Task LogError(string title, string details)
        {
            Debug.WriteLine($"[Error] {title} {details}");
            TrackEvent("Error", new Dictionary<string, string> { { "title", title }, { "details", details } });
            // Returns an already completed task; the event is sent before returning.
            return Task.CompletedTask;
        }
    }
}
