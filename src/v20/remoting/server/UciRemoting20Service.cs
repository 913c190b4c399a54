/*
 * Keeps one process-wide remoting endpoint for the v2.0 interface. Instance creates the single
 * shared object lazily. Start builds a UciServiceUciRemotingAdapter and a UciRemotingConnector and
 * starts the connector, and Stop closes both again. The UCI service given through UciService is
 * kept in a field and handed to the adapter whenever one exists, so it may be set before or after
 * Start. Start and Stop share a lock and the started flag, so repeated calls change nothing.
 */
using Cyteren.Integration.Uci.V20.Server;
using log4net;

using Cyteren.Validate;

namespace de.cyteren.integration.uci.net.v20.remoting.server {
	using de.cyteren.integration.uci.net.v21.client;
	using de.cyteren.integration.uci.net.v21.remoting.server;
	
	public class UciRemoting20Service {
		
		static UciRemoting20Service instance;
		
		public static UciRemoting20Service Instance {
			get {
				// The null test is repeated inside the lock so that two threads passing the outer
				// test at once still create only one instance.
				if (instance == null) {
					lock (typeof(UciRemoting20Service)) {
						if (instance == null) {
							instance = new UciRemoting20Service();
						}
					}
				}
			    return instance;
		    }
		}

		private static readonly ILog log = LogManager.GetLogger(typeof(UciRemoting20Service));

		private bool started;

		private UciRemotingConnector remotingConnector;
		
		private UciServiceUciRemotingAdapter remotingAdapter;
		
		private UciService uciService;

		
		public UciRemoting20Service() {
		}
		
		/// <summary>
		/// The adapter exists only between a successful Start and Stop; at any other time the field
		/// is null.
		/// </summary>
		internal UciServer UciServer {
			get { return this.remotingAdapter.UciServer;}
		}


		/// <summary> Sets the associated UCI.NET 2.1 service. </summary>
		public UciService UciService {
			set {
				this.uciService = value;
				PropagateUciService();
			}
		}

		
		public bool Start() {
			lock(this) {
				if (!started) {
					// A failed setup leaves started false, so a later Start tries the whole setup
					// again.
					this.started = SetUpRemotingService();
				}
				return this.started;
			}
		}

		
		public void Stop() {
			lock(this) {
				if (started) {
					TearDownRemotingService();
					started = false;
				}
			}
		}
		
		
		private bool SetUpRemotingService() {
			// create objects to register
			this.remotingAdapter = new UciServiceUciRemotingAdapter();
			// Passes on a service that was set before Start, since the setter could not reach an
			// adapter that did not yet exist.
			PropagateUciService();

			// create non singleton objects
			this.remotingConnector = new UciRemotingConnector();

			// start remoting server
			bool result = this.remotingConnector.Start();
			
			// On failure both fields are torn down and reset to null, leaving the object as it was
			// before Start.
			if (!result) {
				// explicitly tear down remoting service to make sure we're clean
				TearDownRemotingService();
			}
			
			return result;
		}

		
		private void TearDownRemotingService() {
			this.remotingConnector.Stop();
			this.remotingConnector = null;
			
			this.remotingAdapter.Close();
			this.remotingAdapter = null;
		}

		
		private void PropagateUciService() {
			if (this.remotingAdapter != null) {
				this.remotingAdapter.UciService = this.uciService;
			}
		}
	}
}
