using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;

namespace SYSAREN.Mobile.Helpers
{
    public static class CrashHelper
    {
        /// <summary>
        /// Reports a handled error with the place it happened and the object involved.
        /// </summary>
        public static void TrackError(Exception ex, string place, object data = null)
        {
            Crashes.TrackError(ex, new Dictionary<string, string>
            {
                { "Place", place },
                { "Data", data?.ToString() }
            });
        }
    }
}
