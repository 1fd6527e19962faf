/*
 * Menu window whose buttons each open one settings window with ShowDialog, so the menu waits until
 * that window closes before it takes further clicks; its own close button ends the menu.
 */
using System.Windows;

namespace ShiftWork
{
    /// <summary>
    /// SetupMenu.xaml の相互作用ロジック
    /// </summary>
    public partial class SetupMenu : Window
    {
        public SetupMenu()
        {
            InitializeComponent();
        }

        private void btnAdminUser_Click(object sender, RoutedEventArgs e)
        {
            AdminUser au = new AdminUser();
            au.ShowDialog();
        }

        private void btnAdminWorker_Click(object sender, RoutedEventArgs e)
        {
            AdminWorker aw = new AdminWorker();
            aw.ShowDialog();
        }

        private void btnSetupEnv_Click(object sender, RoutedEventArgs e)
        {
            SetupEnv se = new SetupEnv();
            se.ShowDialog();
        }

        private void btnHoliday_Click(object sender, RoutedEventArgs e)
        {
            SetupHoliday sh = new SetupHoliday();
            sh.ShowDialog();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
