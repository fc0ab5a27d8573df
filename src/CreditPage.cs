/*
 * Builds a credits page that shows a fixed list of library entries, each made from a display name,
 * a text file name and a web address. The list control comes from the page's markup and is filled
 * once in the constructor, after a view model holding the page's navigation has been set as the
 * binding context.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalriNia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CreditPage : ContentPage
	{
		public CreditPage()
		{
			// This must run first: it creates lvLibraries from the markup, so assigning
			// ItemsSource before it would throw on a null field.
			InitializeComponent();

            // Bindings in the markup resolve against this object, and passing Navigation gives the
            // view model this page's navigation stack.
            BindingContext = new CreditPageViewModel(Navigation);

            // The 15 entries are ordered alphabetically by display name, ignoring case, and the
            // list view shows them in this order.
            var libraries = new List<Library>
            {
                new Library("Acr.Support", "AcrSupport.txt", "https://github.com/aritchie/support"                 ),
                new Library("Acr.UserDialogs", "AcrUserDialogs.txt", "https://github.com/aritchie/userdialogs"     ),
                new Library("AndHUD", "AndHUD.txt", "https://github.com/Redth/AndHUD"                               ),
                new Library("BTProgressHUD", "BTProgressHUD.txt", "https://github.com/nicwise/BTProgressHUD"        ),
                new Library("FluentValidation", "FluentValidation.txt", "https://github.com/JeremySkinner/fluentvalidation" ),
                new Library("OxyPlot", "OxyPlot.txt", "http://www.oxyplot.org/"                                     ),
                new Library("Plugin.BLE", "PluginBLE.txt", "https://github.com/xabre/xamarin-bluetooth-le"          ),
                new Library("Plugin.CurrentActivity", "PluginCurrentActivity.txt", "https://github.com/jamesmontemagno/Xamarin.Plugins" ),
                new Library("Plugin.Permissions", "PluginPermissions.txt", "https://github.com/jamesmontemagno/PermissionsPlugin" ),
                new Library("SkiaSharp", "SkiaSharp.txt", "https://github.com/mono/SkiaSharp"                       ),
                new Library("Splat", "Splat.txt", "https://github.com/reactiveui/splat"                             ),
                new Library("sqlite-net-pcl", "SqliteNetPcl.txt", "https://github.com/praeclarum/sqlite-net"        ),
                new Library("SQLitePCLRaw", "SqlitePclRaw.txt", "https://github.com/ericsink/SQLitePCL.raw"         ),
                new Library("Xam.Plugins.Notifier", "XamPluginsNotifier.txt", "https://github.com/edsnider/LocalNotificationsPlugin" ),
                new Library("Xam.Plugins.Settings", "XamPluginsSettings.txt", "https://github.com/jamesmontemagno/SettingsPlugin"    ),
            };

            // A plain List raises no change notifications, so entries added after this assignment
            // would not appear in the view.
            lvLibraries.ItemsSource = libraries;
        }
    }
}
