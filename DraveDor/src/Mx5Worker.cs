/*
 * Adapts BackgroundWorker to three caller delegates. The work delegate runs repeatedly on the
 * background thread until cancellation is requested, and progress and completion events are
 * forwarded to their delegates when those are set. The constructor turns on progress reporting and
 * cancellation and hooks the handlers. The static Start and Stop guard against starting a busy
 * worker or cancelling an idle one.
 */
using System;
using System.ComponentModel;

namespace DraveDor
{
    public class Mx5Worker : BackgroundWorker
    {
        private Mx5WorkerDoWorkDelegate WorkerDoWork = null;
        private Mx5WorkerRunWorkerCompletedDelegate WorkerRunWorkerCompleted = null;
        private Mx5WorkerProgressChangedDelegate WorkerProgressChanged = null;


        public Mx5Worker(
                            Mx5WorkerDoWorkDelegate WorkerDoWork,
                            Mx5WorkerProgressChangedDelegate WorkerProgressChanged,
                            Mx5WorkerRunWorkerCompletedDelegate WorkerRunWorkerCompleted
                        )
        {
            this.WorkerDoWork = WorkerDoWork;
            this.WorkerProgressChanged = WorkerProgressChanged;
            this.WorkerRunWorkerCompleted = WorkerRunWorkerCompleted;

            this.WorkerReportsProgress = true;
            this.WorkerSupportsCancellation = true;

            this.DoWork += new DoWorkEventHandler(Mx5WorkerDoWork);
            this.ProgressChanged += new ProgressChangedEventHandler(Mx5WorkerProgressChanged);
            this.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Mx5WorkerRunWorkerCompleted);
        }

        /// <summary>
        /// Calls the work delegate in a loop and checks CancellationPending before each call, so a
        /// call already running finishes before the loop stops; with no work delegate the worker
        /// completes at once.
        /// </summary>
        public virtual void Mx5WorkerDoWork(Object sender, DoWorkEventArgs e)
        {
            if (WorkerDoWork != null)
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                while (!worker.CancellationPending)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }
                    WorkerDoWork(sender, e);
                }
            }
        }

        void Mx5WorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (WorkerRunWorkerCompleted != null)
                WorkerRunWorkerCompleted(sender, e);
        }

        void Mx5WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (WorkerProgressChanged != null)
                WorkerProgressChanged(sender, e);
        }

        /// <summary>
        /// Does nothing if the worker is already running, since RunWorkerAsync on a busy worker
        /// throws.
        /// </summary>
        public static void Start(Mx5Worker Worker)
        {
            if (!Worker.IsBusy)
                Worker.RunWorkerAsync();

        }
        /// <summary>
        /// Cancellation is only requested here; the loop in Mx5WorkerDoWork notices it before its
        /// next call to the work delegate.
        /// </summary>
        public static void Stop(Mx5Worker Worker)
        {
            if ((Worker.IsBusy) && (Worker.WorkerSupportsCancellation))
                Worker.CancelAsync();
        }
    }
}
