/*
 * Ends the current process once a given parent process has exited. Monitor logs a warning and
 * returns on a missing or non-numeric id. Otherwise it starts a background loop that polls the
 * parent every 500 ms and logs any failure before exiting with code 0.
 */
using Belsarel.VI.Core.Logging;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Belsarel.VI.Core.Imaging.Plugin
{
	public static class ParentProcess
	{
		#region Public Methods

		public static void Monitor(string parentProcessIdStr)
		{
			if (string.IsNullOrEmpty(parentProcessIdStr) || !int.TryParse(parentProcessIdStr, out var parentProcessId))
			{
				LogManager.Logger.Warning(ErrorMessages.DIWrongParam, null);

				return;
			}

			Task.Run(async () =>
			{
				try
				{
					var parentProcess = Process.GetProcessById(parentProcessId);
					while (true)
					{
						parentProcess.Refresh();

						if (parentProcess.HasExited)
						{
							// Routing the parent's exit through the catch means one log-and-exit
							// path covers it, as well as a bad id and access errors.
							throw new Exception(ErrorMessages.PPParentExited);
						}

						await Task.Delay(500);
					}
				}
				catch (Exception e)
				{
					LogManager.Logger.Warning(ErrorMessages.PPErrorOccurred, e);

					Environment.Exit(0);
				}
			});
		}

		#endregion Public Methods
	}
}
