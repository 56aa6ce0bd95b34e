using System;
using System.Collections.Generic;
using System.Threading;

namespace IxdeTec {
    // Saves run one at a time on a background thread, so saving never stops the
    // window.
    public static class SaveQueue {
        /// <summary>
        /// The worker never exits once started, so one thread serves every job for the life of the
        /// process.
        /// </summary>
        private static readonly Queue<Action> work = new Queue<Action>();
        private static readonly object gate = new object();
        private static Thread worker;
        private static int outstanding;
        // A counter, not a flag - the queue stays busy until the last job queued
        // has finished.
        public static bool Busy { get { return Thread.VolatileRead(ref outstanding) > 0; } }

        public static void Add(Action job) {
            lock (gate) {
                // Counted before the job is queued, so Busy is already true by the time the worker
                // can pick it up and finish it.
                Interlocked.Increment(ref outstanding);
                work.Enqueue(job);
                if (worker == null) {
                    worker = new Thread(new ThreadStart(Loop));
                    worker.IsBackground = true;
                    worker.Name = "Writer saves";
                    worker.Start();
                }
                // Wakes the worker if it is waiting on an empty queue; a pulse with no waiter is
                // simply lost, which is harmless because the worker checks Count before it waits.
                Monitor.Pulse(gate);
            }
        }
        private static void Loop() {
            while (true) {
                Action job;
                lock (gate) {
                    while (work.Count == 0) Monitor.Wait(gate);
                    job = work.Dequeue();
                }
                // A failing job is logged and the loop carries on. The finally always gives the
                // count back, so Busy cannot stay stuck.
                try { job(); }
                catch (Exception e) { Native.Log("Save job: " + e); }
                finally { Interlocked.Decrement(ref outstanding); }
            }
        }
    }
}
