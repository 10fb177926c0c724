/*
 * Launches the vision-server executable as a hidden child process and reports whether it came up.
 * Start stops any earlier process, then calls DoStart with successive internal ports until one
 * succeeds. Success means the server wrote a non-empty line to standard output before it exited or
 * the wait ran out. State is shared between the caller, which polls it, and the process event
 * handlers, which run on other threads and set it to Started or Stopped.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace selratia
{
	class DRServer
	{
		public enum ServerState
		{
			NotStarted = 0, Started = 1, Stopped
		};

		const int DefaultInternalPort = 54550;
		const int InternalPortRange = 10;

		Process process;
		public OnLogMessage Log;

		public ServerState State;

		/// <summary>
		/// Returns the internal port in use, or 0 if the executable is missing or all ten ports
		/// from 54550 to 54559 failed.
		/// </summary>
		public int Start(int drPort, string appsdkDir, string unityPluginsDir)
		{
			Stop();

			string pathToExe = unityPluginsDir + "/vision-server" + ".exe";
			if (!File.Exists(pathToExe))
			{
				Log?.Invoke("SERVER_ERROR: Could not find vision-server executable in " + unityPluginsDir);
				return 0;
			}

			var internalPort = DefaultInternalPort;
			for (var i = 0; i < InternalPortRange; i++)
			{
				Log?.Invoke(string.Format("SERVER: Trying to start vision server with DR port {0} and Internal port {1}", drPort, internalPort));

				if (DoStart(drPort, internalPort, appsdkDir, unityPluginsDir + "/vision-server"))
				{
					return internalPort;
				}

				internalPort++;
			}

			Log?.Invoke(string.Format("SERVER_ERROR: No available ports in range [{0}, {1}]", DefaultInternalPort, DefaultInternalPort + InternalPortRange));
			return 0;
		}

		private bool DoStart(int drPort, int internalPort, string appsdkDir, string pathToExe)
		{
			process = new Process
			{
				StartInfo = new ProcessStartInfo()
				{
					FileName = pathToExe,
					Arguments = string.Format("{0} {1} \"{2}\"", drPort, internalPort, appsdkDir),
					UseShellExecute = false,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					CreateNoWindow = true
				},
				EnableRaisingEvents = true
			};

			process.OutputDataReceived += new DataReceivedEventHandler((sender, e) =>
			{
				if (e.Data != null && e.Data.Length > 0)
				{
					Log?.Invoke("SERVER: " + e.Data);
					State = ServerState.Started;
				}
			});

			process.ErrorDataReceived += new DataReceivedEventHandler((sender, e) =>
			{
				if (e.Data != null && e.Data.Length > 0)
				{
					Log?.Invoke("SERVER_ERROR: " + e.Data);
				}
			});

			process.Exited += new EventHandler((sender, e) =>
			{
				Log?.Invoke("SERVER: Stopped");
				if (ReferenceEquals(sender, process))
				{
					process = null;
					State = ServerState.Stopped;
				}
			});

			// Reset before Start so the wait below blocks until an output line or an exit changes
			// it.
			State = ServerState.NotStarted;
			process.Start();
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();

			// Polls in 10 ms sleeps for at most 3000 ms in total.
			for(var t = 3000; State == ServerState.NotStarted && t > 0; t -= InternalPortRange)
			{
				Thread.Sleep(InternalPortRange);
			}

			var started = State == ServerState.Started;
			if (!started)
			{
				Stop();
			}
			return started;
		}

		public void Stop()
		{
			var p = process;
			if (p != null)
			{
				Log?.Invoke("SERVER: Shutting down");
				process = null;
				State = ServerState.Stopped;
				try
				{
					p.CloseMainWindow();
					if (!p.HasExited)
					{
						p.Kill();
					}
				}
				catch (InvalidOperationException)
				{
				}
				p.Dispose();
			}
		}

		public bool Running()
		{
			return process != null && process.Responding;
		}
	}
}
