/*
 * Dispose atomically swaps the stored action for null, so repeated or concurrent calls invoke it
 * at most once; DefaultInstance holds no action and does nothing.
 */
using System;
using System.Threading;

namespace Xamarin.Ide.LogReporting
{
	/// <summary>
	/// Runs its action once, when disposed.
	/// </summary>
	class CompleteOnDisposeHandler : IDisposable
	{
		public static readonly CompleteOnDisposeHandler DefaultInstance = new CompleteOnDisposeHandler (null);

		Action action;

		public CompleteOnDisposeHandler (Action action)
		{
			this.action = action;
		}

		public void Dispose ()
		{
			Interlocked.Exchange (ref action, null)?.Invoke ();
		}
	}
}
