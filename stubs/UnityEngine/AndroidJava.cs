// Stand-in for UnityEngine.AndroidJavaObject/AndroidJavaClass (Java calls through JNI): each construction,
// call and static read is logged; a call or read that returns a Java object returns a new stand-in object
// named after that call, other results are the type's default.
using System;
using System.Linq;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		readonly string name;

		public AndroidJavaObject(string className, params object[] args)
		{
			name = className;
			Debug.Log("[Android] new " + className + "(" + Describe(args) + ")");
		}

		protected AndroidJavaObject(string name)
		{
			this.name = name;
		}

		public void Call(string methodName, params object[] args)
		{
			Debug.Log("[Android] " + name + "." + methodName + "(" + Describe(args) + ")");
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			string call = name + "." + methodName + "(" + Describe(args) + ")";
			Debug.Log("[Android] " + call);
			return Result<ReturnType>(call);
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			string call = name + "." + methodName + "(" + Describe(args) + ")";
			Debug.Log("[Android] " + call);
			return Result<ReturnType>(call);
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			string field = name + "." + fieldName;
			Debug.Log("[Android] get " + field);
			return Result<FieldType>(field);
		}

		public void Dispose()
		{
		}

		public override string ToString()
		{
			return name;
		}

		static T Result<T>(string source)
		{
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(source) : default(T);
		}

		static string Describe(object[] args)
		{
			return args == null ? "null" : string.Join(", ", args.Select(a => a == null ? "null" : a.ToString()));
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
			: base(className)
		{
		}
	}
}
