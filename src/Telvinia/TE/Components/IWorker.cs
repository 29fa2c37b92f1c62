/*
 * Lets long-running work check for cancellation and report progress through an optional
 * BackgroundWorker. Each call does nothing when no worker is set or the worker is not busy.
 * Progress above 100 is capped at 100.
 */
using System.ComponentModel;

namespace Telvinia.TE.Components
{
	public abstract class IWorker
	{
		public BackgroundWorker Worker;
		
		public bool CancellationPending {
			get {
				return (Worker != null && Worker.CancellationPending);
			}
		}
		
		public void ReportProgress (int progress) {
			if (Worker != null && Worker.IsBusy) {
				if(progress > 100) {
					progress = 100;
				}
				Worker.ReportProgress(progress);	
			}
		}
		public void ReportProgress (int progress, object value) {
			if (Worker != null && Worker.IsBusy) {
				if(progress > 100) {
					progress = 100;
				}
				Worker.ReportProgress(progress, value);
			}
		}
	}
}
