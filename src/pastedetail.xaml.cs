/*
 * Dialog that collects options for a paste action. The caller can set the title with SetTitleMsg
 * and shows the dialog. The paste button sets DialogResult to true and the cancel button sets it
 * to false. The caller then reads the chosen period and the checkbox states through the getters.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ShiftWork
{
    public partial class PasteDetail : Window
    {
        /// <summary>
        /// Periods of one to four weeks, in the same order as the combo entries.
        /// </summary>
        public enum Kikan { OneWeek, TwoWeeks, ThreeWeeks, FourWeeks }

        public PasteDetail() {
            InitializeComponent();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // The order of these entries must match the index cases in GetKikan.
            comboKikan.Items.Add("１週間");
            comboKikan.Items.Add("２週間");
            comboKikan.Items.Add("３週間");
            comboKikan.Items.Add("４週間");
            comboKikan.SelectedIndex = 0;
        }

        public void SetTitleMsg(string msg)
        {
            lblTitle.Content = msg;
        }

        public Kikan GetKikan()
        {
            Kikan ki = Kikan.OneWeek;
            // An index outside 0 to 3, such as -1 when nothing is selected, keeps the OneWeek
            // default.
            switch ( comboKikan.SelectedIndex ) {
                case 0:
                    ki = Kikan.OneWeek;
                    break;
                case 1:
                    ki = Kikan.TwoWeeks;
                    break;
                case 2:
                    ki = Kikan.ThreeWeeks;
                    break;
                case 3:
                    ki = Kikan.FourWeeks;
                    break;
            }
            return ki;
        }

        public bool IsCopyWorker()
        {
            // The cast requires the checkbox to hold true or false, not null; the same holds for
            // each weekday getter below.
            return (bool)cbWorker.IsChecked;
        }

        public bool IsMonday()
        {
            return (bool)cbMonday.IsChecked;
        }

        public bool IsTuesday()
        {
            return (bool)cbTuesday.IsChecked;
        }

        public bool IsWednesday()
        {
            return (bool)cbWednesday.IsChecked;
        }

        public bool IsThursday()
        {
            return (bool)cbThursday.IsChecked;
        }
        public bool IsFriday()
        {
            return (bool)cbFriday.IsChecked;
        }

        public bool IsSaturday()
        {
            return (bool)cbSaturday.IsChecked;
        }

        public bool IsSunday()
        {
            return (bool)cbSunday.IsChecked;
        }


        private void btnPaste_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

    }
}
