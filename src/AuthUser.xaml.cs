/*
 * Login dialog that finds a user by the typed name in the database, checks the entered password
 * against the stored value and records success in a flag. The dialog closes after any login
 * attempt, so the caller reads the result through IsAuthorized once the window is gone.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ShiftWork
{
    /// <summary>
    /// AuthUser.xaml の相互作用ロジック
    /// </summary>
    public partial class AuthUser : Window
    {
        /// <summary>
        /// Set to true only after a successful password check; cancel leaves it false.
        /// </summary>
        private bool Authorized;

        public AuthUser()
        {
            InitializeComponent();

            Authorized = false;
        }

        public bool IsAuthorized() { return Authorized; }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            Database d = new Database(Env.DatabaseName);
            var users = from user in d.Users where user.Name == txtUser.Text select user;
            if (users.Count() > 0)
            {
                if (Env.CheckPassword(users.First().Password, passwordBox.Password))
                {
                    Authorized = true;
                    // 以前のデータベースに平文で残っているパスワードはハッシュにして保存し直す
                    if (users.First().Password == passwordBox.Password)
                    {
                        users.First().Password = Env.MakePasswordHash(passwordBox.Password);
                        // Saves the rehashed password on the same context that loaded the user.
                        d.SubmitChanges();
                    }
                }
            }
            if (!Authorized)
            {
                MessageBox.Show("ログインに失敗しました。");
            }
            // Closes after both success and failure, so a failed attempt needs a new dialog.
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
