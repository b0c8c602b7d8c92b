/*
 * Application subclass that stores the application context in a static field, so helpers without a
 * context of their own can reach system services and preferences.
 */
using System;
using Android.Content;
using Android.Runtime;

namespace com.brilavan.utils
{
	[Android.App.Application]
	public class MyApplication : Android.App.Application
	{
		private static Context _context;

		/// <summary>
		/// Android calls this handle constructor when it creates the application object from the
		/// Java side.
		/// </summary>
		public MyApplication(IntPtr ptr, JniHandleOwnership ownership) : base(ptr, ownership)
		{
		}

		public override void OnCreate()
		{
			base.OnCreate();
			// AppContext stays null until OnCreate runs, so helpers used earlier would fail.
			_context = ApplicationContext;
		}

		public static Context AppContext => _context;
	}
}
