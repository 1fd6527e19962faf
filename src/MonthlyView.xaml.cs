/*
 * Shows shift costs for one monthly period, split into weeks. OnLoad fills the combo with period
 * start dates spanning the stored shifts and selects the first one. The selection handler then
 * sums Shifts.Cost into four 7-day weeks plus a remainder week and shows the total.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ShiftWork
{
    /// <summary>
    /// MonthlyView.xaml の相互作用ロジック
    /// </summary>
    public partial class MonthlyView : Window
    {
        public MonthlyView()
        {
            InitializeComponent();
        }

        // 終了ボタン
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // 月が選択された
        private void comboMonth_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection raises this event with no item, so there is nothing to total.
            if (comboMonth.SelectedItem == null) return;

            // テーブルから集計する
            Database DB = new Database(Env.DatabaseName);
            // Combo items are written by OnLoad in "yyyy/MM/dd" form, so midnight is appended to
            // make them parse exactly.
            DateTime startdate = DateTime.ParseExact(comboMonth.SelectedItem.ToString() + " 00:00:00", "yyyy/MM/dd HH:mm:ss", null);
            // enddate is the last day before the same day number in the next month. A start on the
            // 15th ends on the 14th of the next month.
            DateTime enddate = startdate.AddMonths(1).AddDays(-1);

            int monthlytotal = 0;
            // The four weeks cover days 0–27 after startdate. Each query uses a half-open range,
            // so a shift on day 7 counts only in week two.
            for (int i = 0; i < 4; i++)
            {
                int weekly = 0;

                var shiftsquery = from s in DB.Shifts
                                  where s.Date >= startdate.AddDays(i * 7) && s.Date < startdate.AddDays(7 + i * 7)
                                  orderby s.Date
                                  select s;
                foreach (var s in shiftsquery)
                {
                    weekly += s.Cost;
                }

                switch (i)
                {
                    case 0:
                        txtWeek1st.Text = weekly.ToString("#,##0");
                        // Each label ends on day 6 of its week, the last day the exclusive upper
                        // bound still includes.
                        lblWeek1st.Content = "第一週：" + startdate.AddDays(i * 7).ToString("MM/dd") + " - " + startdate.AddDays(6 + i * 7).ToString("MM/dd");
                        break;
                    case 1:
                        txtWeek2nd.Text = weekly.ToString("#,##0");
                        lblWeek2nd.Content = "第二週：" + startdate.AddDays(i * 7).ToString("MM/dd") + " - " + startdate.AddDays(6 + i * 7).ToString("MM/dd");
                        break;
                    case 2:
                        txtWeek3rd.Text = weekly.ToString("#,##0");
                        lblWeek3rd.Content = "第三週：" + startdate.AddDays(i * 7).ToString("MM/dd") + " - " + startdate.AddDays(6 + i * 7).ToString("MM/dd");
                        break;
                    case 3:
                        txtWeek4th.Text = weekly.ToString("#,##0");
                        lblWeek4th.Content = "第四週：" + startdate.AddDays(i * 7).ToString("MM/dd") + " - " + startdate.AddDays(6 + i * 7).ToString("MM/dd");
                        break;
                }
                monthlytotal += weekly;
            }

            // Period lengths of 29 to 31 days leave days from day 28 through enddate, which become
            // week five, with enddate included. A 28-day period makes enddate equal startdate +
            // 27, so week five is blanked instead.
            if (enddate >= startdate.AddDays(28))
            {
                int weekly = 0;
                var shiftsquery = from s in DB.Shifts
                                  where s.Date >= startdate.AddDays(28) && s.Date <= enddate
                                  orderby s.Date
                                  select s;
                foreach (var s in shiftsquery)
                {
                    weekly += s.Cost;
                }
                txtWeek5th.Text = weekly.ToString("#,##0");
                lblWeek5th.Content = "第五週：" + startdate.AddDays(28).ToString("MM/dd") + " - " + enddate.ToString("MM/dd");
                monthlytotal += weekly;
            }
            else
            {
                // Week five is cleared here because an earlier month choice may have filled it.
                txtWeek5th.Text = "";
                lblWeek5th.Content = "第五週：";
            }

            txtTotal.Text = monthlytotal.ToString("#,##0");
        }


        // load
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            Database DB = new Database(Env.DatabaseName);

            var shiftsquery = from s in DB.Shifts
                              orderby s.Date
                              select s;
            // An empty Shifts table leaves the combo empty, so no totals are computed.
            if (shiftsquery.Count() == 0)
            {
                MessageBox.Show("シフトが登録されていません。");
                return;
            }
            // The value Env.GetKaishibi returns for the earliest shift date becomes the first
            // combo entry.
            DateTime firstday = Env.GetKaishibi(shiftsquery.First().Date);

            shiftsquery = from s in DB.Shifts
                          orderby s.Date descending
                          select s;
            // The same is done for the latest shift date, which bounds the list.
            DateTime lastday = Env.GetKaishibi(shiftsquery.First().Date);

            if (firstday == lastday)
            {
                comboMonth.Items.Add(firstday.ToString("yyyy/MM/dd"));
            }
            else
            {
                DateTime d = firstday;
                // Each pass adds d, then moves a month ahead and maps the new date through
                // Env.GetKaishibi again. The loop stops once d passes lastday, so lastday itself
                // is listed when the sequence reaches it.
                while (true)
                {
                    comboMonth.Items.Add(d.ToString("yyyy/MM/dd"));
                    d = Env.GetKaishibi(d.AddMonths(1));
                    if (d > lastday) break;
                }
            }

            // 最初の月を選ぶと comboMonth_SelectionChanged が集計する
            comboMonth.SelectedIndex = 0;
        }

    }
}
