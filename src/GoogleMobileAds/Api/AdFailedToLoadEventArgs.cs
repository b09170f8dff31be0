using System;

using GoogleMobileAds.Common;
using UnityEngine;


namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Event args passed to an ad failed to load event
    /// </summary>
    public class AdFailedToLoadEventArgs : EventArgs
    {
        /// <summary>
        /// Message starts null and holds text only once whoever raises the event sets it.
        /// </summary>
        public AdFailedToLoadEventArgs() {}

        /// <summary>
        /// Gets or sets the message of the error
        /// </summary>
        /// <value>The message</value>
        public string Message { get; set; }
    }
}
