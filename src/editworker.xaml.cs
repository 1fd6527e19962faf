/*
 * Dialog for creating a worker (ID 0) or editing an existing one. The constructor fills the colour
 * combo with one 120×20 rectangle per brush from Env.GetColorList, so the selected index is what
 * gets stored as colorid. In edit mode it loads the worker's fields and locks the ID box. On
 * submit it checks that the numeric fields parse, builds a new Worker from the form and the chosen
 * image path, and then either updates the worker or adds it after a duplicate-ID check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Win32;

namespace ShiftWork
{
    public partial class EditWorker : Window
    {
        private enum EDIT_MODE { NEW, EDIT };
        private EDIT_MODE mode;
        /// <summary>
        /// Stays null until an existing picture is loaded or a new one is chosen, and is saved as
        /// the worker's image path.
        /// </summary>
        private string imagePath = null;

        public EditWorker(int id)
        {
            InitializeComponent();

            List<SolidColorBrush> colors = Env.GetColorList();

            foreach ( SolidColorBrush col in colors )
            {
                Rectangle rect = new Rectangle();
                rect.Fill = col;
                rect.Width = 120;
                rect.Height = 20;

                comboColor.Items.Add(rect);
            }

            if (id != 0)
            {
                mode = EDIT_MODE.EDIT;
                // The ID is shown left-padded to six characters; Int32.TryParse on submit accepts
                // the leading spaces.
                txtID.Text = id.ToString().PadLeft(6);
                txtID.IsEnabled = false;

                Worker worker = WorkerMgr.GetWorkerById(id);
                if (worker != null)
                {
                    txtName.Text = worker.name;
                    txtAge.Text = worker.age.ToString();
                    txtJikyu.Text = worker.jikyu.ToString();
                    // colorid is an index into the order of Env.GetColorList.
                    comboColor.SelectedIndex = worker.colorid;

                    // The picture is shown only if the stored file still exists; otherwise
                    // imagePath stays null, and saving then stores no path.
                    if ( worker.imagepath != null )
                        if ( File.Exists(worker.imagepath) ) {
                            imagePicture.Source = new BitmapImage(new Uri(worker.imagepath));
                            imagePath = worker.imagepath;
                        }
                }
                else
                {
                    MessageBox.Show("EditWorker:SetWorker:従業員が見つかりません("+id.ToString());
                }
            }
            else
            {
                mode = EDIT_MODE.NEW;
                comboColor.SelectedIndex = 0;
            }

            txtAge.Text = "20";
        }

        private void txtID_LostFocus(object sender, RoutedEventArgs e)
        {
            int num;
            bool isNum = Int32.TryParse(txtID.Text,out num);

            // Accepts 1 to 999999; an empty box is left alone with no message.
            if (!isNum || num  >= 1000000 || num <= 0)
            {
                // Clearing the text after the warning stops the message from repeating on an
                // already empty box.
                if (txtID.Text != "")
                {
                    MessageBox.Show("従業員番号は６桁までの数字を入力してください。");
                    txtID.Text = "";
                }
            }
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            Worker worker = new Worker();
            int num;

            bool isNum = Int32.TryParse(txtID.Text, out num);

            if (!isNum)
            {
                MessageBox.Show("従業員番号は６桁までの数字を入力してください。");
                return;
            }
            // num is reused for each field, so each value is stored as soon as it parses.
            worker.id = num;

            isNum = Int32.TryParse(txtAge.Text, out num);

            if ( !isNum ) {
                MessageBox.Show("年齢は数字を入力してください。");
                return;
            }
            worker.age = num;

            isNum = Int32.TryParse(txtJikyu.Text, out num);

            if ( !isNum )
            {
                MessageBox.Show("時給は数字で入力してください。");
                return;
            }
            worker.name = txtName.Text;
            worker.jikyu = num;
            worker.colorid = comboColor.SelectedIndex;
            worker.enable = true;
            worker.imagepath = imagePath;

            // In edit mode the stored worker is replaced by this newly built object, whose enable
            // flag is true.
            if (mode == EDIT_MODE.EDIT)
            {
                WorkerMgr.UpdateWorker(worker);
            }
            else
            {
                // A new worker's ID must not match any worker that WorkerMgr can find.
                Worker tmp_worker = WorkerMgr.GetWorkerById(worker.id); 

                if ( tmp_worker != null )
                {
                    MessageBox.Show("従業員番号が重複しています。");
                    return;
                }
                WorkerMgr.AddNewWorker(worker);
            }
            Close();
        }

        private void imagePicture_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Image File(*.jpg)|*.jpg";
            // ShowDialog returns a nullable bool, and the cast reads it as true or false.
            if ((bool)dialog.ShowDialog())
            {
                imagePicture.Source = new BitmapImage(new Uri(dialog.FileName));
                imagePath = dialog.FileName;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
