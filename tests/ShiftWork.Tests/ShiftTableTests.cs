/*
 * Checks ShiftTable, the week grid of shift cells, against a fresh database holding worker 7 at a
 * rate of 1000. Columns are hours, with column 4 at 9 o'clock and column 16 at 21 o'clock here.
 * Each day is a band of MaxRow (5) rows starting from Monday at row 0, so a day begins at row 5 ×
 * its weekday. LoadShift saves pending edits before reading a week, SaveShift stores day-relative
 * rows with their costs, and rows outside the week or written straight to the database are left
 * alone.
 */
using System;
using System.Linq;
using System.Windows;
using ShiftWork;
using Xunit;

namespace ShiftWork.Tests
{
    public class ShiftTableTests : ProgramFolder
    {
        private static readonly DateTime Monday = new DateTime(2026, 12, 14);
        private readonly ShiftTable table = new ShiftTable();

        public ShiftTableTests()
        {
            WorkerMgr.AddNewWorker(new Worker(7, "佐藤", true, 1000, 1, 20, null));
            WorkerMgr.LoadWorkers();
            table.LoadShift(Monday);
        }

        /// <summary>
        /// Paints a new id over len cells from (col, row) and assigns worker wid unless it is 0.
        /// </summary>
        private int Draw(int col, int row, int len, int wid)
        {
            int id = table.GetNewShiftId();
            table.SetShiftId(col, row, id, len);
            if (wid > 0) table.SetWorkerId(id, wid);
            return id;
        }

        /// <summary>
        /// Writes a row straight to the database, bypassing the table.
        /// </summary>
        private static void Store(Shifts shift)
        {
            var db = new Database(Env.DatabaseName);
            db.Shifts.InsertOnSubmit(shift);
            db.SubmitChanges();
        }

        [Fact]
        public void ASavedWeekLoadsBackWithClockHoursRowsAndCosts()
        {
            Store(new Shifts() { ID = 100, Date = Monday.AddDays(7), Start = 9, Len = 1, Row = 0, Cost = 800 });
            int morning = Draw(4, 1, 3, 7);
            // Wednesday starts at row 10. With no worker the standard rate 800 applies, so 21
            // o'clock costs 800 and 22 and 23 o'clock cost 1000 each.
            int night = Draw(16, table.GetRowNum(Monday.AddDays(2)), 3, 0);
            table.SaveShift();

            var stored = new Database(Env.DatabaseName).Shifts.ToDictionary(s => s.ID);
            Assert.Equal(Monday, stored[morning].Date);
            Assert.Equal(9, stored[morning].Start);
            Assert.Equal(1, stored[morning].Row);
            Assert.Equal(7, stored[morning].WorkerID);
            Assert.Equal(3 * 1000, stored[morning].Cost);
            Assert.Equal(Monday.AddDays(2), stored[night].Date);
            Assert.Equal(21, stored[night].Start);
            // Rows are stored per day, so Wednesday's grid row 10 becomes 0.
            Assert.Equal(0, stored[night].Row);
            // A shift with no worker is stored as null but reads back from the table as 0.
            Assert.Null(stored[night].WorkerID);
            Assert.Equal(800 + 2 * 1000, stored[night].Cost);

            var loaded = new ShiftTable();
            loaded.LoadShift(Monday);
            Assert.Equal(morning, loaded.GetShiftId(4, 1));
            Assert.Equal(3, loaded.GetShiftLength(morning));
            Assert.Equal(7, loaded.GetWorkerId(morning));
            Assert.Equal(new Point(16, 10), loaded.FindShift(night));
            Assert.Equal(0, loaded.GetWorkerId(night));

            loaded.RemoveShift(morning);
            loaded.SaveShift();
            // Only the removed shift is deleted, and shift 100 in the next week stays.
            Assert.Equal(new[] { night, 100 }, new Database(Env.DatabaseName).Shifts.Select(s => s.ID).OrderBy(i => i).ToArray());
        }

        private static int[] StoredIds()
        {
            return new Database(Env.DatabaseName).Shifts.Select(s => s.ID).OrderBy(i => i).ToArray();
        }

        [Fact]
        public void APastedShiftSurvivesTheRedrawThatReloadsTheWeek()
        {
            int id = Draw(4, table.GetRowNum(Monday.AddDays(3)), 3, 7);
            // Reloading the same week, as a redraw does, saves the shift first, so it comes back
            // with its worker.
            table.LoadShift(Monday);

            Assert.Equal(new[] { id }, table.GetShiftIds(Monday.AddDays(3)));
            Assert.Equal(7, table.GetWorkerId(id));
            Assert.Equal(new[] { id }, StoredIds());
        }

        [Fact]
        public void AnEditIsSavedWhenAnotherWeekIsLoaded()
        {
            int id = Draw(4, 0, 3, 7);
            // Changing weeks saves the edit, and the new week starts empty.
            table.LoadShift(Monday.AddDays(7));

            Assert.Equal(new[] { id }, StoredIds());
            Assert.Empty(table.GetShiftIds(Monday.AddDays(7)));
        }

        [Fact]
        public void RowsInsertedStraightIntoTheDatabaseAfterRemoveShiftSurviveTheReload()
        {
            DateTime tuesday = Monday.AddDays(1);
            int kept = Draw(4, 0, 3, 7);
            int pastedOver = Draw(4, table.GetRowNum(tuesday), 3, 7);
            table.SaveShift();

            // The table drops the shift while the database swaps it for 300 directly; the save
            // inside LoadShift must neither delete 300 nor restore the removed shift.
            table.RemoveShift(pastedOver);
            var db = new Database(Env.DatabaseName);
            db.Shifts.DeleteAllOnSubmit(db.Shifts.Where(s => s.ID == pastedOver));
            db.Shifts.InsertOnSubmit(new Shifts() { ID = 300, Date = tuesday, Start = 12, Len = 2, Row = 1, Cost = 1600 });
            db.SubmitChanges();
            table.LoadShift(Monday);

            Assert.Equal(new[] { 300 }, table.GetShiftIds(tuesday));
            Assert.Equal(new[] { kept, 300 }, StoredIds());
        }

        [Fact]
        public void SavingWithNoChangesLeavesReplacedRowsAsTheyAre()
        {
            Draw(4, 0, 3, 7);
            table.SaveShift();
            var db = new Database(Env.DatabaseName);
            db.Shifts.DeleteAllOnSubmit(db.Shifts);
            db.Shifts.InsertOnSubmit(new Shifts() { ID = 1, Date = Monday, Start = 12, Len = 2, Row = 2, Cost = 1600 });
            db.SubmitChanges();

            // Nothing has changed since the last save, so this save writes nothing and the row put
            // in directly keeps Start 12 and Row 2.
            table.SaveShift();
            var stored = new Database(Env.DatabaseName).Shifts.Single();
            Assert.Equal(new[] { 1, 12, 2 }, new[] { stored.ID, stored.Start, stored.Row });
        }

        [Fact]
        public void EachDayHasMaxRowRowsAndInsertRowMovesLaterDaysDown()
        {
            Assert.All(Enumerable.Range(0, 7), d => Assert.Equal(5, table.GetRowCount(Monday.AddDays(d))));
            int wednesday = Draw(0, table.GetRowNum(Monday.AddDays(2)), 2, 0);
            Assert.Equal(10, table.GetRowNum(Monday.AddDays(2)));

            // Tuesday gains a sixth row, so Wednesday and its shift move down one and row 10
            // becomes Tuesday's.
            table.InsertRow(Monday.AddDays(1));
            Assert.Equal(6, table.GetRowCount(Monday.AddDays(1)));
            Assert.Equal(11, table.GetRowNum(Monday.AddDays(2)));
            Assert.Equal(Monday.AddDays(1), table.GetDate(new Point(0, 10)));
            Assert.Equal(new Point(0, 11), table.FindShift(wednesday));

            Store(new Shifts() { ID = 200, Date = Monday.AddDays(3), Start = 9, Len = 1, Row = 7, Cost = 800 });
            // Row 7 makes LoadShift give Thursday 8 rows; Thursday starting at 15 = 3 × 5 shows
            // the reload dropped Tuesday's extra row.
            table.LoadShift(Monday);
            Assert.Equal(8, table.GetRowCount(Monday.AddDays(3)));
            Assert.Equal(new Point(4, 15 + 7), table.FindShift(200));
        }

        [Fact]
        public void CellsAreSetClearedMovedAndRemoved()
        {
            int id = Draw(2, 3, 4, 7);
            // Four cells from column 2 cover columns 2 to 5.
            Assert.Equal(id, table.GetShiftId(new Point(5, 3)));
            Assert.Equal(0, table.GetShiftId(6, 3));
            Assert.Equal(new Point(2, 3), table.FindShift(id));
            Assert.Equal(4, table.GetShiftLength(id));

            // Painting id 0 clears the cells.
            table.SetShiftId(2, 3, 0, 4);
            Assert.Equal(0, table.GetShiftId(2, 3));
            table.SetShiftId(2, 3, id, 4);

            // MoveShift carries the length and the worker to the new top-left cell.
            table.MoveShift(id, new Point(10, 12));
            Assert.Equal(0, table.GetShiftId(2, 3));
            Assert.Equal(new Point(10, 12), table.FindShift(id));
            Assert.Equal(4, table.GetShiftLength(id));
            Assert.Equal(7, table.GetWorkerId(id));

            // An unknown id is ignored.
            table.RemoveShift(id + 1);
            Assert.Equal(id, table.GetShiftId(10, 12));
            table.RemoveShift(id);
            Assert.Equal(0, table.GetShiftId(10, 12));
            Assert.Equal(0, table.GetShiftLength(id));

            // Columns run 0 to 23 and rows 0 to 34 (7 × 5), and any cell outside them reads 0.
            Assert.Equal(0, table.GetShiftId(new Point(-1, 0)));
            Assert.Equal(0, table.GetShiftId(24, 0));
            Assert.Equal(0, table.GetShiftId(0, 35));
        }

        [Fact]
        public void ShiftInfoAndDatesOfALaterDay()
        {
            DateTime saturday = Monday.AddDays(5);
            // Saturday starts at row 25, so this shift sits on row 27.
            int id = Draw(6, table.GetRowNum(saturday) + 2, 2, 7);

            Assert.Equal(new[] { id }, table.GetShiftIds(saturday));
            Assert.Empty(table.GetShiftIds(saturday.AddDays(-1)));
            ShiftInfo info = table.GetShiftInfo(id);
            // ShiftInfo gives the row within the day and the weekday counted from Monday as 0.
            Assert.Equal(new[] { 6, 2, 2, 7, 5 }, new[] { info.col, info.row, info.len, info.wid, info.weekday });

            Assert.Equal(saturday, table.GetDate(new Point(6, 27)));
            Assert.Null(table.GetDate(new Point(0, 35)));
            Assert.Null(table.GetDate(new Point(0, -1)));
        }

        [Fact]
        public void IsCrossFindsTheSameWorkerOverlappingOnTheSameDay()
        {
            // Worker 7 holds Monday columns 4–7, 6–8 and 9–10, and Tuesday columns 4–7.
            int first = Draw(4, 0, 4, 7);
            int overlapping = Draw(6, 1, 3, 7);
            int touching = Draw(9, 2, 2, 7);
            int tuesday = Draw(4, 5, 4, 7);

            Assert.True(table.IsCross(overlapping, 7));
            // Spans that only touch don't cross, and neither do shifts on another day or for
            // another worker.
            Assert.False(table.IsCross(touching, 7));
            Assert.False(table.IsCross(tuesday, 7));
            Assert.False(table.IsCross(overlapping, 8));

            // This overload places the shift at the given cell first: at (5, 2) it overlaps first,
            // at (5, 7) it overlaps the Tuesday shift, and with worker 0 it doesn't cross.
            Assert.True(table.IsCross(new Point(5, 2), touching, 7));
            Assert.True(table.IsCross(new Point(5, 7), touching, 7));
            Assert.False(table.IsCross(new Point(12, 7), touching, 7));
            Assert.False(table.IsCross(new Point(5, 2), touching, 0));

            // IsCross2 checks a new span of the given length: columns 0–4 reach column 4 of first,
            // columns 0–3 don't, and Wednesday's row 12 is empty.
            Assert.True(table.IsCross2(new Point(0, 3), 5, 7));
            Assert.False(table.IsCross2(new Point(0, 3), 4, 7));
            Assert.False(table.IsCross2(new Point(0, 12), 5, 7));
        }
    }
}
