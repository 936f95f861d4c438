// Stand-in for the device's launcher: it starts the MainLauncher activity and keeps the process running.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;

static class Launcher
{
	static void Main ()
	{
		Type main = typeof (Launcher).Assembly.GetTypes ().First (t => t.GetCustomAttributes<ActivityAttribute> ().Any (a => a.MainLauncher));
		((Activity) Activator.CreateInstance (main)).PerformCreate (null);
		Thread.Sleep (Timeout.Infinite);
	}
}
