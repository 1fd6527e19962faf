/*
 * Settings dialog for Env. The constructor copies Env's values into the text boxes. The submit
 * handler parses every box as an integer, checks the base-shift pattern, the row count and the day
 * start against stored data, and only when all checks pass assigns the values to Env and calls
 * Env.save. Any failed check shows a message and returns with Env untouched and the window still
 * open.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ShiftWork
{
    /// <summary>
    /// SetupEnv.xaml の相互作用ロジック
    /// </summary>
    public partial class SetupEnv : Window
    {
        /// <summary>
        /// Index i here pairs with values[i] in both the constructor and btnSubmit_Click, which
        /// assigns by position: index 3 is the day start and index 9 the maximum row count.
        /// </summary>
        private TextBox[] numbers;

        public SetupEnv()
        {
            InitializeComponent();

            // Env.save が書く順に並べる（ImagePath はメイン画面で設定する）
            numbers = new TextBox[] { txtHyojyunTanka, txtShinyaWarimashiRitsu, txtShinyaWarimashiGaku, txtDayStart,
                                      txtShimebi, txtSouchoStart, txtSouchoEnd, txtSouchoRitsu, txtSouchoGaku, txtMaxRow };
            int?[] values = { Env.HyojyunTanka, Env.ShinyaWarimashiRitsu, Env.ShinyaWarimashiGaku, Env.DayStart,
                              Env.Shimebi, Env.SouchoStart, Env.SouchoEnd, Env.SouchoRitsu, Env.SouchoGaku, Env.MaxRow };
            for (int i = 0; i < numbers.Length; i++)
            {
                // A null setting gives an empty string, so the box shows blank; submitting it
                // unchanged fails TryParse and asks for a number.
                numbers[i].Text = values[i].ToString();
            }
            cbSoucho.IsChecked = Env.Soucho;
            txtBaseShift.Text = Env.BaseShift;
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            int[] values = new int[numbers.Length];
            for (int i = 0; i < numbers.Length; i++)
            {
                if (!int.TryParse(numbers[i].Text, out values[i]))
                {
                    // Each box's Tag serves as its label in the message.
                    MessageBox.Show(numbers[i].Tag + "は数字で入力してください。");
                    return;
                }
            }
            // DrawGrid は時刻 0～23 の文字を読む
            if (txtBaseShift.Text.Length < 24 || txtBaseShift.Text.Any(c => c != '0' && c != '1'))
            {
                MessageBox.Show("基準シフトは 0 と 1 を 24 文字以上で入力してください。");
                return;
            }
            // values[9] is the new maximum row count; Env.CheckMaxRow judges it against the rows
            // already used by stored shifts.
            if (!Env.CheckMaxRow(values[9]))
            {
                MessageBox.Show("登録済みのシフトが使っている行数より少なくはできません。");
                return;
            }
            // 表の列は一日の開始時刻から 24 時間なので、登録済みのシフトが日の終わりをまたいではならない
            Database db = new Database(Env.DatabaseName);
            // Each stored Start becomes a column relative to the new day start, and the shift fits
            // if column plus length is at most 24. Example: day start 6, a shift starting at 4
            // with length 3 gives column (4+24-6)%24 = 22, and 22+3 = 25 > 24, so the change is
            // refused. All shifts are loaded with ToList before the test runs in memory.
            if (db.Shifts.ToList().Any(s => (s.Start + 24 - values[3]) % 24 + s.Len > 24))
            {
                MessageBox.Show("登録済みのシフトが一日の終わりをまたぐため、この開始時刻にはできません。");
                return;
            }

            Env.HyojyunTanka = values[0];
            Env.ShinyaWarimashiRitsu = values[1];
            Env.ShinyaWarimashiGaku = values[2];
            Env.DayStart = values[3];
            Env.Shimebi = values[4];
            Env.SouchoStart = values[5];
            Env.SouchoEnd = values[6];
            Env.SouchoRitsu = values[7];
            Env.SouchoGaku = values[8];
            Env.MaxRow = values[9];
            Env.Soucho = cbSoucho.IsChecked == true;
            Env.BaseShift = txtBaseShift.Text;
            Env.save();
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
