/*
 * A background worker that calls the given work delegate over and over, reporting a rising counter
 * as progress after each call, until cancellation is requested.
 */
using System;
using System.ComponentModel;

using DraveDor;

namespace CydaNex.CydaNexCmds
{
    public class CydaNexCmdFmdWorker : Mx5Worker
    {
        Mx5WorkerDoWorkDelegate WorkerDoWork;
        private Byte[] fw;

        public CydaNexCmdFmdWorker(Mx5WorkerDoWorkDelegate WorkerDoWork, 
            Mx5WorkerProgressChangedDelegate WorkerProgressChanged,
            Mx5WorkerRunWorkerCompletedDelegate WorkerRunWorkerCompleted)
            : base(WorkerDoWork, WorkerProgressChanged, WorkerRunWorkerCompleted)
        {
            this.WorkerDoWork = WorkerDoWork;
        }

        public override void Mx5WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // The sender must be the BackgroundWorker; any other sender gives null, and the
            // cancellation check then throws.
            BackgroundWorker worker = sender as BackgroundWorker;

            int prog = 0;
            // Cancellation is checked only between calls, so a stop waits for the current delegate
            // call to return. The progress counter counts calls made (0, 1, 2, ...) and is not a
            // percentage of finished work.
            while (true)
            {
                // Check whether we have to quit
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }
                // Actual work
                WorkerDoWork(sender, e);

                // Report progress to user
                worker.ReportProgress(prog++);
            }
        }

        public Byte[] FW
        {
            get { return fw; }
            set { fw = value; }
        }
    }
}
