/*
 * Stores Android views in a dictionary keyed by an integer id; GetView returns null for an unknown
 * id, and SetView replaces any view already stored under that id.
 */
namespace PriroZa
{
	internal class CachedViews : ICachedAndroidViews
	{
		System.Collections.Generic.Dictionary<int, Android.Views.View> viewsById = new System.Collections.Generic.Dictionary<int, Android.Views.View>();

		public Android.Views.View GetView(int layouID)
		{
			if (viewsById.ContainsKey(layouID))
			{
				return viewsById[layouID];
			}
			return null;
		}

		public void SetView(int layouID, Android.Views.View view)
		{
			viewsById[layouID] = view;
		}
	}
}
