/*
 * Lists, adds and removes holiday and event dates one year at a time. UpdateList parses the year
 * box, fetches that year's entries from Env.GetHolidayByYear, keeps them in holidays and shows one
 * line for each. Add and delete go through Env and then call UpdateList, so the list box and
 * holidays stay in step.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace ShiftWork
{
    /// <summary>
    /// SetupHoliday.xaml の相互作用ロジック（休日とイベントの登録）
    /// </summary>
    public partial class SetupHoliday : Window
    {
        /// <summary>
        /// Kept in the same order as lbHoliday's items, so a list box index picks the matching
        /// Holiday in btnDelete_Click; it is replaced on every successful UpdateList.
        /// </summary>
        private List<Holiday> holidays;

        public SetupHoliday()
        {
            InitializeComponent();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            txtYear.Text = DateTime.Today.Year.ToString();
            UpdateList();
        }

        private void btnShow_Click(object sender, RoutedEventArgs e)
        {
            UpdateList();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (dpDate.SelectedDate == null || txtDesc.Text == "")
            {
                MessageBox.Show("日付と名称を入力してください。");
                return;
            }
            // 同じ日の休日（イベント）がすでにあれば名称を変更する
            Env.SaveHoliday(new Holiday() { Date = dpDate.SelectedDate.Value.Date, Desc = txtDesc.Text, Event = cbEvent.IsChecked == true });
            // The year box switches to the added date's year, so the refreshed list shows the new
            // entry.
            txtYear.Text = dpDate.SelectedDate.Value.Year.ToString();
            UpdateList();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (lbHoliday.SelectedIndex < 0)
            {
                MessageBox.Show("休日を選択してください。");
                return;
            }
            Env.RemoveHoliday(holidays[lbHoliday.SelectedIndex]);
            UpdateList();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void UpdateList()
        {
            int year;
            // With an unreadable year the old list and holidays stay as they were, so a delete
            // still acts on the entries shown.
            if (!int.TryParse(txtYear.Text, out year))
            {
                MessageBox.Show("年は数字で入力してください。");
                return;
            }
            holidays = Env.GetHolidayByYear(year);
            lbHoliday.Items.Clear();
            foreach (Holiday h in holidays)
            {
                // Each line is the date as yyyy/MM/dd and a space, then the event marker for
                // events only, then the description.
                lbHoliday.Items.Add(h.Date.ToString("yyyy/MM/dd ") + (h.Event ? "［イベント］" : "") + h.Desc);
            }
        }
    }
}
