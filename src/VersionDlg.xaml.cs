/*
 * Shows the main window's title as the product name and the running assembly's version number, and
 * closes on its button.
 */
using System.Reflection;
using System.Windows;

namespace ShiftWork
{
    /// <summary>
    /// VersionDlg.xaml の相互作用ロジック
    /// </summary>
    public partial class VersionDlg : Window
    {
        public VersionDlg()
        {
            InitializeComponent();
            lblProduct.Content = Application.Current.MainWindow.Title;
            lblVersion.Content = "バージョン " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
