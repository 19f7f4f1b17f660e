/*
 * Wraps BackgroundWorker so that a caller-supplied work callback runs again and again on a
 * background thread until cancellation is requested. Progress and completion are passed on to
 * optional callbacks. The constructor stores the three callbacks, enables progress reporting and
 * cancellation, and binds the base events to private relays. Start runs the worker only when it is
 * idle, and Stop asks for cancellation only while it is busy. Mx5WorkerDoWork calls the work
 * callback once per pass and checks CancellationPending only between passes, so each pass must
 * return before a stop can take effect.
 */
using System.ComponentModel;

namespace DraveDor
{
	// EVENT DELEGATES
	public delegate void	Mx5WorkerDoWorkDelegate			(object sender, DoWorkEventArgs e);
	public delegate void	Mx5WorkerRunWorkerCompletedDelegate	(object sender, RunWorkerCompletedEventArgs e);
	public delegate void	Mx5WorkerProgressChangedDelegate	(object sender, ProgressChangedEventArgs e);

	// Mx5Worker
	//
	// Mx5 Background worker controller.
	// Used for performing automatic background task ( checking device connection status for instance )
	//
	public class Mx5Worker : BackgroundWorker
	{
		// EVENT HANDLERS
		private Mx5WorkerDoWorkDelegate				WorkerDoWork;
		private Mx5WorkerRunWorkerCompletedDelegate		WorkerRunWorkerCompleted;
		private Mx5WorkerProgressChangedDelegate		WorkerProgressChanged;



		// CONSTRUCTOR
		public Mx5Worker(Mx5WorkerDoWorkDelegate				WorkerDoWork,
				 Mx5WorkerProgressChangedDelegate		WorkerProgressChanged,
				 Mx5WorkerRunWorkerCompletedDelegate	WorkerRunWorkerCompleted)
		{
			this.WorkerDoWork			= WorkerDoWork;
			this.WorkerProgressChanged		= WorkerProgressChanged;
			this.WorkerRunWorkerCompleted		= WorkerRunWorkerCompleted;
			// Both flags must be on: on a BackgroundWorker, ReportProgress and CancelAsync throw
			// InvalidOperationException when their flag is off.
			this.WorkerReportsProgress		= true;
			this.WorkerSupportsCancellation		= true;

			// Binds event
			this.DoWork				+= new DoWorkEventHandler		( this.Mx5WorkerDoWork			);
			this.ProgressChanged			+= new ProgressChangedEventHandler	( this.Mx5WorkerProgressChanged		);
			this.RunWorkerCompleted			+= new RunWorkerCompletedEventHandler	( this.Mx5WorkerRunWorkerCompleted	);
		}



		// PUBLIC METHODS
		public static void	Start(Mx5Worker Worker)
		{
			// RunWorkerAsync throws if the worker is already running, so a second Start while busy
			// does nothing.
			if		( false == Worker.IsBusy )
				Worker.RunWorkerAsync();
		}

		public static void	Stop(Mx5Worker Worker)
		{
			if	( true == Worker.IsBusy && true == Worker.WorkerSupportsCancellation )
				Worker.CancelAsync();
		}

		public virtual void	Mx5WorkerDoWork(object sender, DoWorkEventArgs e)
		{
			// With no work callback the handler returns at once, and the run completes
			// immediately.
			if	( null != WorkerDoWork )
			{
				BackgroundWorker worker = sender as BackgroundWorker;

				while	( false == worker.CancellationPending )
				{
					if	( true == worker.CancellationPending )
					{
						e.Cancel = true;
						return;
					}

					// The callback is called again as soon as it returns, with no delay between
					// passes.
					WorkerDoWork(sender, e);
				}
			}
		}

		private void Mx5WorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if	( null != WorkerRunWorkerCompleted )
				WorkerRunWorkerCompleted(sender, e);
		}

		private void Mx5WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			if	( null != WorkerProgressChanged )
				WorkerProgressChanged(sender, e);
		}
	}
}
