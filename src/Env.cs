/*
 * Holds the application's settings in static properties, along with the helpers that use them:
 * hourly wage calculation, closing-day and period-start dates, sequence numbers, holiday and event
 * records, password hashing, and the trial and registration checks. load must run first. It sets
 * DatabaseName, which every database helper uses to open a fresh Database context, and it fills
 * the settings from the System_env row on first run or from the SYSTEM section of Setup.ini
 * afterwards. The presence of the FirstExecute key in that section is the first-run marker shared
 * by load and SetExecuteDate. save writes the settings back, while CalcCost, GetShimebi and
 * GetKaishibi read the properties directly, so they see whatever load or later assignments left
 * there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Linq;
using System.Windows.Media;
using System.Security.Cryptography;
using System.Linq.Expressions;
using System.Ini;

namespace ShiftWork
{
    /// <summary>
    /// 環境設定クラス
    /// </summary>
    public static class Env
    {
        #region プロパティ
        /// <summary>
        /// データベース名
        /// </summary>
        public static string DatabaseName { get; set; }

        /// <summary>
        /// 標準単価
        /// </summary>
        public static int HyojyunTanka { get; set; }

        /// <summary>
        /// 深夜割増率
        /// </summary>
        public static int ShinyaWarimashiRitsu { get; set; }

        /// <summary>
        /// 深夜割増額
        /// </summary>
        public static int ShinyaWarimashiGaku { get; set; }

        /// <summary>
        /// 充当開始時間
        /// </summary>
        public static int DayStart { get; set; }

        /// <summary>
        /// 締日
        /// </summary>
        public static int Shimebi { get; set; }

        /// <summary>
        /// 早朝充当をするか
        /// </summary>
        public static bool Soucho { get; set; }

        /// <summary>
        /// 早朝開始時間
        /// </summary>
        public static int? SouchoStart { get; set; }

        /// <summary>
        /// 早朝終了時間
        /// </summary>
        public static int? SouchoEnd { get; set; }

        /// <summary>
        /// 早朝割増率
        /// </summary>
        public static int? SouchoRitsu { get; set; }

        /// <summary>
        /// 早朝割増額
        /// </summary>
        public static int? SouchoGaku { get; set; }

        /// <summary>
        /// 編集画面の背景画像のパス
        /// </summary>
        public static string ImagePath { get; set; }

        /// <summary>
        /// 最高行数
        /// </summary>
        public static int MaxRow { get; set; }

        /// <summary>
        /// 基準シフト
        /// </summary>
        public static string BaseShift { get; set; }

        /// <summary>
        /// カラーパレット
        /// </summary>
        /// <returns></returns>
        public static List<SolidColorBrush> GetColorList()
        {
            // Builds a new list of 19 fully opaque brushes on each call, so changing a returned
            // brush does not affect later calls. A brush's index is its position in the order
            // added below, starting at 0 for the first.
            List<SolidColorBrush> brushList = new List<SolidColorBrush>();
            SolidColorBrush brush = new SolidColorBrush();
            brush.Color = Color.FromArgb(0xff, 0xff, 0xff, 0xff);
            brushList.Add(brush);
            
            SolidColorBrush brush1 = new SolidColorBrush();
            brush1.Color = Color.FromArgb(0xff, 0xff, 0xcc, 0xff);
            brushList.Add(brush1);

            SolidColorBrush brush2 = new SolidColorBrush();
            brush2.Color = Color.FromArgb(0xff, 0xff, 0x99, 0xff);
            brushList.Add(brush2);

            SolidColorBrush brush3 = new SolidColorBrush();
            brush3.Color = Color.FromArgb(0xff, 0xff, 0x66, 0xff);
            brushList.Add(brush3);

            SolidColorBrush brush4 = new SolidColorBrush();
            brush4.Color = Color.FromArgb(0xff, 0xff, 0xcc, 0xcc);
            brushList.Add(brush4);

            SolidColorBrush brush5 = new SolidColorBrush();
            brush5.Color = Color.FromArgb(0xff, 0xff, 0x99, 0x99);
            brushList.Add(brush5);

            SolidColorBrush brush6 = new SolidColorBrush();
            brush6.Color = Color.FromArgb(0xff, 0xff, 0x7c, 0x80);
            brushList.Add(brush6);

            SolidColorBrush brush7 = new SolidColorBrush();
            brush7.Color = Color.FromArgb(0xff, 0xff, 0xff, 0xcc);
            brushList.Add(brush7);

            SolidColorBrush brush8 = new SolidColorBrush();
            brush8.Color = Color.FromArgb(0xff, 0xff, 0xff, 0x99);
            brushList.Add(brush8);

            SolidColorBrush brush9 = new SolidColorBrush();
            brush9.Color = Color.FromArgb(0xff, 0xff, 0xff, 0x66);
            brushList.Add(brush9);

            SolidColorBrush brush10 = new SolidColorBrush();
            brush10.Color = Color.FromArgb(0xff, 0xcc, 0xff, 0xcc);
            brushList.Add(brush10);

            SolidColorBrush brush11 = new SolidColorBrush();
            brush11.Color = Color.FromArgb(0xff, 0x99, 0xff, 0x99);
            brushList.Add(brush11);

            SolidColorBrush brush12 = new SolidColorBrush();
            brush12.Color = Color.FromArgb(0xff, 0x66, 0xff, 0x66);
            brushList.Add(brush12);

            SolidColorBrush brush13 = new SolidColorBrush();
            brush13.Color = Color.FromArgb(0xff, 0xcc, 0xff, 0xff);
            brushList.Add(brush13);

            SolidColorBrush brush14 = new SolidColorBrush();
            brush14.Color = Color.FromArgb(0xff, 0x66, 0xff, 0xff);
            brushList.Add(brush14);

            SolidColorBrush brush15 = new SolidColorBrush();
            brush15.Color = Color.FromArgb(0xff, 0x00, 0xff, 0xff);
            brushList.Add(brush15);

            SolidColorBrush brush16 = new SolidColorBrush();
            brush16.Color = Color.FromArgb(0xff, 0xcc, 0xec, 0xff);
            brushList.Add(brush16);

            SolidColorBrush brush17 = new SolidColorBrush();
            brush17.Color = Color.FromArgb(0xff, 0x99, 0xcc, 0xff);
            brushList.Add(brush17);

            SolidColorBrush brush18 = new SolidColorBrush();
            brush18.Color = Color.FromArgb(0xff, 0x66, 0xcc, 0xff);
            brushList.Add(brush18);
            return brushList;
        }
        #endregion

        #region メソッド
        /// <summary>
        /// 本体作成時に呼ぶ
        /// </summary>
        public static void load()
        {
            // The database file is looked up in the current working directory, not the
            // executable's folder, so changing the working directory before load moves where every
            // helper below reads and writes.
            DatabaseName = System.IO.Directory.GetCurrentDirectory() + "\\" + "Database.sdf";

            IniDocument doc = new IniDocument();
            doc.Load("Setup.ini");
            // Selects the FirstExecute entries of the SYSTEM section. None means Setup.ini has not
            // been filled yet, so settings are read from the database and written into the file.
            var executes = doc.Sections["SYSTEM"].Where(p => p.Name.Equals("FirstExecute")).Select(p => p.Value);
            if (executes.Count() == 0)
            {
                Database db = new Database(DatabaseName);
                // Each setting re-queries the System_env row whose ID is KEY_ENV. First throws if
                // no such row exists.
                HyojyunTanka = db.System_env.First(n => n.ID == KEY_ENV).Hyojyuntanka;
                ShinyaWarimashiRitsu = db.System_env.First(n => n.ID == KEY_ENV).Shinyawarimashi;
                // ShinyaWarimashiGaku and DayStart are not read from the database on first run;
                // they start fixed at 0 and 5.
                ShinyaWarimashiGaku = 0;
                DayStart = 5;
                Shimebi = db.System_env.First(n => n.ID == KEY_ENV).Shimebi;
                Soucho = db.System_env.First(n => n.ID == KEY_ENV).Soucho;
                SouchoStart = db.System_env.First(n => n.ID == KEY_ENV).SouchoStart;
                SouchoEnd = db.System_env.First(n => n.ID == KEY_ENV).SouchoEnd;
                SouchoRitsu = db.System_env.First(n => n.ID == KEY_ENV).SouchoRitsu;
                SouchoGaku = db.System_env.First(n => n.ID == KEY_ENV).SouchoGaku;
                ImagePath = db.System_env.First(n => n.ID == KEY_ENV).ImagePath;
                MaxRow = db.System_env.First(n => n.ID == KEY_ENV).MaxRow;
                // BaseShift also starts as this fixed string rather than a database value.
                BaseShift = "0000000001000100001000100";
                // Each key added here is later read by name in the else branch, by save, and by
                // the serial and trial helpers, so a key renamed here must be renamed there too.
                doc.Sections["SYSTEM"].Parameters.Add(
                    new IniParameter("HyojyunTanka", HyojyunTanka));
                doc.Sections["SYSTEM"].Parameters.Add(
                    new IniParameter("ShinyaWarimashiRitsu", ShinyaWarimashiRitsu));
                doc.Sections["SYSTEM"].Parameters.Add(
                    new IniParameter("ShinyaWarimashiGaku", ShinyaWarimashiGaku));
                doc.Sections["SYSTEM"].Parameters.Add(
                    new IniParameter("DayStart", DayStart));
                doc.Sections["SYSTEM"].Parameters.Add(
                    new IniParameter("Shimebi", Shimebi));
                doc.Sections["SYSTEM"].Parameters.Add(
                    new IniParameter("Soucho", Soucho));
                // Null values from the database are replaced by 0, or by an empty string for
                // ImagePath, before being written. This way the else branch, which parses each
                // number with int.Parse, finds text it can read on later runs.
                if (SouchoStart == null)
                    SouchoStart = 0;
                doc.Sections["SYSTEM"].Parameters.Add(
                    new IniParameter("SouchoStart", SouchoStart));
                if (SouchoEnd == null)
                    SouchoEnd = 0;
                doc.Sections["SYSTEM"].Parameters.Add(
                    new IniParameter("SouchoEnd", SouchoEnd));
                if (SouchoRitsu == null)
                    SouchoRitsu = 0;
                doc.Sections["SYSTEM"].Parameters.Add(
                    new IniParameter("SouchoRitsu", SouchoRitsu));
                if (SouchoGaku == null)
                    SouchoGaku = 0;
                doc.Sections["SYSTEM"].Parameters.Add(
                    new IniParameter("SouchoGaku", SouchoGaku));
                if (ImagePath == null)
                    ImagePath = "";
                doc.Sections["SYSTEM"].Parameters.Add(
                    new IniParameter("ImagePath", ImagePath));
                doc.Sections["SYSTEM"].Parameters.Add(
                    new IniParameter("MaxRow", MaxRow));
                doc.Sections["SYSTEM"].Parameters.Add(
                    new IniParameter("BaseShift", BaseShift));
                // Serial and SerialHash start empty. IsRegisterd treats an empty Serial in the
                // file as unregistered there and falls back to the database.
                doc.Sections["SYSTEM"].Parameters.Add(
                    new IniParameter("Serial", ""));
                doc.Sections["SYSTEM"].Parameters.Add(
                    new IniParameter("SerialHash", ""));
                // The file must be saved here before SetExecuteDate runs, because SetExecuteDate
                // reloads Setup.ini from disk and saves it again. Without this save, its copy
                // would lack these keys.
                doc.Save("Setup.ini");
            }
            else
            {
                // Later runs take every value from the file. A value that int.Parse or bool.Parse
                // cannot read throws here instead of falling back to the database.
                HyojyunTanka = int.Parse(doc.Sections["SYSTEM"].Parameters["HyojyunTanka"].Value.ToString());
                ShinyaWarimashiRitsu = int.Parse(doc.Sections["SYSTEM"].Parameters["ShinyaWarimashiRitsu"].Value.ToString());
                ShinyaWarimashiGaku = int.Parse(doc.Sections["SYSTEM"].Parameters["ShinyaWarimashiGaku"].Value.ToString());
                DayStart = int.Parse(doc.Sections["SYSTEM"].Parameters["DayStart"].Value.ToString());
                Shimebi = int.Parse(doc.Sections["SYSTEM"].Parameters["Shimebi"].Value.ToString());
                Soucho = bool.Parse(doc.Sections["SYSTEM"].Parameters["Soucho"].Value.ToString());
                SouchoStart = int.Parse(doc.Sections["SYSTEM"].Parameters["SouchoStart"].Value.ToString());
                SouchoEnd = int.Parse(doc.Sections["SYSTEM"].Parameters["SouchoEnd"].Value.ToString());
                SouchoRitsu = int.Parse(doc.Sections["SYSTEM"].Parameters["SouchoRitsu"].Value.ToString());
                SouchoGaku = int.Parse(doc.Sections["SYSTEM"].Parameters["SouchoGaku"].Value.ToString());
                ImagePath = doc.Sections["SYSTEM"].Parameters["ImagePath"].Value.ToString();
                MaxRow = int.Parse(doc.Sections["SYSTEM"].Parameters["MaxRow"].Value.ToString());
                BaseShift = doc.Sections["SYSTEM"].Parameters["BaseShift"].Value.ToString();
            }
            // Runs on both branches, but it adds FirstExecute and FirstHash only when the file
            // lacks them, so on later runs it changes nothing.
            SetExecuteDate();
        }//load()

        /// <summary>
        /// ｉｎｉファイルに保存する
        /// </summary>
        public static void save()
        {
            // Writes the current properties into the keys created by load's first-run branch.
            // Values changed in memory but never saved are lost at the next load, which reads the
            // file.
            IniDocument doc = new IniDocument();
            doc.Load("Setup.ini");
            doc.Sections["SYSTEM"].Parameters["HyojyunTanka"].Value = HyojyunTanka;
            doc.Sections["SYSTEM"].Parameters["ShinyaWarimashiRitsu"].Value = ShinyaWarimashiRitsu;
            doc.Sections["SYSTEM"].Parameters["ShinyaWarimashiGaku"].Value = ShinyaWarimashiGaku;
            doc.Sections["SYSTEM"].Parameters["DayStart"].Value = DayStart;
            doc.Sections["SYSTEM"].Parameters["Shimebi"].Value = Shimebi;
            doc.Sections["SYSTEM"].Parameters["Soucho"].Value = Soucho;
            doc.Sections["SYSTEM"].Parameters["SouchoStart"].Value = SouchoStart;
            doc.Sections["SYSTEM"].Parameters["SouchoEnd"].Value = SouchoEnd;
            doc.Sections["SYSTEM"].Parameters["SouchoRitsu"].Value = SouchoRitsu;
            doc.Sections["SYSTEM"].Parameters["SouchoGaku"].Value = SouchoGaku;
            doc.Sections["SYSTEM"].Parameters["ImagePath"].Value = ImagePath;
            doc.Sections["SYSTEM"].Parameters["MaxRow"].Value = MaxRow;
            doc.Sections["SYSTEM"].Parameters["BaseShift"].Value = BaseShift;
            doc.Save("Setup.ini");
        }

        /// <summary>
        /// 行数の最大を超えていないか
        /// </summary>
        /// <param name="row"></param>
        public static bool CheckMaxRow(int row)
        {
            // Looks at the Row values of all stored shifts. Returns true when there are none or
            // when the largest Row is at most row, and false when some shift lies beyond row.
            // Example: stored rows 1, 4 and 7 give false for row 5 and true for row 7.
            Database db = new Database(DatabaseName);
            var shifts = db.Shifts.Select(s => s.Row);
            if(shifts.Count() == 0)
            {
                //１件も登録されていない
                return true;
            }
            else
            {
                if (shifts.Max() <= row)
                {
                    //増やしていない場合
                    return true;
                }
                else
                {
                    //行が増えているので最大の大きさを設定する必要がある
                    return false;
                }
            }
        }

        /// <summary>
        /// シーケンスの種類
        /// </summary>
        public enum SEQUENCE { UserID, ShiftID };
        /// <summary>
        /// Row IDs used by the queries in this class: one for the settings row and one for each
        /// sequence.
        /// </summary>
        private const int KEY_ENV = 1;
        private const int SEQ_USER = 0;
        private const int SEQ_SHIFT = 1;

        /// <summary>
        /// シーケンスを取得する
        /// </summary>
        /// <returns></returns>
        public static int GetSequence(SEQUENCE seq)
        {
            // Maps UserID to sequence row 0 and every other value to row 1.
            int id;
            if (seq == SEQUENCE.UserID)
                id = SEQ_USER;
            else
                id = SEQ_SHIFT;
            Database db = new Database(DatabaseName);
            // Single requires exactly one Sequence row with that ID and throws otherwise.
            Sequence sque = db.Sequence.Single(c => c.ID == id);
            // Returns the value from before the increment, so a stored 5 yields 5 and leaves 6 for
            // the next call. The read and the increment are committed together by SubmitChanges.
            int ans = sque.Value;
            sque.Value += 1;
            db.SubmitChanges();
            return ans;
        }

        /// <summary>
        /// 時間から深夜と通常計算
        /// </summary>
        /// <param name="start">時間</param>
        /// <param name="len">時間数</param>
        /// <param name="jikyu">時給</param>
        /// <returns></returns>
        public static int CalcCost(int start, int len, int jikyu)
        {
            // Adds up the wage one hour at a time, with one loop pass per hour from start to start
            // + len - 1. A len of 0 or less returns 0.
            int sum = 0;

            // Hours before DayStart are moved past 24, so they count as late-night hours below.
            // Example: with DayStart 5, start 2 and len 3 become hours 26 to 28, each at or above
            // 22.
            if (start < Env.DayStart)
                start += 24;

            // Hours are never wrapped back below 24, so every hour from 22 upward, including 24
            // and above, gets the night premium unless the early-morning window catches it first.
            for (int i = start; i < start + len; i++)
            {
                if (Env.Soucho)
                {
                    // The early-morning window is half-open, with SouchoStart inclusive and
                    // SouchoEnd exclusive. It is compared against the same shifted hour and
                    // checked before the night rule, so it wins where both match.
                    if (i >= Env.SouchoStart && i < Env.SouchoEnd)
                    {
                        // A nonzero rate takes precedence; the fixed amount is used only when the
                        // rate is 0.
                        if (Env.SouchoRitsu != 0)
                        {
                            // Adding 50 before dividing by 100 rounds the premium half up for
                            // positive values. Example: jikyu 1000 at rate 25 gives (25000 + 50) /
                            // 100 = 250, so 1250 for the hour; jikyu 999 gives 25025 / 100 = 250
                            // as well.
                            sum +=
                            jikyu +
                            ((jikyu * (Env.SouchoRitsu.Value)) + 50) / 100;
                        }
                        else
                        {
                            sum +=
                            jikyu +
                            (Env.SouchoGaku.Value);
                        }
                    }
                    else if (i >= 22)
                    {
                        if (Env.ShinyaWarimashiRitsu != 0)
                        {
                            //深夜割増率
                            sum +=
                            jikyu +
                            ((jikyu * Env.ShinyaWarimashiRitsu) + 50) / 100;
                        }
                        else
                        {
                            //深夜割増額
                            sum +=
                            jikyu +
                            Env.ShinyaWarimashiGaku;
                        }
                    }
                    else
                    {
                        //普通
                        sum += jikyu;
                    }
                }
                else
                {
                    // With early-morning pay off, only the night rule and the plain hourly rate
                    // apply.
                    if (i >= 22)
                    {
                        if (Env.ShinyaWarimashiRitsu != 0)
                        {
                            //深夜割増率
                            sum +=
                            jikyu +
                            ((jikyu * Env.ShinyaWarimashiRitsu) + 50) / 100;
                        }
                        else
                        {
                            //深夜割増額
                            sum +=
                            jikyu +
                            Env.ShinyaWarimashiGaku;
                        }
                    }
                    else
                    {
                        //普通
                        sum += jikyu;
                    }
                }
            }
            return sum;
        }

        /// <summary>
        /// 日付から締日を返す
        /// </summary>
        /// <param name="day"></param>
        /// <returns></returns>
        public static DateTime GetShimebi(DateTime day)
        {
            // Returns the closing day of the period containing day. day's time of day is kept,
            // since only days and months are added.
            DateTime ret;

            // A Shimebi above 28 means month end: the first of day's month, plus one month, minus
            // one day. So a setting of 31 gives the 30th in a 30-day month.
            if (Env.Shimebi > 28)
            {
                ret = day.AddDays((-day.Day) + 1);
                ret = ret.AddMonths(1);
                ret = ret.AddDays(-1);
            }
            else
            {
                // After the closing day, the period closes next month: the first of the month, one
                // month on, plus Shimebi - 1 days. Example: Shimebi 20 and the 25th give the 20th
                // of the next month.
                if (day.Day > Env.Shimebi)
                {
                    ret = day.AddDays((-day.Day) + 1);
                    ret = ret.AddMonths(1);
                    ret = ret.AddDays(Env.Shimebi - 1);
                }
                else
                {
                    // On or before the closing day, the period closes this month. Shimebi 20 and
                    // the 15th give the 20th, and a day equal to Shimebi returns that same day.
                    ret = day.AddDays((-day.Day) + Env.Shimebi);
                }
            }

            return ret;
        }

        /// <summary>
        /// 日付から考課開始日を返す
        /// </summary>
        /// <param name="day"></param>
        /// <returns></returns>
        public static DateTime GetKaishibi(DateTime day)
        {
            // Returns the first day of the period that GetShimebi closes for the same day, which
            // is the day after the previous closing day.
            DateTime ret;

            if (Env.Shimebi > 28)
            {
                // With month-end closing, the period starts on the first of day's month.
                ret = day.AddDays((-day.Day) + 1);                
            }
            else
            {
                if (day.Day > Env.Shimebi)
                {
                    // After the closing day, the period began the day after this month's closing
                    // day. Shimebi 20 and the 25th give the 21st of this month.
                    ret = day.AddDays((-day.Day) + 1);
                    ret = ret.AddDays(Env.Shimebi);
                }
                else
                {
                    // On or before the closing day, the period began the day after last month's
                    // closing day. Shimebi 20 and the 15th give the 21st of the previous month.
                    ret = day.AddDays((-day.Day) + Env.Shimebi + 1);
                    ret = ret.AddMonths(-1);
                }
            }

            return ret;
        }

        /// <summary>
        /// ソースのＭＤ５ハッシュを返す
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private static string MakeHash(string source)
        {
            // Appends a fixed suffix to source, encodes the result as ASCII, and returns its MD5
            // digest as 32 lowercase hex characters. FirstHash and SerialHash are compared against
            // this output, so changing the suffix or the format makes every stored hash stop
            // matching.
            MD5CryptoServiceProvider crypto =
                new MD5CryptoServiceProvider();
            byte[] bs = System.Text.Encoding.ASCII.GetBytes(source + "HASH_SALT_PLACEHOLDER");
            bs = crypto.ComputeHash(bs);

            System.Text.StringBuilder result =
                new System.Text.StringBuilder();
            for (int i = 0; i < bs.Length; i++)
            {
                result.Append(bs[i].ToString("x2"));
            }

            return result.ToString();
        }

        /// <summary>
        /// パスワードを保存する形（ソルト付き PBKDF2）にして返す
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string MakePasswordHash(string password)
        {
            // Each call draws a new random 16-byte salt, so hashing the same password twice gives
            // different strings. CheckPassword reads the salt back out of the stored string.
            byte[] salt = new byte[16];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(salt);
            }
            return MakePasswordHash(password, salt);
        }

        private static string MakePasswordHash(string password, byte[] salt)
        {
            // Uses PBKDF2 with SHA-256 and 100000 iterations, taking 32 bytes. The result has the
            // form $pbkdf2$salt$hash, with both parts in Base64. Base64 contains no '$', so
            // splitting on '$' yields exactly four parts with an empty first one.
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, 100000, HashAlgorithmName.SHA256))
            {
                return "$pbkdf2$" + Convert.ToBase64String(salt) + "$" + Convert.ToBase64String(pbkdf2.GetBytes(32));
            }
        }

        /// <summary>
        /// 入力されたパスワードが保存されたものと一致するか（以前のデータベースの平文の保存とも比べる）
        /// </summary>
        /// <param name="stored"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static bool CheckPassword(string stored, string password)
        {
            // A null stored value is treated as empty, so it never takes the hashed branch.
            string[] parts = (stored ?? "").Split('$');
            // Only strings in the form MakePasswordHash produces are checked by rehashing the
            // input with their own salt and comparing the whole formatted string.
            if (parts.Length == 4 && parts[0] == "" && parts[1] == "pbkdf2")
            {
                return MakePasswordHash(password, Convert.FromBase64String(parts[2])) == stored;
            }
            // Any other stored value is compared with password as plain text, and a null stored
            // value equals only a null password.
            return stored == password;
        }

        /// <summary>
        /// ハッシュが作成されていなければ作成する
        /// </summary>
        public static void SetExecuteDate()
        {
            // Acts only when Setup.ini lacks FirstExecute; an existing entry is never replaced.
            IniDocument doc = new IniDocument();
            doc.Load("Setup.ini");
            var executes = doc.Sections["SYSTEM"].Where(p => p.Name.Equals("FirstExecute")).Select(p => p.Value);
            if (executes.Count() == 0)
            {
                Database db = new Database(DatabaseName);
                // Settings row ID 1 is the same row that KEY_ENV names.
                System_env env = db.System_env.Single(c => c.ID == 1);
                if (env.FirstExecute == null)
                {
                    // The timestamp is stored as text at second precision in this exact format.
                    // IsTrialEnd re-formats the parsed value the same way before checking
                    // FirstHash, so the two formats must stay identical.
                    string now = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                    doc.Sections["SYSTEM"].Parameters.Add(
                        new IniParameter("FirstExecute", now));
                    doc.Sections["SYSTEM"].Parameters.Add(
                        new IniParameter("FirstHash", MakeHash(now)));
                    doc.Save("Setup.ini");
                    // Setup.ini を入れ替えても試用期間が始め直しにならないようにデータベースにも残す
                    env.FirstExecute = DateTime.Parse(now);
                    env.FirstHash = MakeHash(now);
                    db.SubmitChanges();
                }
                else
                {
                    // The database already holds a first-run time, so it and its hash are copied
                    // into the file, and the trial start stays where it was.
                    doc.Sections["SYSTEM"].Parameters.Add(
                        new IniParameter("FirstExecute", env.FirstExecute.Value.ToString("yyyy/MM/dd HH:mm:ss")));                    
                    doc.Sections["SYSTEM"].Parameters.Add(
                        new IniParameter("FirstHash", env.FirstHash));
                    doc.Save("Setup.ini");
                }
            }
        }

        /// <summary>
        /// 製品の登録を行う
        /// </summary>
        /// <param name="serial"></param>
        public static void Register(string serial)
        {
            // Writes the serial and its hash to both Setup.ini and the settings row. IsRegisterd
            // checks the file first and consults the database only when the file's Serial is
            // empty.
            IniDocument doc = new IniDocument();
            doc.Load("Setup.ini");
            doc.Sections["SYSTEM"].Parameters["Serial"].Value = serial;
            doc.Sections["SYSTEM"].Parameters["SerialHash"].Value = MakeHash(serial);
            doc.Save("Setup.ini");
            // Setup.ini を入れ替えても登録が消えないようにデータベースにも残す
            Database db = new Database(DatabaseName);
            System_env env = db.System_env.Single(c => c.ID == 1);
            env.Serial = serial;
            env.SerialHash = MakeHash(serial);
            db.SubmitChanges();
        }

        /// <summary>
        /// 登録済みか
        /// </summary>
        /// <returns></returns>
        public static bool IsRegisterd()
        {
            IniDocument doc = new IniDocument();
            doc.Load("Setup.ini");
            string serial = doc.Sections["SYSTEM"].Parameters["Serial"].Value.ToString();
            string serialHash = doc.Sections["SYSTEM"].Parameters["SerialHash"].Value.ToString();
            // A non-empty serial in the file decides the result by itself: a hash mismatch returns
            // false without consulting the database.
            if (serial != "")
            {
                if (serialHash.Equals(MakeHash(serial)))
                {
                    return true;
                }
            }
            else
            {
                // When the file has no serial, a database serial whose hash matches is copied back
                // into Setup.ini, so later calls succeed from the file alone.
                Database db = new Database(DatabaseName);
                System_env env = db.System_env.Single(c => c.ID == 1);
                if (env.Serial != null)
                {
                    if (env.SerialHash == MakeHash(env.Serial))
                    {
                        doc.Sections["SYSTEM"].Parameters["Serial"].Value = env.Serial;
                        doc.Sections["SYSTEM"].Parameters["SerialHash"].Value = env.SerialHash;
                        doc.Save("Setup.ini");
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// シリアル番号
        /// </summary>
        /// <returns></returns>
        public static string GetSerial()
        {
            // Returns the file's Serial as text. It stays as load wrote it until Register or
            // IsRegisterd writes a serial.
            IniDocument doc = new IniDocument();
            doc.Load("Setup.ini");
            string serial = doc.Sections["SYSTEM"].Parameters["Serial"].Value.ToString();
            return serial;
        }

        /// <summary>
        /// 体験期限日
        /// </summary>
        /// <returns></returns>
        public static DateTime TrialEndDate()
        {
            // The trial ends 30 days after the recorded first run, keeping its time of day. Unlike
            // IsTrialEnd, this does not check FirstHash.
            IniDocument doc = new IniDocument();
            doc.Load("Setup.ini");
            string tmp = doc.Sections["SYSTEM"].Parameters["FirstExecute"].Value.ToString();
            DateTime executeDate = DateTime.Parse(tmp);
            executeDate = executeDate.AddDays(30);
            return executeDate;
        }

        /// <summary>
        /// 体験期限が過ぎているか
        /// </summary>
        /// <returns></returns>
        public static Boolean IsTrialEnd()
        {
            IniDocument doc = new IniDocument();
            doc.Load("Setup.ini");
            DateTime executeDate = DateTime.Parse(doc.Sections["SYSTEM"].Parameters["FirstExecute"].Value.ToString());
            string executeDateHash = doc.Sections["SYSTEM"].Parameters["FirstHash"].Value.ToString();
            // A FirstHash that does not match the re-formatted FirstExecute counts as an ended
            // trial, so any edit to the stored date ends the trial.
            if (executeDateHash != MakeHash(executeDate.ToString("yyyy/MM/dd HH:mm:ss")))
            {
                return true;
            }
            // The trial is over from the exact moment 30 days after first run, the same instant
            // TrialEndDate returns.
            if (executeDate.AddDays(30) <= DateTime.Now)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 特定の日にちの休日を取り出す
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static Holiday GetHoliday(DateTime date)
        {
            // Holidays and events share the Holiday table and differ only by the Event flag. This
            // returns the first non-event row for the date, or an unsaved placeholder with no
            // description when none exists.
            Database db = new Database(DatabaseName);
            var holidays = db.Holiday.Where(h => h.Date == date && h.Event == false);
            if (holidays.Count() != 0)
            {
                var holiday = holidays.First();
                return holiday;
            }
            // The placeholder is not inserted here; passing it to SaveHoliday stores it.
            return new Holiday() { Date = date, Desc = null, Event = false };
        }

        /// <summary>
        /// 特定の日のイベントを取り出す
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static Holiday GetEvent(DateTime date)
        {
            // Same lookup as GetHoliday, but for rows flagged as events.
            Database db = new Database(DatabaseName);
            var holidays = db.Holiday.Where(h => h.Date == date && h.Event == true);
            if (holidays.Count() != 0)
            {
                var holiday = holidays.First();
                return holiday;
            }
            return new Holiday() { Date = date, Desc = null, Event = true };
        }

        /// <summary>
        /// 指定した年の休日を取り出す
        /// </summary>
        /// <param name="year"></param>
        /// <returns></returns>
        public static List<Holiday> GetHolidayByYear(int year)
        {
            Database db = new Database(DatabaseName);
            // Returns holidays and events alike, since Event is not filtered. The range runs from
            // January 1 to December 31 at midnight, both inclusive, sorted by date.
            DateTime start = DateTime.Parse(year.ToString() + "/01/01 00:00:00");
            DateTime end = DateTime.Parse(year.ToString() + "/12/31 00:00:00");
            var holidays = db.Holiday.Where(h => h.Date >= start && h.Date <= end).OrderBy(h => h.Date);
            var anss = new List<Holiday>();
            if (holidays.Count() == 0)
            {
                return anss;
            }
            foreach (var h in holidays)
            {
                anss.Add(h);
            }
            return anss;
        }

        /// <summary>
        /// 休日を登録する
        /// </summary>
        /// <param name="hday"></param>
        public static void SaveHoliday(Holiday hday)
        {
            // Date and Event together act as the key. An existing match only has its description
            // replaced; otherwise hday itself is inserted.
            Database db = new Database(DatabaseName);
            var holidays = db.Holiday.Where(h => h.Date == hday.Date && h.Event == hday.Event);
            if (holidays.Count() != 0)
            {
                var holiday = holidays.First();
                holiday.Desc = hday.Desc;
                db.SubmitChanges();
                return;
            }
            else
            {
                db.Holiday.InsertOnSubmit(hday);
                db.SubmitChanges();
            }
        }

        /// <summary>
        /// 休日を削除する
        /// </summary>
        /// <param name="hday"></param>
        public static void RemoveHoliday(Holiday hday)
        {
            // Deletes only the first row matching Date and Event, and does nothing when none
            // match. Other fields of hday, such as Desc, are not compared.
            Database db = new Database(DatabaseName);
            var holidays = db.Holiday.Where(h => h.Date == hday.Date && h.Event == hday.Event);
            if (holidays.Count() > 0)
            {
                db.Holiday.DeleteOnSubmit(holidays.First());
                db.SubmitChanges();
            }
        }
        #endregion
    }
}
