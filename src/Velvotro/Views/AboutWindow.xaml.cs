/*
 * Shows a fixed-size about box: the constructor fills in the version and the icon count held by
 * Core, and the hyperlink handlers open pages through Icons8Core.NavigatePath, with the license link
 * picking its page by Icons8Core.LicenseIsFree.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Ioc;
using Velvotro.Interfaces;
using MahApps.Metro.Controls;
using Velvotro.Core;

namespace Velvotro.Views
{
    /// <summary>
    ///     Interaction logic for AboutWindow.xaml.
    /// </summary>
    public partial class AboutWindow : MetroWindow
    {
        public AboutWindow()
        {
            InitializeComponent();
            VersionTextBox.Text = Icons8Assembly.Version + " ";
            LastSyncTimeTextBox.Text = SimpleIoc.Default.GetInstance<IIconsService>().LastSyncDate.ToString();
            // Reads the count once when the window is built; it is not refreshed while the window
            // is open.
            TotalIconsTextBox.Text = Icons8Core.IconsCount.ToString();
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void WebSite_Click(object sender, RoutedEventArgs e)
        {
            Icons8Core.NavigatePath("https://www.iconshop.example/");
        }

        private void LicenseAgreement_Click(object sender, RoutedEventArgs e)
        {
            // Free licenses open the license page, and all others open the terms-and-conditions
            // page.
            if (Icons8Core.LicenseIsFree)
                Icons8Core.NavigatePath("https://www.iconshop.example/license/");
            else
                Icons8Core.NavigatePath("https://www.iconshop.example/terms-and-conditions/");
        }
    }
}
