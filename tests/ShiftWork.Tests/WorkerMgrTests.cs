/*
 * Tests WorkerMgr's order of enabled workers. New workers join at the end, disabling one closes
 * the gap, and re-enabling puts it last. OrderIncrement and OrderDecrement swap a worker with its
 * later or earlier neighbour. Add creates workers with rate 900 + id and reloads, and Order
 * reloads and lists the enabled ids in order.
 */
using System.Linq;
using ShiftWork;
using Xunit;

namespace ShiftWork.Tests
{
    public class WorkerMgrTests : ProgramFolder
    {
        private static void Add(params int[] ids)
        {
            foreach (int id in ids)
            {
                WorkerMgr.AddNewWorker(new Worker(id, "従業員" + id, true, 900 + id, 1, 20, null));
            }
            WorkerMgr.LoadWorkers();
        }

        private static int[] Order()
        {
            WorkerMgr.LoadWorkers();
            return WorkerMgr.GetWorkers().Where(w => w.enable).Select(w => w.id).ToArray();
        }

        [Fact]
        public void NewWorkersGoLastAndAreReadBack()
        {
            Add(30, 10, 20);
            Assert.Equal(new[] { 30, 10, 20 }, Order());
            Worker worker = WorkerMgr.GetWorkerById(10);
            Assert.Equal("従業員10", worker.name);
            Assert.Equal(910, worker.jikyu);
            // An unknown id gives null.
            Assert.Null(WorkerMgr.GetWorkerById(99));
        }

        [Fact]
        public void DisablingClosesTheOrderGapAndReEnablingPutsTheWorkerLast()
        {
            Add(1, 2, 3, 4);
            Worker second = WorkerMgr.GetWorkerById(2);
            // Worker 2 leaves the order but can still be found, now disabled.
            second.enable = false;
            WorkerMgr.UpdateWorker(second);
            Assert.Equal(new[] { 1, 3, 4 }, Order());
            Assert.False(WorkerMgr.GetWorkerById(2).enable);

            // the next new worker still goes after the enabled ones
            Add(5);
            Assert.Equal(new[] { 1, 3, 4, 5 }, Order());

            second.enable = true;
            WorkerMgr.UpdateWorker(second);
            Assert.Equal(new[] { 1, 3, 4, 5, 2 }, Order());
        }

        [Fact]
        public void WorkersAddedOrReEnabledWhenAllHaveRetiredStartTheOrderAgain()
        {
            Add(1);
            Worker first = WorkerMgr.GetWorkerById(1);
            first.enable = false;
            WorkerMgr.UpdateWorker(first);
            Add(2, 3);
            first.enable = true;
            WorkerMgr.UpdateWorker(first);
            // After re-enabling, the order is 2, 3, 1, and moving 2 one place later swaps it with
            // 3.
            WorkerMgr.OrderIncrement(2);
            Assert.Equal(new[] { 3, 2, 1 }, Order());
        }

        [Fact]
        public void OrderIncrementAndDecrementSwapNeighboursAndStopAtTheEnds()
        {
            Add(1, 2, 3);
            WorkerMgr.OrderIncrement(1);
            Assert.Equal(new[] { 2, 1, 3 }, Order());
            WorkerMgr.OrderDecrement(3);
            Assert.Equal(new[] { 2, 3, 1 }, Order());
            // Worker 2 is already first and worker 1 already last, so neither call moves anything.
            WorkerMgr.OrderDecrement(2);
            WorkerMgr.OrderIncrement(1);
            Assert.Equal(new[] { 2, 3, 1 }, Order());
        }
    }
}
