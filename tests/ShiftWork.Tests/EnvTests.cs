/*
 * Exercises the static Env settings on a fresh folder per test: Setup.ini persistence, the trial
 * and registration checks, password hashing, activation key rejection, cost premiums, closing-day
 * dates, sequences, holidays and events, and the row-count check. The tests share Env's static
 * state, so ProgramFolder's assembly attribute runs them one at a time.
 */
using System;
using System.Ini;
using System.IO;
using System.Linq;
using ShiftWork;
using Xunit;

namespace ShiftWork.Tests
{
    public class EnvTests : ProgramFolder
    {
        [Fact]
        public void FirstStartCopiesSystemEnvIntoSetupIniAndLaterLoadsReadIt()
        {
            // The base constructor's Env.load() was the first start, and a FirstExecute under a
            // minute old shows it was stamped by this run.
            var ini = new IniDocument();
            ini.Load("Setup.ini");
            var system = ini.Sections["SYSTEM"].Parameters;
            Assert.Equal("800", system["HyojyunTanka"].Value);
            Assert.Equal("25", system["ShinyaWarimashiRitsu"].Value);
            Assert.Equal("5", system["MaxRow"].Value);
            Assert.Equal("", system["Serial"].Value);
            Assert.True(DateTime.Now - DateTime.Parse((string)system["FirstExecute"].Value) < TimeSpan.FromMinutes(1));

            Env.MaxRow = 7;
            Env.Soucho = true;
            Env.save();
            // Clearing both fields first proves that load() brings 7 and true back from the file.
            Env.MaxRow = 0;
            Env.Soucho = false;
            Env.load();
            Assert.Equal(7, Env.MaxRow);
            Assert.True(Env.Soucho);
            Assert.Equal(800, Env.HyojyunTanka);
        }

        [Fact]
        public void FreshStartIsWithinTheTrialAndNotRegistered()
        {
            Assert.False(Env.IsTrialEnd());
            Assert.False(Env.IsRegisterd());
            Assert.Equal(DateTime.Today.AddDays(30), Env.TrialEndDate().Date);
        }

        [Fact]
        public void AFreshSetupIniKeepsTheFirstStartsTrial()
        {
            DateTime trialEnd = Env.TrialEndDate();
            // After the pause a new stamp would differ, so equal end dates show load() kept the
            // first start's trial even though Setup.ini was replaced by the shipped copy.
            System.Threading.Thread.Sleep(1000);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Setup.ini"), "Setup.ini", true);
            Env.load();

            Assert.Equal(trialEnd, Env.TrialEndDate());
            Assert.False(Env.IsTrialEnd());
        }

        [Fact]
        public void ATamperedFirstHashEndsTheTrial()
        {
            var ini = new IniDocument();
            ini.Load("Setup.ini");
            // No load() follows the save, so IsTrialEnd reads the altered FirstHash from the file
            // itself.
            ini.Sections["SYSTEM"].Parameters["FirstHash"].Value = "0123456789abcdef0123456789abcdef";
            ini.Save("Setup.ini");
            Assert.True(Env.IsTrialEnd());
        }

        [Fact]
        public void PasswordsAreStoredSaltedAndHashedAndOldPlainOnesStillMatch()
        {
            string stored = Env.MakePasswordHash("secret");
            Assert.DoesNotContain("secret", stored);
            // Two hashes of one password differ, so each carries its own salt, and typing the
            // stored string as the password fails.
            Assert.NotEqual(stored, Env.MakePasswordHash("secret"));
            Assert.True(Env.CheckPassword(stored, "secret"));
            Assert.False(Env.CheckPassword(stored, "Secret"));
            Assert.False(Env.CheckPassword(stored, stored));
            // a user saved as plain text by an earlier version still logs in
            Assert.True(Env.CheckPassword("secret", "secret"));
            Assert.False(Env.CheckPassword("secret", "Secret"));
        }

        [Fact]
        public void ActivationRefusesMalformedKeysWithoutTheNetwork()
        {
            // Each part must be four digits, so a short part or a letter is refused.
            Assert.False(Activation.CheckKey("123", "4567", "8901", "2345"));
            Assert.False(Activation.CheckKey("12a4", "4567", "8901", "2345"));
            // 12+34 + 56+78 + 90+12 + 34 = 316, and 316 % 77 = 8, not 56
            Assert.False(Activation.CheckKey("1234", "5678", "9012", "3456"));
            Assert.Equal(Activation.RESULT_CODE.CHECKSUM_ERROR, Activation.DoActivate("1234", "5678", "9012", "3456"));
        }

        [Fact]
        public void CalcCostAddsNightAndEarlyMorningPremiums()
        {
            Env.DayStart = 5;
            Env.Soucho = false;
            Env.ShinyaWarimashiRitsu = 25;
            // CalcCost(start, hours, rate): hours 9 to 11 carry no premium.
            Assert.Equal(3 * 1000, Env.CalcCost(9, 3, 1000));
            // 21 plain, 22 and 23 at +25 %
            Assert.Equal(1000 + 2 * 1250, Env.CalcCost(21, 3, 1000));
            // 2 o'clock is before DayStart, so it is hour 26 of the same business day
            Assert.Equal(2 * 1250, Env.CalcCost(2, 2, 1000));

            Env.ShinyaWarimashiRitsu = 0;
            Env.ShinyaWarimashiGaku = 300;
            // With the rate at 0 the fixed amount applies: hour 21 is 1000 and hour 22 is 1300.
            Assert.Equal(1000 + 1300, Env.CalcCost(21, 2, 1000));

            Env.Soucho = true;
            Env.SouchoStart = 5;
            Env.SouchoEnd = 7;
            Env.SouchoRitsu = 10;
            // Early hours run from SouchoStart up to but not including SouchoEnd, so hours 5 and 6
            // cost 1100 each at +10 % and hour 7 is plain.
            Assert.Equal(2 * 1100 + 1000, Env.CalcCost(5, 3, 1000));
            Env.SouchoRitsu = 0;
            Env.SouchoGaku = 50;
            // Again the amount replaces a 0 rate, so hour 6 is 1050.
            Assert.Equal(1050 + 1000, Env.CalcCost(6, 2, 1000));
        }

        [Fact]
        public void ClosingAndOpeningDaysFollowShimebi()
        {
            Env.Shimebi = 31;
            // A Shimebi past the month's end closes on the month's last day, so the period is all
            // of February.
            Assert.Equal(new DateTime(2026, 2, 28), Env.GetShimebi(new DateTime(2026, 2, 10)));
            Assert.Equal(new DateTime(2026, 2, 1), Env.GetKaishibi(new DateTime(2026, 2, 10)));

            Env.Shimebi = 20;
            // With Shimebi 20, dates up to the 20th belong to the period that began on the
            // previous month's 21st, and the 21st starts the next period.
            Assert.Equal(new DateTime(2026, 3, 20), Env.GetShimebi(new DateTime(2026, 3, 10)));
            Assert.Equal(new DateTime(2026, 2, 21), Env.GetKaishibi(new DateTime(2026, 3, 10)));
            Assert.Equal(new DateTime(2026, 4, 20), Env.GetShimebi(new DateTime(2026, 3, 21)));
            Assert.Equal(new DateTime(2026, 3, 21), Env.GetKaishibi(new DateTime(2026, 3, 21)));
        }

        [Fact]
        public void SequencesCountUpEachOnTheirOwn()
        {
            // Each SEQUENCE kind counts up from 1 on its own.
            Assert.Equal(1, Env.GetSequence(Env.SEQUENCE.ShiftID));
            Assert.Equal(2, Env.GetSequence(Env.SEQUENCE.ShiftID));
            Assert.Equal(1, Env.GetSequence(Env.SEQUENCE.UserID));
        }

        [Fact]
        public void HolidaysAndEventsAreSavedListedAndRemoved()
        {
            var day = new DateTime(2026, 5, 5);
            Env.SaveHoliday(new Holiday() { Date = day, Desc = "こどもの日", Event = false });
            Env.SaveHoliday(new Holiday() { Date = day, Desc = "セール", Event = true });
            Env.SaveHoliday(new Holiday() { Date = new DateTime(2026, 1, 1), Desc = "元日", Event = false });
            Env.SaveHoliday(new Holiday() { Date = new DateTime(2027, 1, 1), Desc = "元日", Event = false });
            Env.SaveHoliday(new Holiday() { Date = day, Desc = "大売出し", Event = true });

            // A holiday and an event are kept apart for each date, and the later event replaced
            // the earlier one.
            Assert.Equal("こどもの日", Env.GetHoliday(day).Desc);
            Assert.Equal("大売出し", Env.GetEvent(day).Desc);
            // A date with nothing saved gives back a Holiday with no Desc, not null.
            Assert.Null(Env.GetHoliday(day.AddDays(1)).Desc);
            var year = Env.GetHolidayByYear(2026);
            // The 2027 entry is left out and dates come in order; Desc is sorted first because the
            // order of the two May 5 entries isn't fixed.
            Assert.Equal(new[] { new DateTime(2026, 1, 1), day, day }, year.Select(h => h.Date));
            Assert.Equal(new[] { "こどもの日", "元日", "大売出し" }, year.Select(h => h.Desc).OrderBy(d => d));

            // Removing with Event true deletes only the event.
            Env.RemoveHoliday(new Holiday() { Date = day, Event = true });
            Assert.Null(Env.GetEvent(day).Desc);
            Assert.Equal("こどもの日", Env.GetHoliday(day).Desc);
        }

        [Fact]
        public void CheckMaxRowRefusesFewerRowsThanStoredShiftsUse()
        {
            Assert.True(Env.CheckMaxRow(1));
            var db = new Database(Env.DatabaseName);
            db.Shifts.InsertOnSubmit(new Shifts() { ID = 1, Date = new DateTime(2026, 12, 14), Start = 9, Len = 2, Row = 6, Cost = 0 });
            db.SubmitChanges();
            // A stored Row 6 needs 7 rows per day, so 5 is refused.
            Assert.False(Env.CheckMaxRow(5));
            Assert.True(Env.CheckMaxRow(7));
        }
    }
}
