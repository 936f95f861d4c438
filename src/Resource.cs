using System;


namespace RemoteDC
{
	/// <summary>
	/// Resource ids used by SetContentView and FindViewById in Main.cs, which uses Layout.Main and
	/// Id.imageView.
	/// </summary>
	public class Resource
	{
		
		public class Attribute
		{
			
			/// <summary>
			/// Private constructors keep these id holders from being instantiated.
			/// </summary>
			private Attribute()
			{
			}
		}
		
		public class Drawable
		{
			
			// aapt resource value: 0x7f020000
			public const int Icon = 2130837504;
			
			private Drawable()
			{
			}
		}
		
		public class Id
		{
			
			// aapt resource value: 0x7f050000
			public const int MyButton = 2131034112;
			
			// aapt resource value: 0x7f050001
			public const int imageView = 2131034113;
			
			private Id()
			{
			}
		}
		
		public class Layout
		{
			
			// aapt resource value: 0x7f030000
			public const int Main = 2130903040;
			
			private Layout()
			{
			}
		}
		
		public class String
		{
			
			// aapt resource value: 0x7f040001
			public const int ApplicationName = 2130968577;
			
			// aapt resource value: 0x7f040000
			public const int Hello = 2130968576;
			
			private String()
			{
			}
		}
	}
}
