/*
 * Keeps one process-wide remoting endpoint for the v2.1 interface. Start creates a
 * UciServiceUciRemotingAdapter, hands it the current UCI service and starts a new
 * UciRemotingConnector; Stop stops the connector and closes the adapter. The service can be set at
 * any time through UciService, and it reaches the adapter only while one exists. Start and Stop
 * lock the instance and check the started flag, so repeated calls do nothing.
 */
using de.cyteren.integration.uci.net.v210.remoting;

using log4net;

using Cyteren.Validate;

namespace de.cyteren.integration.uci.net.v21.remoting.server {
	public class UciRemoting21Service {
		
		static UciRemoting21Service instance;
		
		public static UciRemoting21Service Instance {
			get {
				// The second null test inside the lock makes sure racing first reads still yield a
				// single instance.
				if (instance == null) {
					lock (typeof(UciRemoting21Service)) {
						if (instance == null) {
							instance = new UciRemoting21Service();
						}
					}
				}
			    return instance;
		    }
		}

		private static readonly ILog log = LogManager.GetLogger(typeof(UciRemoting21Service));

		private bool started;

		private UciRemotingConnector remotingConnector;
		
		private UciServiceUciRemotingAdapter remotingAdapter;
		
		private de.cyteren.integration.uci.net.v21.client.UciService uciService;

		
		public UciRemoting21Service() {
		}
		
		/// <summary>
		/// Reads from the adapter, which is non-null only while the service is started.
		/// </summary>
		internal UciRemotingServer UciRemotingServer {
			get {
				return this.remotingAdapter.UciRemotingServer;
			}
		}

		/// <summary> Sets the associated UCI.NET 2.1 service. </summary>
		public de.cyteren.integration.uci.net.v21.client.UciService UciService {
			set {
				this.uciService = value;
				PropagateUciService();
			}
		}

		
		public bool Start() {
			lock(this) {
				if (!started) {
					// If setup fails, started stays false and a later call retries it.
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
			// Picks up a service that was set while no adapter existed.
			PropagateUciService();

			// create non singleton objects
			this.remotingConnector = new UciRemotingConnector();

			// start remoting server
			bool result = this.remotingConnector.Start();
			
			// A failed connector start tears both objects down again, so the next Start begins
			// from null fields.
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
