/*
 * Wraps a floating action button that starts hidden and becomes visible only when Update gets a
 * URL that parses as a valid YouTube or VK video link. A click awaits the async callback given to
 * the constructor.
 */
using Android.Content;
using Android.Support.Design.Widget;
using Android.Views;
using System;
using System.Threading.Tasks;

namespace PriroZa
{
	internal class FabButton
	{
		FloatingActionButton fab;
		Func<Task> onClick;

		public FabButton(FloatingActionButton fab, Func<Task> onClick)
		{
			this.fab = fab;
			this.fab.Visibility = ViewStates.Gone;
			this.onClick = onClick;

			this.fab.Click += Fab_Click;
		}

		private async void Fab_Click(object sender, EventArgs e)
		{
			await onClick();
		}

		/// <summary>
		/// Returns whether the button is now visible; YouTube parsing is tried before VK.
		/// </summary>
		public bool Update(string url)
		{
			var youtubeUrl = new YoutubeVideoURL(url);
			if (youtubeUrl.Valid)
			{
				fab.Visibility = ViewStates.Visible;
				return true;
			}

			var vkUrl = new VKVideoURL(url);
			if (vkUrl.Valid)
			{
				fab.Visibility = ViewStates.Visible;
				return true;
			}

			fab.Visibility = ViewStates.Gone;
			return false;
		}

		internal void Hide()
		{
			fab.Visibility = ViewStates.Gone;
		}

		internal void Show()
		{
			fab.Visibility = ViewStates.Visible;
		}
	}
}
