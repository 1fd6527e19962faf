/*
 * Keeps the staff list and its display order in step with the database's Workers table.
 * LoadWorkers caches every row, sorted by OrderNum, in a static list that GetWorkers and
 * GetWorkerById read. The writing methods each open their own Database, change rows and submit,
 * without touching the cached list, so the cache shows their changes only after LoadWorkers runs
 * again. The update and swap methods treat OrderNum as consecutive positions for enabled staff,
 * with null for disabled staff.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ShiftWork
{
    static class WorkerMgr
    {
        /// <summary>
        /// Null until LoadWorkers runs, so GetWorkers and GetWorkerById depend on it being called
        /// first.
        /// </summary>
        private static List<Worker> workers;

        /// <summary>
        /// Replaces the cached list with a new one on each call, so an empty table leaves an empty
        /// list rather than null.
        /// </summary>
        public static void LoadWorkers()
        {
            workers = new List<Worker>();
            Database db = new Database(Env.DatabaseName);
            var query = from w in db.Workers orderby w.OrderNum select w;
            if (query.Count() > 0)
            {
                Worker wk;
                foreach (var row in query)
                {
                    wk = new Worker(row.ID, row.Name, row.Enable, row.Jikyu, row.Color,row.Age,row.ImagePath);
                    workers.Add(wk);
                }
            }
        }

        /// <summary>
        /// Returns the cached list itself, not a copy, so every caller shares the same instance.
        /// </summary>
        public static List<Worker> GetWorkers()
        {
            return workers;
        }

        public static void AddNewWorker(Worker wk)
        {
            Database db = new Database(Env.DatabaseName);
            Workers worker = new Workers();
            worker.ID = wk.id;
            worker.Name = wk.name;
            worker.Jikyu = wk.jikyu;
            worker.Age = wk.age;
            worker.Color = wk.colorid;
            worker.Enable = wk.enable;
            worker.ImagePath = wk.imagepath;
            // New staff go after the current highest OrderNum; an empty table, or one of retired
            // staff only, starts the order at 0.
            var query = from w in db.Workers select w.OrderNum;
            if (query.Count() == 0)
            {
                worker.OrderNum = 0;
            }
            else
            {
                worker.OrderNum = (query.Max() ?? -1) + 1;
            }
            db.Workers.InsertOnSubmit(worker);
            db.SubmitChanges();
        }

        /// <summary>
        /// Searches the cached list in order and returns null when no worker has that id.
        /// </summary>
        public static Worker GetWorkerById(int id)
        {
            foreach (Worker worker in workers)
            {
                if (worker.id == id) return worker;
            }
            return null;
        }

        /// <summary>
        /// Copies the edited fields onto the stored row matching wk.id. Enable is written last
        /// because the re-enable branch reads the stored old value to tell whether the worker was
        /// disabled before.
        /// </summary>
        public static void UpdateWorker(Worker wk)
        {
            Database db = new Database(Env.DatabaseName);
            var query = from w in db.Workers where w.ID == wk.id select w;
            query.First().Name = wk.name;
            query.First().Jikyu = wk.jikyu;
            query.First().Color = wk.colorid;
            query.First().Age = wk.age;
            query.First().ImagePath = wk.imagepath;
            // Disabling closes the gap in the order. With orders 0, 1, 2, 3 and the worker at 1
            // disabled, the rows at 2 and 3 become 1 and 2, and this row's order is cleared to
            // null.
            if (wk.enable == false)
            {
                var queryEnabledWorker = from w in db.Workers where w.OrderNum > query.First().OrderNum orderby w.OrderNum select w;
                foreach (Workers enWorker in queryEnabledWorker)
                {
                    enWorker.OrderNum = enWorker.OrderNum - 1;
                }
                query.First().OrderNum = null;
            }
            else
            {
                // Only a switch from disabled to enabled gets a new order, placed after the
                // highest enabled one. Enabled orders 0 to 2 give 3, and no enabled staff gives -1
                // + 1 = 0.
                if (query.First().Enable == false)
                {
                    var queryMax = from w in db.Workers where w.Enable == true select w.OrderNum;
                    int? max = queryMax.Max();
                    query.First().OrderNum = (max ?? -1) + 1;
                }
            }
            query.First().Enable = wk.enable;
           
            db.SubmitChanges();
        }

        /// <summary>
        /// Moves the worker one place earlier by swapping OrderNum with the row holding the next
        /// lower value. Position 0 and a null order are left unchanged.
        /// </summary>
        public static void OrderDecrement(int id)
        {
            Database db = new Database(Env.DatabaseName);
            var query = from w in db.Workers where w.ID == id select w;
            if (query.Count() != 0)
            {
                if (query.First().OrderNum != 0 && query.First().OrderNum != null)
                {
                    var combiQuery = from w in db.Workers where w.OrderNum == query.First().OrderNum - 1 select w;
                    // The neighbour takes the old value before this row's value is lowered;
                    // otherwise both rows would hold the same number. A worker at 3 and a
                    // neighbour at 2 become 2 and 3.
                    combiQuery.First().OrderNum = query.First().OrderNum;
                    query.First().OrderNum = query.First().OrderNum - 1;
                    db.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Moves the worker one place later by swapping with the row at OrderNum + 1, unless it
        /// already holds the highest enabled order.
        /// </summary>
        public static void OrderIncrement(int id)
        {
            Database db = new Database(Env.DatabaseName);
            var query = from w in db.Workers where w.ID == id select w;
            var queryMax = from w in db.Workers where w.Enable == true select w.OrderNum;
            if (query.Count() != 0)
            {
                if (query.First().OrderNum != queryMax.Max())
                {
                    var combiQuery = from w in db.Workers where w.OrderNum == query.First().OrderNum + 1 select w;
                    combiQuery.First().OrderNum = query.First().OrderNum;
                    query.First().OrderNum = query.First().OrderNum + 1;
                    db.SubmitChanges();
                }
            }
        }
    }
}
