using System;
using Xamarin.Forms;

namespace CalriNia
{
    /// <summary>
    /// The menu as master and the measurement page as the first detail; a menu entry replaces the
    /// detail with its page.
    /// </summary>
    public class MainPage : MasterDetailPage
    {
        private readonly MasterPage masterPage;

        public MainPage()
        {
            masterPage = new MasterPage();
            Master = masterPage;
            Detail = new NavigationPage(new MeasurementPage());

            masterPage.ListView.ItemSelected += OnItemSelected;
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is MasterPageItem item)
            {
                Detail = new NavigationPage((Page)Activator.CreateInstance(item.TargetType));
                masterPage.ListView.SelectedItem = null;
                IsPresented = false;
            }
        }
    }
}
