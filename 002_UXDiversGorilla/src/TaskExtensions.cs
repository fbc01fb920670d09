using System;

namespace UXDivers.Gorilla
{
	public static class TaskExtensions
	{
		/// <summary>
		/// Forgets the task without awaiting it, while also catching it's exceptions
		/// so it doesn't pop up as an unobserved exception.
		/// </summary>
		/// <param name="task">Task to forget.</param>
		public static void Forget(this System.Threading.Tasks.Task task)
		{
			task.ContinueWith(t =>
			{
				var ex = t.Exception;

				Logger.LogError(ex, "Forgotten task error occurred");

				if (ex != null)
				{
					if (ex.InnerException != null)
						GorillaCriticalException.ElevateIfCritical(ex.InnerException);

					if (ex.InnerExceptions != null)
						foreach (var inner in ex.InnerExceptions)
							GorillaCriticalException.ElevateIfCritical(inner);
				}
			}, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
		}
	}
}
