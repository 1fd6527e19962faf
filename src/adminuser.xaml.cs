/*
 * Shows the admin users from the database's Users table and lets the user add one, change a
 * password or delete one through EditUser dialogs. Every refresh and count opens a new Database on
 * Env.DatabaseName and queries it again, so the list always reflects the stored rows. Both the
 * close button and the Closing event keep the window open while the table is empty, and deleting
 * is refused while only one user is listed.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

namespace ShiftWork
{
    public partial class AdminUser : Window
    {

        public AdminUser()
        {
            InitializeComponent();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            UpdateListBox();
        }

        private void btnAddUser_Click(object sender, RoutedEventArgs e)
        {
            EditUser edit = new EditUser();
            edit.ShowDialog();
            // Rebuild the list because the dialog may have inserted a new user.
            UpdateListBox();
        }

        private void btnChangePassword_Click(object sender, RoutedEventArgs e)
        {
            if (lbUsers.SelectedItem != null)
            {
                EditUser edit = new EditUser(lbUsers.SelectedItem.ToString());
                edit.ShowDialog();
            }
        }

        private void btnDeleteUser_Click(object sender, RoutedEventArgs e)
        {
            if (lbUsers.SelectedItem != null)
            {
                // The list holds every row, so a count of one means deleting would leave no admin
                // user.
                if (lbUsers.Items.Count == 1)
                {
                    MessageBox.Show("少なくとも一人は管理ユーザが必要です");
                    return;
                }

                if (MessageBox.Show("ユーザ：" + lbUsers.SelectedItem.ToString() + "を削除しますか？", "選択", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Database db = new Database(Env.DatabaseName);
                    // The ID is read back from the first four characters written by UpdateListBox,
                    // e.g. "0007 name" gives 7.
                    int searchID = int.Parse(lbUsers.SelectedItem.ToString().Substring(0, 4));
                    var users = from user in db.Users where user.ID == searchID select user;
                    db.Users.DeleteOnSubmit(users.First());
                    db.SubmitChanges();
                    UpdateListBox();
                }
            }
            else
            {
                MessageBox.Show("ユーザが選択されていません。");
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (GetAdminUserCount() == 0)
            {
                MessageBox.Show("少なくとも一人は管理ユーザが必要です。\n管理ユーザを登録してください。");
                return;
            }

            Close();
        }

        private void UpdateListBox()
        {
            Database db = new Database(Env.DatabaseName);
            var users = from user in db.Users select user;

            lbUsers.Items.Clear();
            foreach (var user in users)
            {
                // The custom format "0000 " pads the ID to four digits and adds a space, so ID 7
                // becomes "0007 ".
                lbUsers.Items.Add(user.ID.ToString("0000 ") + user.Name);
            }
        }

        public int GetAdminUserCount()
        {
            Database db = new Database(Env.DatabaseName);
            var users = from user in db.Users select user;

            return users.Count();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Setting Cancel stops the window from closing, including when Close() is called from
            // btnClose_Click.
            if ( GetAdminUserCount() == 0 )
            {
                MessageBox.Show("少なくとも一人は管理ユーザが必要です。\n管理ユーザを登録してください。");
                e.Cancel = true;
                return;
            }

            e.Cancel = false;
        }
    }
}
