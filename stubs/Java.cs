// Stand-in for Mono.Android's Java.Lang and Android.Runtime: a Java object is a plain C# object
// whose handle is a GCHandle; JNIEnv resolves the handles it gave out and calls by reflection.
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public IntPtr Handle { get; private set; }

		public Class Class {
			get { return new Class (GetType ()); }
		}

		public Object ()
		{
			Handle = GCHandle.ToIntPtr (GCHandle.Alloc (this));
		}

		public void Dispose ()
		{
			GCHandle.FromIntPtr (Handle).Free ();
			Handle = IntPtr.Zero;
		}
	}

	public class Class : Object
	{
		public Type Type;

		public Class (Type type)
		{
			Type = type;
		}
	}
}

namespace Android.Runtime
{
	public struct JValue
	{
		internal object Value;

		public JValue (int value)
		{
			Value = value;
		}
	}

	public static class JNIEnv
	{
		static object Target (IntPtr handle)
		{
			return GCHandle.FromIntPtr (handle).Target;
		}

		public static IntPtr GetMethodID (IntPtr jclass, string name, string signature)
		{
			return GCHandle.ToIntPtr (GCHandle.Alloc (((Java.Lang.Class) Target (jclass)).Type.GetMethod (name)));
		}

		public static void CallVoidMethod (IntPtr jobject, IntPtr jmethod, params JValue[] parms)
		{
			((MethodInfo) Target (jmethod)).Invoke (Target (jobject), Array.ConvertAll (parms, p => p.Value));
		}
	}
}
