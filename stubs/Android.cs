// Stand-in for Mono.Android's activity, views and bitmaps: a layout is read from the output's
// Resources/layout, images are decoded by StbImageSharp, and the console is the device's screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Android.Graphics;
using Android.OS;
using Android.Views;
using StbImageSharp;

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
	}
}

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
	}
}

namespace Android.App
{
	public class ActivityAttribute : Attribute
	{
		public string Label, Icon, Theme;
		public bool MainLauncher;
	}

	public class Activity : Android.Content.Context
	{
		Dictionary<int, View> views = new Dictionary<int, View> ();

		protected virtual void OnCreate (Bundle savedInstanceState)
		{
		}

		public void PerformCreate (Bundle savedInstanceState)
		{
			OnCreate (savedInstanceState);
		}

		public void SetContentView (int layoutResID)
		{
			// RunOnUiThread runs the action at once on the calling thread in this stub, unlike
			// Android, which posts it to the UI thread when called from another thread.
			Type resource = GetType ().Assembly.GetType (GetType ().Namespace + ".Resource");
			string name = Array.Find (resource.GetNestedType ("Layout").GetFields (), f => (int) f.GetValue (null) == layoutResID).Name;
			XNamespace android = "http://schemas.android.com/apk/res/android";
			foreach (XElement element in XDocument.Load (Path.Combine (AppContext.BaseDirectory, "Resources", "layout", name + ".axml")).Root.DescendantsAndSelf ()) {
				string id = (string) element.Attribute (android + "id");
				if (id != null)
					views [(int) resource.GetNestedType ("Id").GetField (id.Substring (id.IndexOf ('/') + 1)).GetValue (null)] = (View) Activator.CreateInstance (Type.GetType ("Android.Widget." + element.Name.LocalName));
			}
		}

		public View FindViewById (int id)
		{
			return views.GetValueOrDefault (id);
		}

		public T FindViewById<T> (int id) where T : View
		{
			return (T) FindViewById (id);
		}

		public void RunOnUiThread (Action action)
		{
			action ();
		}
	}
}

namespace Android.Views
{
	public class View : Java.Lang.Object
	{
		public int SystemUiVisibility;

		// the Java method that JNIEnv.CallVoidMethod reaches
		public void setSystemUiVisibility (int visibility)
		{
			SystemUiVisibility = visibility;
			Console.WriteLine ("system UI visibility 0x{0:x}", visibility);
		}
	}
}

namespace Android.Widget
{
	public class ImageView : View
	{
		public Bitmap Bitmap;

		public void SetImageBitmap (Bitmap bm)
		{
			Bitmap = bm;
			Console.WriteLine ("imageView: " + (bm == null ? "empty" : bm.Width + "x" + bm.Height));
		}
	}
}

namespace Android.Graphics
{
	public class Bitmap : Java.Lang.Object
	{
		public int Width, Height;
	}

	public static class BitmapFactory
	{
		public static Bitmap DecodeStream (Stream stream)
		{
			try {
				ImageResult image = ImageResult.FromStream (stream);
				return new Bitmap { Width = image.Width, Height = image.Height };
			} catch (Exception) {
				return null;
			}
		}
	}
}
