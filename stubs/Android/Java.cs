// Stand-in for the Java side of Xamarin (Java.Lang, Java.Util, Java.IO, Java.Interop): plain .NET objects.
using System;
using System.Globalization;

namespace Java.Lang
{
	/// <summary>
	/// Holds no JNI handle here, unlike Xamarin's Java.Lang.Object, which wraps a peer Java object.
	/// </summary>
	public class Object
	{
	}

	public sealed class String : Object
	{
		readonly string value;

		public String(string value)
		{
			this.value = value;
		}

		public override string ToString() => value;
	}
}

namespace Java.Util
{
	public class Locale : Java.Lang.Object
	{
		public static Locale Default => new Locale();

		public string Language => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName is var l && l != "iv" ? l : "en";
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path)
		{
			AbsolutePath = System.IO.Path.GetFullPath(path);
		}

		public string AbsolutePath { get; }
	}
}

namespace Java.Interop
{
	[AttributeUsage(AttributeTargets.Method)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute(string name = null)
		{
			Name = name;
		}

		public string Name { get; }
	}
}
