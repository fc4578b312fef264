/*
 * Animates a window's height between 260 and 60 over 150 milliseconds, either shrinking it (hide)
 * or growing it back (show). Both methods first ask Utils.GetButtonThatHidesWindow for the active
 * form's toggle button and disable it while the animation runs. When the animation completes, they
 * re-enable the button and relabel it for the next action. Both heights are static fields shared
 * by the two methods, so hiding and showing always move between the same two sizes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ConConnect.Services
{
	public static class Animations
	{
		private static double minimizedHeight = 60;
		private static double originalHeight = 260;
		public static void HideFormAnimation(Router router, Window window, DependencyProperty heightProperty)
		{
			Button actionButton = Utils.GetButtonThatHidesWindow(router, window);
			actionButton.IsEnabled = false;
			DoubleAnimation animation = new DoubleAnimation();
			// Starting from the fixed full height rather than the current one means a hide always
			// plays the full 260 to 60 range, even if the window is already partly shrunk.
			animation.From = originalHeight;
			animation.To = minimizedHeight;
			animation.Duration = TimeSpan.FromMilliseconds(150);
			// The relabel runs in the completion handler, so the button shows its old text and
			// stays disabled until the 150 ms have passed.
			animation.Completed += (s, e) =>
			{
				actionButton.IsEnabled = true;
				// activeForm is read when the animation finishes, not when it starts. Search forms
				// get search text and any other form gets call text.
				if (router.activeForm is ScreenPopWindow || router.activeForm is Windows.ManualSearchWindow)
				{
					actionButton.Content = UIStrings.SearchButton;
					return;
				}
				
				actionButton.Content = UIStrings.CallButton;
			};

			// With WPF's default fill behaviour the animated value stays at the final height after
			// completion and overrides later local sets of the property.
			window.BeginAnimation(heightProperty, animation);
        }

		public static void ShowFormAnimation(Router router, Window window, DependencyProperty heightProperty)
		{
			Button actionButton = Utils.GetButtonThatHidesWindow(router, window);
			actionButton.IsEnabled = false;
			DoubleAnimation animation = new DoubleAnimation();
			animation.From = minimizedHeight;
			animation.To = originalHeight;
			animation.Duration = TimeSpan.FromMilliseconds(150);
			animation.Completed += (s, e) =>
			{
				actionButton.IsEnabled = true;
				actionButton.Content = UIStrings.HideButton;
			};

			window.BeginAnimation(heightProperty, animation);

		}
	}
}
