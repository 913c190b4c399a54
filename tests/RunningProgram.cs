using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
	/// <summary>
	/// A program of this solution run with mono from the tests' folder, its output kept.
	/// </summary>
	internal class RunningProgram : IDisposable
	{
		internal const string Server = "cyteren-uci.net.remoting-server-2.1.exe";

		internal const string Cyteren = "cyteren-server.exe";

		private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

		private readonly Process process;

		private readonly List<string> lines = new List<string>();

		internal RunningProgram(string program, params object[] arguments)
		{
			string folder = AppDomain.CurrentDomain.BaseDirectory;
			ProcessStartInfo startInfo = new ProcessStartInfo("mono", string.Join(" ",
				new object[] { Path.Combine(folder, program) }.Concat(arguments).Select(argument => "\"" + argument + "\"")))
			{
				UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = folder
			};
			process = new Process { StartInfo = startInfo };
			process.OutputDataReceived += (sender, e) => Add(e.Data);
			process.ErrorDataReceived += (sender, e) => Add(e.Data);
			process.Start();
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
		}

		internal string Output
		{
			get
			{
				lock (lines)
				{
					return string.Join("\n", lines);
				}
			}
		}

		internal static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>Waits until the output holds the text the given number of times.</summary>
		internal void WaitFor(string text, int times = 1)
		{
			lock (lines)
			{
				DateTime end = DateTime.Now + Timeout;
				while (lines.Count(line => line.Contains(text)) < times)
				{
					Assert.True(DateTime.Now < end, "Waited in vain for \"" + text + "\" in:\n" + string.Join("\n", lines));
					Monitor.Wait(lines, TimeSpan.FromMilliseconds(200));
				}
			}
		}

		internal int WaitForExit()
		{
			Assert.True(process.WaitForExit((int)Timeout.TotalMilliseconds), "Did not end:\n" + Output);
			process.WaitForExit();
			return process.ExitCode;
		}

		public void Dispose()
		{
			if (!process.HasExited)
			{
				process.Kill();
			}
			process.WaitForExit();
		}

		private void Add(string line)
		{
			if (line != null)
			{
				lock (lines)
				{
					lines.Add(line);
					Monitor.PulseAll(lines);
				}
			}
		}
	}
}
