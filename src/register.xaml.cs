/*
 * Registers a serial key. The text is split on hyphens into four parts and passed to
 * Activation.DoActivate. On OK the full key is stored with Env.Register and the window closes;
 * every other listed result shows a message and leaves the window open. When the window loads and
 * Env reports an existing registration, the stored serial is shown read-only and registration is
 * disabled.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ShiftWork
{
    public partial class Register : Window
    {
        public Register() {
            InitializeComponent();
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            // A key with three hyphens gives four parts; any other count is rejected before
            // Activation is called.
            string[] keys = txtKey.Text.Split(new char[1] { '-' });

            if (keys.Length != 4)
            {
                MessageBox.Show("シリアル番号が間違っています。");
            }
            else
            {
                Activation.RESULT_CODE result = Activation.DoActivate(keys[0], keys[1], keys[2], keys[3]);

                if ( result == Activation.RESULT_CODE.OK )
                {
                    MessageBox.Show("アクティベーションが正常に終了しました。");
                    // The key is stored as typed, hyphens included.
                    Env.Register(txtKey.Text);
                    Close();
                    return;
                }

                // A result code not listed here shows no message, and the window stays open.
                switch ( result )
                {
                    case Activation.RESULT_CODE.TIMEOUT_ERROR:
                        MessageBox.Show("アクティベーションサーバと通信ができません。\n時間をおいて再度実行してください。");
                        break;
                    case Activation.RESULT_CODE.CHECKSUM_ERROR:
                    // A checksum failure and an invalid key show the same message.
                    case Activation.RESULT_CODE.INVALID_KEY:
                        MessageBox.Show("シリアル番号が間違っています。");
                        break;
                    case Activation.RESULT_CODE.MANYACTIVATE:
                        MessageBox.Show("アクティベーション回数が規定値を超えました。");
                        break;
                    case Activation.RESULT_CODE.ERROR:
                        MessageBox.Show("アクティベーション処理でエラーが発生しました。\n時間をおいて再実行してください。");
                        break;
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Locking the box and the button prevents a second activation of a key that is already
            // stored.
            if ( Env.IsRegisterd() )
            {
                lblTitile.Content = "シリアル番号登録済み";
                txtKey.Text = Env.GetSerial();
                txtKey.IsReadOnly = true;
                btnRegister.IsEnabled = false;
            }
        }
    }
}
