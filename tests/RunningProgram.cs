using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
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

		internal const string TspRegistry = "tsp-registry-service.exe";

		private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

		private const int SigInt = 2;

		private const int SigKill = 9;

		private readonly Process process;

		private readonly List<string> lines = new List<string>();

		internal RunningProgram(string program, params object[] arguments) : this(false, null, program, arguments)
		{
		}

		/// <summary>
		/// Runs the program on a terminal (through script), so that Interrupt is a Ctrl+C, with the
		/// given folder as its machine registry.
		/// </summary>
		private RunningProgram(bool onTerminal, string registryPath, string program, object[] arguments)
		{
			string folder = AppDomain.CurrentDomain.BaseDirectory;
			string command = string.Join(" ", new object[] { Path.Combine(folder, program) }.Concat(arguments).Select(argument => "'" + argument + "'"));
			ProcessStartInfo startInfo = onTerminal ? new ProcessStartInfo("script", "-qefc \"exec mono " + command + "\" /dev/null")
				: new ProcessStartInfo("mono", command);
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardInput = true;
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardError = true;
			startInfo.WorkingDirectory = folder;
			if (registryPath != null)
			{
				startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = registryPath;
			}
			process = new Process { StartInfo = startInfo };
			process.OutputDataReceived += (sender, e) => Add(e.Data);
			process.ErrorDataReceived += (sender, e) => Add(e.Data);
			process.Start();
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
		}

		internal static RunningProgram OnTerminal(string registryPath, string program, params object[] arguments)
		{
			return new RunningProgram(true, registryPath, program, arguments);
		}

		/// <summary>Sends Ctrl+C to the program run on a terminal.</summary>
		internal void Interrupt()
		{
			// Mono's console takes Ctrl+C only once it has started: answer its cursor position
			// query as a terminal does and give it a moment.
			process.StandardInput.Write("\x1b[1;1R");
			process.StandardInput.Flush();
			Thread.Sleep(2000);
			SignalChildren(SigInt);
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

		/// <summary>Waits until the condition holds.</summary>
		internal static void WaitUntil(Func<bool> condition, string what)
		{
			DateTime end = DateTime.Now + Timeout;
			while (!condition())
			{
				Assert.True(DateTime.Now < end, "Waited in vain until " + what);
				Thread.Sleep(200);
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
				SignalChildren(SigKill);
				process.Kill();
			}
			process.WaitForExit();
		}

		[DllImport("libc")]
		private static extern int kill(int pid, int signal);

		/// <summary>
		/// Signals the children of the process started, by their process id: the program that script
		/// runs (through exec, so it is script's own child).
		/// </summary>
		private void SignalChildren(int signal)
		{
			string children = string.Format("/proc/{0}/task/{0}/children", process.Id);
			foreach (string id in (File.Exists(children) ? File.ReadAllText(children) : "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				kill(int.Parse(id), signal);
			}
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
