/*
 * Window that either adds a new user or sets a new password for an existing one, chosen by which
 * constructor is used. Save requires both password boxes to match. In add mode it rejects a
 * duplicate name, takes a new ID from Env.GetSequence and inserts the user. In change mode it
 * loads the user by ID, stores the hashed password and submits.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ShiftWork
{
    /// <summary>
    /// EditUser.xaml の相互作用ロジック
    /// </summary>
    public partial class EditUser : Window
    {
        private enum MODE
        {
            AddNew,
            ChangePassword
        }

        /// <summary>
        /// Set only by the constructors. OnLoad and btnSave_Click branch on it.
        /// </summary>
        private MODE mode;
        /// <summary>
        /// Used only in ChangePassword mode. It stays 0 in AddNew mode.
        /// </summary>
        private int ID;

        public EditUser()
        {
            InitializeComponent();
            mode = MODE.AddNew;
        }

        /// <summary>
        /// Expects a string whose first four characters are a numeric ID, then one separator
        /// character, then the name. For example, "0012 abc" gives ID 12 and the name "abc". A
        /// shorter string or a non-numeric prefix throws here.
        /// </summary>
        public EditUser( string user)
        {
            InitializeComponent();
            mode = MODE.ChangePassword;
            ID = int.Parse( user.Substring( 0, 4));
            txtUsername.Text = user.Substring( 5);
        }

        // Load
        private void OnLoad( object sender, RoutedEventArgs e)
        {
            // The name is locked in change mode because the update is matched by ID, not by name.
            if (mode == MODE.ChangePassword) txtUsername.IsReadOnly = true;
        }

        // Cancel ボタン
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // Save ボタン
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (passwordBox1.Password != passwordBox2.Password){
                MessageBox.Show( "入力されたパスワードが異なります。");
                return;
            }

            if (mode == MODE.AddNew) {
                // 入力された名前を使用しているユーザがいないかチェック
                Database DB = new Database(Env.DatabaseName);
                var usersquery = from u in DB.Users
                                 where u.Name == txtUsername.Text
                                 select u;

                // Names are compared exactly, so a name that differs only in spacing or case
                // counts as a different user.
                if (usersquery.Count() > 0)
                {
                    MessageBox.Show("すでに登録されているユーザと同じ名前です。");
                    return;
                }

                // The ID is taken only after the duplicate check passes, so a rejected name does
                // not use up a sequence value.
                int id = Env.GetSequence(Env.SEQUENCE.UserID);
                Users user = new Users();
                user.ID = id;
                user.Name = txtUsername.Text;
                user.Password = Env.MakePasswordHash(passwordBox1.Password);
                DB.Users.InsertOnSubmit(user);
                DB.SubmitChanges();
            }else{
                // ユーザ変更の場合、DBを更新する
                Database DB = new Database(Env.DatabaseName);
                var usersquery = from user in DB.Users
                                       where user.ID == ID
                                       select user;
                // First() throws if no user has this ID, for example if the user was removed after
                // the window opened.
                usersquery.First().Password = Env.MakePasswordHash(passwordBox1.Password);
                DB.SubmitChanges();
            }

            // The window closes only after a successful save. Every validation failure returns
            // earlier and keeps it open.
            Close();
        }
    }
}
