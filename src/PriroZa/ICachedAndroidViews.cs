/*
 * Stores and retrieves Android View instances keyed by an integer layouID.
 */
using Android.Views;

namespace PriroZa
{
    interface ICachedAndroidViews
    {
        void SetView(int layouID, View view);
        View GetView(int layouID);
    }
}
