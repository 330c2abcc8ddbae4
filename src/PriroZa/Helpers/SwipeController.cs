/*
 * ItemTouchHelper callback that lets rows swipe sideways but never be dragged, and hands each
 * swiped row to OnSwipedHandler.
 */
using System;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;

namespace PriroZa.Helpers
{
	/// <summary>
	/// Rows swipe left or right; the swiped row goes to OnSwipedHandler.
	/// </summary>
	class SwipeController : ItemTouchHelper.Callback
	{
		public Action<RecyclerView.ViewHolder> OnSwipedHandler;

		public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
		{
			// Drag flags of 0 turn dragging off; the swipe flags allow both directions.
			return MakeMovementFlags(0, ItemTouchHelper.Left | ItemTouchHelper.Right);
		}

		public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
		{
			return false;
		}

		public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
		{
			// Both directions go to the same handler; with none set, nothing is called.
			OnSwipedHandler?.Invoke(viewHolder);
		}
	}
}
