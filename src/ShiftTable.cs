/*
 * Holds one week of shifts in memory as rows of 24 hour cells, loaded from and saved to the Shifts
 * table. LoadShift first saves pending changes of the shown week, then rebuilds the rows of each
 * day and the shift-to-worker map. Edits through SetShiftId, MoveShift, RemoveShift, SetWorkerId
 * and InsertRow change memory only and set changed, and SaveShift writes the week back. A shift is
 * a run of equal IDs within one row, so its start, length and day are found by scanning cells
 * rather than stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ShiftWork
{
    /// <summary>
    /// コピー用のシフト情報（row はその日の中の行、weekday は月曜日が 0）
    /// </summary>
    public class ShiftInfo
    {
        public int col;
        public int row;
        public int len;
        public int wid;
        public int weekday;
    }

    /// <summary>
    /// 表示中の１週間分のシフト表。行は月曜日の行から順に週全体で通し番号になり、
    /// 列 c は時刻 (c + Env.DayStart) % 24 を表す。セルにはシフトID（なければ 0）が入る。
    /// </summary>
    public class ShiftTable
    {
        /// <summary>
        /// LoadShift stores the given date as is; every day number in this class is a count of
        /// whole days from it.
        /// </summary>
        private DateTime monday;
        /// <summary>
        /// One 24-element array per row, the rows of all seven days in sequence; rowCounts[d] says
        /// how many belong to day d.
        /// </summary>
        private List<int[]> cells = new List<int[]>();
        private int[] rowCounts = new int[7];
        // シフトID → 従業員ID（割り当てなしは 0）
        private Dictionary<int, int> workers = new Dictionary<int, int>();
        // 最後の読み込みか保存のあとに変更があったか、その間に RemoveShift で消したシフトID
        private bool changed;
        private List<int> removed = new List<int>();

        /// <summary>
        /// 月曜日から７日分のシフトをデータベースから読み込む（表示中の週の未保存の変更は先に保存する）
        /// </summary>
        public void LoadShift(DateTime date)
        {
            // SaveShift works on the old monday and the old cells, so it must run before monday is
            // replaced and the collections are cleared, or pending edits would be lost.
            SaveShift();
            monday = date;
            DateTime end = monday.AddDays(7);
            Database db = new Database(Env.DatabaseName);
            var shifts = db.Shifts.Where(s => s.Date >= monday && s.Date < end).ToList();
            cells.Clear();
            workers.Clear();
            for (int day = 0; day < 7; day++)
            {
                // 登録済みの行が最高行数を超えていればその分だけ行を増やす
                rowCounts[day] = Env.MaxRow;
                // Example: MaxRow 3 and a stored shift on this day in Row 4 gives 5 rows, so the
                // shift keeps its own row.
                foreach (var s in shifts.Where(s => (s.Date - monday).Days == day))
                {
                    rowCounts[day] = Math.Max(rowCounts[day], s.Row + 1);
                }
                for (int i = 0; i < rowCounts[day]; i++) cells.Add(new int[24]);
            }
            foreach (var s in shifts)
            {
                // Rows of earlier days come first, so the day's first row plus the stored Row
                // gives the row in the week.
                int row = GetRowNum(s.Date) + s.Row;
                // Example: DayStart 6 and Start 4 give column 22; any part of a stored shift past
                // column 23 is cut off by SetShiftId.
                SetShiftId((s.Start + 24 - Env.DayStart) % 24, row, s.ID, s.Len);
                // Replaces the 0 that SetShiftId entered for the new ID; changed is cleared after
                // this loop because SetShiftId sets it.
                workers[s.ID] = s.WorkerID ?? 0;
            }
            changed = false;
        }

        /// <summary>
        /// 表示中の週に変更があればデータベースに書き戻す（ほかの週と、表にない行のうち
        /// RemoveShift で消していないものには触れない）
        /// </summary>
        public void SaveShift()
        {
            if (!changed) return;
            DateTime end = monday.AddDays(7);
            Database db = new Database(Env.DatabaseName);
            var stored = db.Shifts.Where(s => s.Date >= monday && s.Date < end).ToList();
            for (int day = 0; day < 7; day++)
            {
                DateTime date = monday.AddDays(day);
                // Every ID still in the grid is written back, and an ID with no stored row of this
                // week is inserted as a new row.
                foreach (int id in GetShiftIds(date))
                {
                    Shifts si = stored.FirstOrDefault(s => s.ID == id);
                    if (si == null)
                    {
                        si = new Shifts() { ID = id };
                        db.Shifts.InsertOnSubmit(si);
                    }
                    // info.row is the row within that day, the same meaning LoadShift gives Row.
                    ShiftInfo info = GetShiftInfo(id);
                    si.Date = date;
                    // Inverse of LoadShift's mapping: column 22 with DayStart 6 gives Start 4.
                    si.Start = (info.col + Env.DayStart) % 24;
                    si.Len = info.len;
                    si.Row = info.row;
                    si.WorkerID = info.wid == 0 ? (int?)null : info.wid;
                    Worker worker = info.wid == 0 ? null : WorkerMgr.GetWorkerById(info.wid);
                    // The worker's hourly rate is used, or Env.HyojyunTanka when there is no
                    // worker or the lookup gives null.
                    si.Cost = Env.CalcCost(si.Start, si.Len, worker == null ? Env.HyojyunTanka : worker.jikyu);
                }
            }
            // Only IDs removed with RemoveShift are deleted, and only if they are stored rows of
            // this week; a shift removed before it was ever saved has no row to delete.
            db.Shifts.DeleteAllOnSubmit(stored.Where(s => removed.Contains(s.ID)));
            // Inserts, updates and deletes go in one SubmitChanges, which LINQ to SQL runs in a
            // single transaction when none is open; if it throws, changed and removed keep their
            // values because the lines below do not run.
            db.SubmitChanges();
            changed = false;
            removed.Clear();
        }

        public int GetNewShiftId()
        {
            // Each call draws the next value from Env's shift sequence; the grid itself assigns no
            // IDs.
            return Env.GetSequence(Env.SEQUENCE.ShiftID);
        }

        /// <summary>
        /// セルのシフトID（表の外は 0）
        /// </summary>
        public int GetShiftId(int col, int row)
        {
            // Outside the table the result is 0, the same as an empty cell, so callers can probe
            // neighbouring cells without bounds checks.
            if (col < 0 || col >= 24 || row < 0 || row >= cells.Count) return 0;
            return cells[row][col];
        }

        public int GetShiftId(Point pos)
        {
            // Coordinates are truncated toward zero, so an X of -0.5 becomes column 0 and counts
            // as inside.
            return GetShiftId((int)pos.X, (int)pos.Y);
        }

        /// <summary>
        /// col から len 時間分のセルに id を入れる（id が 0 ならセルを空ける）
        /// </summary>
        public void SetShiftId(int col, int row, int id, int len)
        {
            // A row outside the table is ignored, but columns are clipped: a start of -2 with
            // length 5 fills columns 0 to 2.
            if (row < 0 || row >= cells.Count) return;
            for (int c = Math.Max(col, 0); c < col + len && c < 24; c++)
            {
                cells[row][c] = id;
            }
            // A new nonzero ID is entered with worker 0, so GetWorkerId and RemoveShift recognise
            // it.
            if (id != 0 && !workers.ContainsKey(id)) workers[id] = 0;
            changed = true;
        }

        public int GetShiftLength(int id)
        {
            // Counts matching cells over the whole week, so the result is the shift's length only
            // while its ID fills a single run; a shift clipped at column 23 counts only its
            // visible cells.
            return cells.Sum(r => r.Count(c => c == id));
        }

        /// <summary>
        /// シフトの先頭のセル（見つからなければ -1,-1）
        /// </summary>
        public Point FindShift(int id)
        {
            for (int row = 0; row < cells.Count; row++)
            {
                // Rows are searched from the top and each row from the left, so the first hit is
                // the shift's leftmost cell.
                int col = Array.IndexOf(cells[row], id);
                if (col >= 0) return new Point(col, row);
            }
            return new Point(-1, -1);
        }

        public int GetWorkerId(int id)
        {
            int wid;
            return workers.TryGetValue(id, out wid) ? wid : 0;
        }

        public void SetWorkerId(int id, int wid)
        {
            workers[id] = wid;
            changed = true;
        }

        public void RemoveShift(int id)
        {
            // Unknown IDs, including ones already removed, are ignored, so repeated calls add an
            // ID to removed only once.
            if (!workers.ContainsKey(id)) return;
            Point pos = FindShift(id);
            // An ID that is in workers but not in the grid gives (-1,-1), and SetShiftId ignores
            // row -1.
            SetShiftId((int)pos.X, (int)pos.Y, 0, GetShiftLength(id));
            workers.Remove(id);
            removed.Add(id);
        }

        public void MoveShift(int id, Point pos)
        {
            // The length must be measured before the old cells are cleared, since afterwards the
            // count would be 0.
            int len = GetShiftLength(id);
            Point old = FindShift(id);
            // Clearing first lets the new place overlap the old one; setting first and then
            // clearing would wipe the shared cells of, say, a 3-hour shift moved one column right.
            SetShiftId((int)old.X, (int)old.Y, 0, len);
            SetShiftId((int)pos.X, (int)pos.Y, id, len);
        }

        /// <summary>
        /// その日のシフトID（行順、時刻順）
        /// </summary>
        public List<int> GetShiftIds(DateTime date)
        {
            int first = GetRowNum(date);
            // Distinct keeps the first appearance of each ID, so the list runs in row order and by
            // column within a row.
            return cells.Skip(first).Take(GetRowCount(date))
                        .SelectMany(r => r).Where(id => id != 0).Distinct().ToList();
        }

        public ShiftInfo GetShiftInfo(int id)
        {
            Point pos = FindShift(id);
            DateTime? date = GetDate(pos);
            // A shift not in the grid gives position (-1,-1) and a null date, so the info falls
            // back to day 0 with col -1, row -1 and length 0.
            int day = date == null ? 0 : (date.Value - monday).Days;
            return new ShiftInfo()
            {
                col = (int)pos.X,
                row = (int)pos.Y - GetRowNum(monday.AddDays(day)),
                len = GetShiftLength(id),
                wid = GetWorkerId(id),
                weekday = day
            };
        }

        /// <summary>
        /// セルの行の日付（表の外は null）
        /// </summary>
        public DateTime? GetDate(Point pos)
        {
            int row = (int)pos.Y;
            if (row < 0) return null;
            for (int day = 0; day < 7; day++)
            {
                // Example: with 3 Monday rows and 4 Tuesday rows, row 5 is not below 3, leaving 2,
                // which is below 4, so the row is on Tuesday.
                if (row < rowCounts[day]) return monday.AddDays(day);
                row -= rowCounts[day];
            }
            // A row past the last day's rows has no date.
            return null;
        }

        /// <summary>
        /// その日の最初の行（週全体の通し番号）
        /// </summary>
        public int GetRowNum(DateTime date)
        {
            // Sums the row counts of the days before date; with 3 rows on Monday and 4 on Tuesday,
            // Wednesday starts at row 7. A date before monday gives 0, because Take of a negative
            // count is empty.
            return rowCounts.Take((date - monday).Days).Sum();
        }

        public int GetRowCount(DateTime date)
        {
            int day = (date - monday).Days;
            return day >= 0 && day < 7 ? rowCounts[day] : 0;
        }

        /// <summary>
        /// その日の最後に１行追加する（後の日は１行ずつ下がる）
        /// </summary>
        public void InsertRow(DateTime date)
        {
            // The date must fall within the shown week, since rowCounts is indexed by its day
            // number.
            int day = (date - monday).Days;
            // Inserting at the end of the day moves every later row down by one, so later days'
            // shifts move with their rows and no cells need copying.
            cells.Insert(GetRowNum(date) + GetRowCount(date), new int[24]);
            rowCounts[day]++;
            changed = true;
        }

        /// <summary>
        /// シフトの従業員が同じ日に時間の重なる別のシフトを持っているか
        /// </summary>
        public bool IsCross(int shiftid, int workerid)
        {
            return IsCross(FindShift(shiftid), shiftid, workerid);
        }

        /// <summary>
        /// シフトを pos に移したとき、従業員の同じ日の別のシフトと時間が重なるか
        /// </summary>
        public bool IsCross(Point pos, int shiftid, int workerid)
        {
            return IsCross(pos, GetShiftLength(shiftid), workerid, shiftid);
        }

        /// <summary>
        /// pos から len 時間の新しいシフトが、従業員の同じ日のシフトと時間が重なるか
        /// </summary>
        public bool IsCross2(Point pos, int len, int workerid)
        {
            return IsCross(pos, len, workerid, 0);
        }

        private bool IsCross(Point pos, int len, int workerid, int shiftid)
        {
            DateTime? date = GetDate(pos);
            // With no worker, or a position outside the table, nothing counts as overlapping.
            if (workerid == 0 || date == null) return false;
            foreach (int id in GetShiftIds(date.Value))
            {
                // The shift itself is skipped so it cannot clash with itself; IsCross2 passes 0,
                // which is never an ID in the grid.
                if (id == shiftid || GetWorkerId(id) != workerid) continue;
                int start = (int)FindShift(id).X;
                // Columns [start, start+length) and [pos.X, pos.X+len) are tested as half-open
                // ranges: an existing shift over 8 to 11 and a new one at 11 with length 2 do not
                // overlap, since 11 < 11 fails.
                if (start < pos.X + len && pos.X < start + GetShiftLength(id)) return true;
            }
            return false;
        }
    }
}
