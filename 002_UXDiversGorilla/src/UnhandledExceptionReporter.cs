/*
 * Reports exceptions to the server (POST /api/log/exceptions, through Coordinator.ReportError).
 * A report that can't be sent, because no server is connected or the request fails, is kept and
 * sent by CheckForPendingExceptions, which the Coordinator calls when the connection closes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace UXDivers.Gorilla
{
	public static class UnhandledExceptionReporter
	{
		static readonly List<string> _pending = new List<string>();

		public static async Task ReportException(string summary, Exception exception)
		{
			var report = CreateReport(summary, exception, false);
			if (!await Send(report))
			{
				lock (_pending)
					_pending.Add(report);
			}
		}

		public static async Task CheckForPendingExceptions()
		{
			string[] reports;
			lock (_pending)
			{
				reports = _pending.ToArray();
				_pending.Clear();
			}
			foreach (var report in reports)
			{
				if (!await Send(report))
				{
					lock (_pending)
						_pending.Add(report);
				}
			}
		}

		/// <summary>
		/// Handles an exception that nothing caught: it is logged and kept, then the pending
		/// reports are sent if a server is connected.
		/// </summary>
		public static void Process(object sender, object exceptionObject, bool isTerminating)
		{
			var exception = exceptionObject as Exception ?? new Exception(Convert.ToString(exceptionObject));
			Logger.LogError(exception, "Unhandled exception");
			lock (_pending)
				_pending.Add(CreateReport("Unhandled exception", exception, isTerminating));
			CheckForPendingExceptions().Forget();
		}

		static string CreateReport(string summary, Exception exception, bool isTerminating)
		{
			return JsonConvert.SerializeObject(new
			{
				summary,
				type = exception == null ? null : exception.GetType().FullName,
				message = exception == null ? null : exception.Message,
				stackTrace = exception == null ? null : exception.ToString(),
				isTerminating,
				sdkVersion = SdkProtocolSupport.SdkVersion,
				time = DateTime.UtcNow.ToString("o")
			});
		}

		static async Task<bool> Send(string report)
		{
			return Coordinator.IsInitialized && await Coordinator.Instance.ReportError(report);
		}
	}
}
