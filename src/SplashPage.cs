/*
 * Shows a centered splash image on a white page without a navigation bar. After the animation it
 * replaces the main page with a login page, or lets App.UpdateMainPage choose it when
 * App.LoginSuccess is set.
 */
using System;
using Xamarin.Forms;

namespace CalriNia
{
    public class SplashPage : ContentPage
    {
        Image splashImage;

        public SplashPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            var stack = new AbsoluteLayout();
            splashImage = new Image
            {
                Source = "SplashScreen.PNG",
                WidthRequest = App.ScreenWidth * 0.9,
                HeightRequest = App.ScreenHeight * 0.4,
            };
            AbsoluteLayout.SetLayoutFlags(splashImage, AbsoluteLayoutFlags.PositionProportional);
            // The 0.5, 0.5 proportional position centers the image, and AutoSize takes its size
            // from the requests above: 90 percent of App.ScreenWidth and 40 percent of
            // App.ScreenHeight.
            AbsoluteLayout.SetLayoutBounds(splashImage, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));


            stack.Children.Add(splashImage);
            this.BackgroundColor = Color.White;
            this.Content = stack;

        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // The image starts at scale 1, so this holds it unchanged for 2000 ms before the 500
            // ms fade.
            await splashImage.ScaleTo(1, 2000);
            await splashImage.FadeTo(0, 500);

            if (!App.LoginSuccess)
            {
                // Assigning MainPage replaces the whole page stack, so the splash cannot be
                // navigated back to.
                Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new LoginPage());
            }
            else
            {
                App.UpdateMainPage();
            }

        }
    }
}
