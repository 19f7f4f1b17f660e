/*
 * Delegate types whose signatures match the BackgroundWorker DoWork, ProgressChanged and
 * RunWorkerCompleted events.
 */
using System.IO.Ports;

namespace DraveDor
{
    public delegate void Mx5WorkerDoWorkDelegate(object sender, System.ComponentModel.DoWorkEventArgs e);
    public delegate void Mx5WorkerProgressChangedDelegate(object sender, System.ComponentModel.ProgressChangedEventArgs e);
    public delegate void Mx5WorkerRunWorkerCompletedDelegate(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e);
}
