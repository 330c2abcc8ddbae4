/*
 * Static helpers for messages to the user: an OK dialog, a yes/no dialog, a snackbar that falls
 * back to a dialog on older Android versions, a single app notification and a full-screen image
 * popup that opens a link when tapped. The two nested listener classes wrap a C# Action as the
 * Java dialog listener interfaces the yes/no dialog needs.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Support.Design.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using PriroZa.Helpers;
using Java.Util;

namespace PriroZa
{
	class MessageManager
	{
		internal static void ShowAlert(Android.Content.Context ctx, string msg)
		{
			AlertDialog.Builder alert = new AlertDialog.Builder(ctx);
			alert.SetMessage(msg);
			alert.SetPositiveButton("OK", (senderAlert, args2) => { });
			Dialog dialog = alert.Create();
			dialog.Show();
		}

		internal static void ShowYesNoAlert(Context ctx, string msg, Action<bool> handler)
		{
			// Both buttons, dismiss and cancel all check this flag, so handler runs exactly once:
			// tapping Yes calls handler(true), and the dismiss that follows the tap is then
			// ignored, while any close without a button reports false.
			bool handled = false;
			AlertDialog.Builder builder = new AlertDialog.Builder(ctx)
				.SetMessage(msg)
				.SetPositiveButton(ctx.GetString(Resource.String.general_yes), (senderAlert, args2) =>
				{
					if (handled) return;
					handled = true;
					handler.Invoke(true);
				})
				.SetNegativeButton(ctx.GetString(Resource.String.general_no), (senderAlert, args2) =>
				{
					if (handled) return;
					handled = true;
					handler.Invoke(false);
				})
				.SetOnDismissListener(new OnDismissListener(() =>
				 {
					 if (handled) return;
					 handled = true;
					 handler.Invoke(false);
				 }))
				.SetOnCancelListener(new OnCancelListener(() =>
				{
					if (handled) return;
					handled = true;
					handler.Invoke(false);
				}));

			Dialog dialog = builder.Create();
			dialog.Show();
		}

		internal static void ShowMessage(Android.Content.Context ctx, string msg)
		{

			// API 22 and later show a snackbar anchored on the mainList view, so ctx must then be
			// an Activity whose layout holds that view; older versions get an OK dialog.
			if ((int)Android.OS.Build.VERSION.SdkInt >= 22)
			{
				var view = (ctx as Android.App.Activity)
										.FindViewById<View>(Resource.Id.mainList);

				var snackbar = Snackbar.Make(view, msg, Snackbar.LengthLong);
				snackbar.Show();
			}
			else
			{

				ShowAlert(ctx, msg);
			}
		}

		internal static void ShowNotification(Android.Content.Context ctx, string title, string text)
		{
			var intent = new Intent(ctx, typeof(MainActivity));

			// Tapping the notification opens MainActivity, and OneShot lets the pending intent be
			// used only once.
			var pendingIntent = PendingIntent.GetActivity(ctx, 0,
				intent, PendingIntentFlags.OneShot);

			var builder = new Notification.Builder(ctx)
										  .SetContentIntent(pendingIntent)
										  .SetContentTitle(title)
										  .SetContentText(text)
										  .SetSmallIcon(Resource.Drawable.ic_notification);
			// Public visibility can only be set on API 21 and later.
			if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
			{
				builder.SetVisibility(NotificationVisibility.Public);
			}

			var notification = builder.Build();

			var notificationManager = ctx.GetSystemService(Context.NotificationService) as NotificationManager;
			// A fixed id means each new notification replaces the previous one instead of
			// stacking.
			const int notificationId = 0;
			notificationManager.Notify(notificationId, notification);
		}

		internal static void CancelAllNotifications(Android.Content.Context ctx)
		{
			NotificationManager notificationManager = (NotificationManager)ctx.GetSystemService(Context.NotificationService);
			notificationManager.CancelAll();
		}

		internal static void ShowImageWindow(Android.Content.Context ctx, View parent, Bitmap image, string url)
		{
			var popView = (ctx as Android.App.Activity).LayoutInflater.Inflate(Resource.Layout.ImageView, null);
			ImageView imageView = popView.FindViewById<ImageView>(Resource.Id.image);
			imageView.SetImageBitmap(image);

			var screenSize = Screen.GetSize(ctx as Activity);

			// The popup fills the screen size from Screen.GetSize and gets a transparent
			// background.
			PopupWindow popup = new PopupWindow(popView, screenSize.Width, screenSize.Height, true);
			popup.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Transparent));

			imageView.Click += (object sender, EventArgs args) =>
			{
				Intent browserIntent = new Intent(Intent.ActionView);
				browserIntent.SetData(Android.Net.Uri.Parse(url));
				browserIntent.AddFlags(ActivityFlags.NewTask);
				// Chrome is tried first; if it is not installed, the package is cleared so any app
				// that handles the link can open it, and the popup is then dismissed.
				browserIntent.SetPackage("com.android.chrome");
				try
				{
					ctx.StartActivity(browserIntent);
				}
				catch (ActivityNotFoundException)
				{
					browserIntent.SetPackage(null);
					ctx.StartActivity(browserIntent);
				}
				popup.Dismiss();
			};


			popup.ShowAtLocation(parent, GravityFlags.Center, 0, 0);
		}


		private class OnDismissListener : Java.Lang.Object, IDialogInterfaceOnDismissListener
		{
			private Action action;

			public OnDismissListener(Action action)
			{
				this.action = action;
			}

			public void OnDismiss(IDialogInterface dialog)
			{
				action();
			}
		}

		private class OnCancelListener : Java.Lang.Object, IDialogInterfaceOnCancelListener
		{
			private Action action;

			public OnCancelListener(Action action)
			{
				this.action = action;
			}

			public void OnCancel(IDialogInterface dialog)
			{
				action();
			}
		}
	}

}
