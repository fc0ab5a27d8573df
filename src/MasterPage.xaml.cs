/*
 * Builds the navigation menu page. The constructor fills the XAML-defined list view with eight
 * entries, each pairing a localized title, an icon file name and a page type. The list view is
 * exposed through a public property.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalriNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPage : ContentPage
    {
        /// <summary>
        /// Returns the field generated from the XAML markup, so callers get the same instance whose
        /// items the constructor sets.
        /// </summary>
        public ListView ListView { get { return listView; } }

        public MasterPage()
        {
            // Must run before the list is bound, because it creates listView; binding earlier
            // would hit a null field.
            InitializeComponent();

            // The order of the additions below is the order the menu shows its entries.
            var masterPageItems = new List<MasterPageItem>();
            // TargetType holds the page class for the entry, and the title comes from AppResources
            // so it follows the localized text.
            masterPageItems.Add(new MasterPageItem
            {
                Title = AppResources.Title_DevicesPage,
                IconSource = "ic_developer_board_black_24dp.png",
                TargetType = typeof(DevicesPage)
            });
            masterPageItems.Add(new MasterPageItem
            {
                Title = AppResources.Title_UsersPage,
                IconSource = "ic_person_black_24dp.png",
                TargetType = typeof(UsersPage)
            });
            masterPageItems.Add(new MasterPageItem
            {
                Title = AppResources.Title_CalibrationPage,
                IconSource = "ic_border_inner_black_24dp.png",
                TargetType = typeof(CalibrationPage)
            });
            masterPageItems.Add(new MasterPageItem
            {
                Title = AppResources.Title_MeasurementPage,
                IconSource = "ic_assessment_black_24dp.png",
                TargetType = typeof(MeasurementPage)
            });
            masterPageItems.Add(new MasterPageItem
            {
                Title = AppResources.Title_HistoryPage,
                IconSource = "ic_history_black_24dp.png",
                TargetType = typeof(HistoryPage)
            });
            masterPageItems.Add(new MasterPageItem
            {
                Title = AppResources.Title_SettingsPage,
                IconSource = "ic_settings_black_24dp.png",
                TargetType = typeof(SettingsPage)
            });
            masterPageItems.Add(new MasterPageItem
            {
                Title = AppResources.Title_ParameterPage,
                IconSource = "ic_favorite_border_black_24dp.png",
                TargetType = typeof(ParameterPage)
            });
            masterPageItems.Add(new MasterPageItem
            {
                Title = AppResources.Title_AboutPage,
                IconSource = "ic_info_outline_black_24dp.png",
                TargetType = typeof(AboutPage)
            });

            // A plain List gives no change notifications, so items added after this assignment
            // would not appear in the view.
            listView.ItemsSource = masterPageItems;
        }
    }
}
