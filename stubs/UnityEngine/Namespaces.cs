// Stand-in for UnityEngine.Profiling, UnityEngine.Assertions and UnityEngine.Serialization: the code imports them
// but uses none of their members, so each holds one placeholder type for the namespace to exist.
namespace UnityEngine.Profiling
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace UnityEngine.Assertions
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace UnityEngine.Serialization
{
	internal static class NamespacePlaceholder
	{
	}
}
