// Stand-in for Unity Analytics (UnityEngine.Analytics): CustomEvent logs the event and its data.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult
	{
		Ok,
	}

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			string data = eventData == null ? "" : string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value));
			Debug.Log("[Analytics] " + customEventName + " {" + data + "}");
			return AnalyticsResult.Ok;
		}
	}
}
