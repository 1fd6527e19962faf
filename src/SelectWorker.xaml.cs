/*
 * Lists every worker as a check box whose tick is the worker's enable flag. Each click writes that
 * one worker back through WorkerMgr.UpdateWorker at once, so the dialog has no separate save step
 * and the close button only closes it.
 */
using System.Windows;
using System.Windows.Controls;

namespace ShiftWork
{
    /// <summary>
    /// SelectWorker.xaml の相互作用ロジック
    /// </summary>
    public partial class SelectWorker : Window
    {
        public SelectWorker()
        {
            InitializeComponent();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // 退職した従業員も含めてすべて表示する
            WorkerMgr.LoadWorkers();
            foreach (Worker w in WorkerMgr.GetWorkers())
            {
                CheckBox cb = new CheckBox();
                // The ID is right-aligned to six characters so names line up; ID 42 gives four
                // spaces, "42", a space, then the name.
                cb.Content = w.id.ToString().PadLeft(6) + " " + w.name;
                cb.IsChecked = w.enable;
                cb.Tag = w;
                cb.Click += cbWorker_Click;
                lbWorker.Items.Add(cb);
            }
        }

        private void cbWorker_Click(object sender, RoutedEventArgs e)
        {
            // 在籍に戻すと順番の最後に、退職にすると順番を詰める（WorkerMgr.UpdateWorker）
            CheckBox cb = (CheckBox)sender;
            // Tag holds the Worker object that OnLoad attached, so the change is made on that same
            // instance.
            Worker worker = (Worker)cb.Tag;
            worker.enable = cb.IsChecked == true;
            WorkerMgr.UpdateWorker(worker);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
