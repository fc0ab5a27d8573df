/*
 * Builds a tabbed page with one tab per health parameter (VT, SDNN, PWV), filling each entry from
 * localized resource strings. The parameter list is assigned as the page's item source, which
 * produces the tabs. On iOS, the tabs then get their icon replaced.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalriNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParameterPage : TabbedPage
    {
        public ParameterPage()
        {
            // Loads the page's XAML markup first, so the items assigned below are applied to the
            // page it defines.
            InitializeComponent();
            // Each entry takes long and short names, a description, two ImageInfo values (key,
            // source, caption), the shared how-to-improve heading and that parameter's own advice
            // text.
            List<HealthParameterInfo> parameters = new List<HealthParameterInfo>();
            parameters.Add(new HealthParameterInfo(
                AppResources.Param_VT_Name_Long, AppResources.Param_VT_Name_Short, AppResources.Param_VT_Description,
                new ImageInfo("vt1", AppResources.Param_VT_Source1, AppResources.Param_VT_Description1),
                new ImageInfo("vt2", AppResources.Param_VT_Source2, AppResources.Param_VT_Description2),
                AppResources.Param_HowToImprove, AppResources.Param_VT_Improve));
            parameters.Add(new HealthParameterInfo(
                AppResources.Param_SDNN_Name_Long, AppResources.Param_SDNN_Name_Short, AppResources.Param_SDNN_Description,
                new ImageInfo("sdnn1", AppResources.Param_SDNN_Source1, AppResources.Param_SDNN_Description1),
                new ImageInfo("sdnn2", AppResources.Param_SDNN_Source2, AppResources.Param_SDNN_Description2),
                AppResources.Param_HowToImprove, AppResources.Param_SDNN_Improve));

            parameters.Add(new HealthParameterInfo(
                AppResources.Param_PWV_Name_Long, AppResources.Param_PWV_Name_Short, AppResources.Param_PWV_Description,
                new ImageInfo("pwv1", AppResources.Param_PWV_Source1, AppResources.Param_PWV_Description1),
                new ImageInfo("pwv2", AppResources.Param_PWV_Source2, AppResources.Param_PWV_Description2),
                AppResources.Param_HowToImprove, AppResources.Param_PWV_Improve));

            // On a TabbedPage, assigning ItemsSource creates one child page per entry in list
            // order, so three tabs here.
            ItemsSource = parameters;
            if(Device.RuntimePlatform == Device.iOS)
            {
                // This loop has to follow the ItemsSource assignment, because Children holds the
                // generated tabs only after it.
                foreach (var page in Children)
                {
                    page.Icon = (FileImageSource)"ic_info_outline_black_24dp"; //On iOS, we have to use a black icon without background circle 
                }
            }
               
        }
    }
}
