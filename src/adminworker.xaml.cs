/*
 * Lists workers from WorkerMgr and lets the user add, edit, remove and reorder them. Each entry is
 * the ID left-padded with spaces to six characters, a space and the name, and every handler gets
 * the ID back by converting the first six characters. Workers whose enable flag is false are
 * skipped when the list is built, so removing a worker only clears that flag and saves it. After
 * each dialog or change, UpdateList reloads the workers and rebuilds the list.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ShiftWork
{
    public partial class AdminWorker : Window
    {

        public AdminWorker()
        {
            InitializeComponent();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            UpdateList();
        }

        private void btnEnd_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            // An ID of 0 puts EditWorker into new-worker mode.
            EditWorker edit = new EditWorker(0);
            edit.ShowDialog();

            UpdateList();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            String selectedItem = (string)lbWorker.SelectedItem;

            if (selectedItem != null) {
                // Convert.ToInt32 allows leading spaces, so a padded "    42" becomes 42.
                EditWorker edit = new EditWorker(Convert.ToInt32(selectedItem.Substring(0, 6)));
                edit.ShowDialog();

                UpdateList();
            }else{
                MessageBox.Show("従業員を選択してください。");
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            String selectedItem = (string)lbWorker.SelectedItem;

            if ( selectedItem != null )
            {
                // The worker is fetched before the confirmation so that the same object can be
                // changed and saved if the user agrees.
                Worker worker = WorkerMgr.GetWorkerById(Convert.ToInt32(selectedItem.Substring(0, 6)));
                
                if (MessageBox.Show(selectedItem+"を削除してよろしいですか？", "確認",
                                 MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Clearing the flag keeps the record in WorkerMgr, and UpdateList then hides
                    // it.
                    worker.enable = false;
                    WorkerMgr.UpdateWorker(worker);
                    UpdateList();
                }
            }
            else
            {
                MessageBox.Show("従業員を選択してください。");
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Workers may change inside SelectWorker, so the list is rebuilt after it closes.
            SelectWorker sel = new SelectWorker();
            sel.ShowDialog();
            UpdateList();
        }

        private void UpdateList()
        {
            // The workers are reloaded through WorkerMgr.LoadWorkers before they are read, so
            // edits saved by the dialogs appear.
            WorkerMgr.LoadWorkers();
            List<Worker> workers = WorkerMgr.GetWorkers();
            lbWorker.Items.Clear();

            foreach (Worker w in workers)
            {
                if (w.enable == false)
                    continue;

                // PadLeft(6) pads with spaces, e.g. ID 42 gives "    42 name", which keeps the ID
                // in the first six characters.
                lbWorker.Items.Add(w.id.ToString().PadLeft(6) + " " + w.name);
            }
        }

        private void lbWorker_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            String selectedItem = (string)lbWorker.SelectedItem;

            if (selectedItem != null)
            {
                EditWorker edit = new EditWorker(Convert.ToInt32(selectedItem.Substring(0, 6)));
                edit.ShowDialog();

                UpdateList();
            }
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            String str = (string)lbWorker.SelectedItem;
            int index = lbWorker.SelectedIndex;

            // The first entry cannot move up, and with no selection there is no ID to move.
            if (str == null || index == 0)
                return;

            WorkerMgr.OrderDecrement(Convert.ToInt32(str.Substring(0, 6)));
            UpdateList();
            // Rebuilding the list clears the selection, so it is set again at the worker's new
            // position.
            lbWorker.SelectedIndex = index - 1;
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            String str = (string)lbWorker.SelectedItem;
            int index = lbWorker.SelectedIndex;

            // The last entry cannot move down.
            if (str == null || index == lbWorker.Items.Count - 1)
                return;

            WorkerMgr.OrderIncrement(Convert.ToInt32(str.Substring(0, 6)));
            UpdateList();
            lbWorker.SelectedIndex = index + 1;
        }
    }
}
