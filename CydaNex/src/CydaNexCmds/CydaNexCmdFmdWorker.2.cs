/*
 * Wraps a background worker whose work step calls the supplied do-work delegate over and over,
 * reporting an increasing progress count after each call, until cancellation is requested.
 */
using System;
using System.ComponentModel;


using DraveDor;

namespace CydaNex.CydaNexCmds
{
    public class CydaNexCmdFmdWorker : Mx5Worker
    {
        Mx5WorkerDoWorkDelegate WorkerDoWork;
        Byte[] fw;

        public CydaNexCmdFmdWorker(Mx5WorkerDoWorkDelegate WorkerDoWork, Mx5WorkerProgressChangedDelegate WorkerProgressChanged, Mx5WorkerRunWorkerCompletedDelegate WorkerRunWorkerCompleted)
            : base(WorkerDoWork, WorkerProgressChanged, WorkerRunWorkerCompleted)
        {
            this.WorkerDoWork = WorkerDoWork;
        }

        /// <summary>
        /// Loops until CancellationPending is set, then sets e.Cancel so the completed handler sees
        /// a cancelled run. The progress values go 0, 1, 2 and so on, one per delegate call, rather
        /// than a percentage.
        /// </summary>
        public override void Mx5WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            int i = 0;
            while (true)
            {
                if (worker.CancellationPending == true)
                {
                    e.Cancel = true;
                    break;
                }
                else
                {
                    WorkerDoWork(sender, e);
                    worker.ReportProgress(i++);
                }
            }

        }

        public Byte[] FW
        {
            get { return fw; }
            set { fw = value; }
        }
    }
}
