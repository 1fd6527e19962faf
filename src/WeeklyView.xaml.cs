/*
 * Shows the total shift cost for each of the seven days starting at the date passed to the
 * constructor, plus the week's sum. OnLoad does all the work: one query per day against Shifts,
 * with the results written to fixed weekday controls.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ShiftWork
{
    /// <summary>
    /// WeeklyView.xaml の相互作用ロジック
    /// </summary>
    public partial class WeeklyView : Window
    {
        /// <summary>
        /// Set once by the constructor and read only by OnLoad. Day i of the view is StartDate plus
        /// i days.
        /// </summary>
        private DateTime StartDate;

        public WeeklyView(DateTime date)
        {
            InitializeComponent();

            StartDate = date;
        }

        // load
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            Database DB = new Database(Env.DatabaseName);

            // 週給の集計
            int weeklytotal = 0;

            // Makes seven separate queries, one per day, each costing a database round trip.
            for (int i = 0; i < 7; i++)
            {
                // Matches by equality, so a shift whose Date carries a different time of day than
                // StartDate + i is not counted.
                var shiftsquery = from s in DB.Shifts
                                  where s.Date == StartDate.AddDays(i)
                                  select s;

                // Reset for each day. A day with no shifts shows 0.
                int daycost = 0;

                foreach (var s in shiftsquery)
                {
                    daycost += s.Cost;
                }

                // Case 0 always fills the Monday controls, whatever weekday StartDate actually
                // falls on. Only the date inside the label follows StartDate.
                switch (i)
                {
                    case 0:
                        // The weekday word is a literal in the format string. Only MM/dd is
                        // replaced, so day 0 shows 月曜日 followed by StartDate's month and day.
                        lblMonday.Content = StartDate.AddDays(i).ToString("月曜日(MM/dd)");
                        txtMonday.Text = daycost.ToString("#,##0");
                        break;
                    case 1:
                        lblTuesday.Content = StartDate.AddDays(i).ToString("火曜日(MM/dd)");
                        txtTuesday.Text = daycost.ToString("#,##0");
                        break;
                    case 2:
                        lblWednesday.Content = StartDate.AddDays(i).ToString("水曜日(MM/dd)");
                        txtWednesday.Text = daycost.ToString("#,##0");
                        break;
                    case 3:
                        lblThursday.Content = StartDate.AddDays(i).ToString("木曜日(MM/dd)");
                        txtThursday.Text = daycost.ToString("#,##0");
                        break;
                    case 4:
                        lblFriday.Content = StartDate.AddDays(i).ToString("金曜日(MM/dd)");
                        txtFriday.Text = daycost.ToString("#,##0");
                        break;
                    case 5:
                        lblSaturday.Content = StartDate.AddDays(i).ToString("土曜日(MM/dd)");
                        txtSaturday.Text = daycost.ToString("#,##0");
                        break;
                    case 6:
                        lblSunday.Content = StartDate.AddDays(i).ToString("日曜日(MM/dd)");
                        txtSunday.Text = daycost.ToString("#,##0");
                        break;
                }
                // The week total is built from the same per-day sums shown above, so it always
                // equals their sum.
                weeklytotal += daycost;
            }

            // "#,##0" groups thousands and shows zero as "0", so an empty week displays 0 rather
            // than a blank.
            txtTotal.Text = weeklytotal.ToString("#,##0");

        }

        // 終了ボタン
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
