/*
 * Simple window whose constructor loads its XAML content and whose close button closes it.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ShiftWork
{
    public partial class support : Window
    {
        public support() {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
