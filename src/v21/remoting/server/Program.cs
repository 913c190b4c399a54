using System;
using System.Text.RegularExpressions;
using log4net;

namespace de.cyteren.integration.uci.net.v21.remoting.server
{
	/**
	 * Starts the UCI.NET remoting server and connects it to CYTEREN using the given command line parameters.
	 */
	class Program
	{
		static Program program;

		private static readonly ILog log = LogManager.GetLogger(typeof(Program));

		/// <summary>
		/// The GUID suffix gives each server process its own application name.
		/// </summary>
		private static readonly string defaultApplicationName = "CYTEREN-UCI.NET-Remoting-Server-" + Guid.NewGuid();

		private string applicationName;
		private string host;
		private int port;
		private bool useSsl;
		private string loginId;
		private string password;

		private UciController uciController;

		private static int Main(string[] args)
		{
			try
			{
				program = CreateProgramWithArguments(args);
				program.Start();
				WaitForShutdown();
			}
			catch (ArgumentException e)
			{
				log.ErrorFormat("Main: Could not start program due to invalid command line parameters: {0}", e.Message);
				LogCommandLineParameterInfo();
				return 1;
			}
			catch (Exception e)
			{
				log.Fatal("Main: Could not start program due to unexpected exception.", e);
				return 2;
			}
			finally
			{
				// A start that failed half way leaves the services running; stop them before exit.
				if (program != null)
				{
					program.Stop();
				}
			}

			return 0;
		}
		
		/// <summary>
		/// Blocks the main thread until OnExitEvent pulses the same monitor. The handler is added
		/// inside the lock, so a pulse cannot arrive before Wait has begun.
		/// </summary>
		private static void WaitForShutdown()
		{
			lock (program)
			{
				Console.CancelKeyPress += new ConsoleCancelEventHandler(OnExitEvent);
				System.Threading.Monitor.Wait(program); // Waits for Pulse.
			}
		}
		
		/// <summary>
		/// Runs when Ctrl+C is pressed. It stops the controller and then wakes WaitForShutdown, so
		/// Main returns 0.
		/// </summary>
		private static void OnExitEvent(Object sender, ConsoleCancelEventArgs e)
		{
			e.Cancel = true;
			lock (program)
			{
				program.Stop();
				System.Threading.Monitor.Pulse(program);
			}
		}
		
		/**
		 * Creates a {@link Program} object with the given command line parameters. 
		 *  
		 * @param args the command line parameters to use
		 * @return the {@link Program} that has been configured accordingly
		 * @throws ArgumentException if one or more of the command line parameters is not correctly formed
		 */
		private static Program CreateProgramWithArguments(string[] args)
		{
			// Exactly five arguments are required: host, port, useSsl, login ID and password.
			if (args.Length < 5 || args.Length > 5)
			{
				throw new ArgumentException(string.Format("Invalid argument number. Found {0}, expected {1}.", args.Length, 5));
			}

			string host = args[0];

			int port;
			// Only the integer format is checked here; the range of the port is not checked.
			if (!int.TryParse(args[1], out port))
			{
				throw new ArgumentException(string.Format("The given argument {0} is not a valid port number.", args[1]));
			}

			bool useSsl;
			// bool.TryParse accepts "True" or "False" in any case, for example "true".
			if (!bool.TryParse(args[2], out useSsl))
			{
				throw new ArgumentException(string.Format("The given argument {0} is not a valid bool value.", args[2]));
			}

			string loginId = args[3];
			// IsMatch is not anchored, so any ID that contains at least one digit passes; "ab1" is
			// accepted.
			if (!Regex.IsMatch(loginId, "\\d+"))
			{
				throw new ArgumentException(string.Format("The given argument {0} is not a valid login ID.", loginId));
			}

			string password = args[4];

			return new Program(defaultApplicationName, host, port, useSsl, loginId, password);
		}

		private static void LogCommandLineParameterInfo()
		{
			log.Info("Correct usage is: cyteren-uci.net.remoting-server-2.1.exe <host (host name/ip address)> <port> <useSsl (True/False)> <login ID> <password>");
		}

		private Program(string applicationName, string host, int port, bool useSsl, string loginId, string password)
		{
			this.applicationName = applicationName;

			this.host = host;
			this.port = port;
			this.useSsl = useSsl;
			this.loginId = loginId;
			this.password = password;
		}

		private void Start()
		{
			// Start and Stop both lock this and test uciController for null, so calling either one
			// twice does nothing.
			lock (this)
			{
				if (uciController == null)
				{
					uciController = new UciController();
					uciController.StartRemotingServices();
					uciController.StartConnectionUsingUcpOverXmpp(applicationName, host, port, useSsl, loginId, password);
				}
			}
		}

		private void Stop()
		{
			lock (this)
			{
				if (uciController != null)
				{
					// Shutdown runs in the reverse order of Start: the connection is closed first,
					// then the remoting services.
					uciController.StopConnection();
					uciController.StopRemotingServices();
					uciController = null;
				}
			}
		}
	}
}
