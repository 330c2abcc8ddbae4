// Stand-in for Android's graphics value types (Rect, Color, Format): plain structs and classes.
namespace Android.Graphics
{
	public class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;

		public Rect()
		{
		}

		public void Set(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public bool Contains(int x, int y) => x >= Left && x < Right && y >= Top && y < Bottom;
	}

	public struct Color
	{
		readonly int argb;

		public Color(int argb)
		{
			this.argb = argb;
		}

		public static Color Transparent => new Color(0);

		public static Color Rgb(int red, int green, int blue) => new Color(unchecked((int)0xFF000000) | red << 16 | green << 8 | blue);

		public static implicit operator int(Color color) => color.argb;
	}

	public enum Format
	{
		Translucent = -3
	}
}
