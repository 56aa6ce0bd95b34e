/*
 * Runs queued actions on a single background thread per instance, created lazily on the first Add
 * and never ended. Add and Loop share the queue and the running count under gate. Pulse wakes the
 * loop when it is waiting on an empty queue. The running count covers queued plus executing jobs
 * and drops only after a job returns or throws, so Busy stays true until the last job finishes.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace IxdeTec {
    // A named background thread that runs the jobs handed to it one at a time,
    // in the order they came.
    public sealed class SerialWorker {
        private readonly string name;
        private readonly Queue<Action> work = new Queue<Action>();
        private readonly object gate = new object();
        private Thread worker;
        private int running;

        public SerialWorker(string name) { this.name = name; }

        public bool Busy { get { lock (gate) return running > 0; } }

        public void Add(Action job) {
            lock (gate) {
                work.Enqueue(job);
                running++;
                if (worker == null) {
                    worker = new Thread(new ThreadStart(Loop));
                    worker.IsBackground = true;
                    worker.Name = name;
                    worker.Start();
                }
                Monitor.Pulse(gate);
            }
        }
        private void Loop() {
            while (true) {
                Action job;
                lock (gate) {
                    while (work.Count == 0) Monitor.Wait(gate);
                    job = work.Dequeue();
                }
                try { job(); }
                catch (Exception e) { Native.Log(name + ": " + e); }
                finally { lock (gate) running--; }
            }
        }
    }
}
