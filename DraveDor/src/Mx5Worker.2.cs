/*
 * Declares three delegates whose signatures match BackgroundWorker's RunWorkerCompleted, DoWork
 * and ProgressChanged handlers, using the same event argument types.
 */
namespace DraveDor
{
	// delegate
	public delegate void Mx5WorkerRunWorkerCompletedDelegate(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e);
	public delegate void Mx5WorkerDoWorkDelegate(
		object sender, System.ComponentModel.DoWorkEventArgs e);
	public delegate void Mx5WorkerProgressChangedDelegate(object sender, System.ComponentModel.ProgressChangedEventArgs e);
}
