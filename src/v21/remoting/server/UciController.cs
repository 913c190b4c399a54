/*
 * Ties one UCI connection to the two shared remoting services. StartRemotingServices and
 * StopRemotingServices start and stop the v2.1 and v2.0 singletons. A connection can be started
 * from server details, from a proxy factory or from a ready proxy; all three paths end in
 * StartConnectionWithUciProxy. That method stops any running connection, gives the decorated proxy
 * to both services and to rsWcClient, raises ConnectionStarted and then opens the proxy.
 * StopConnection undoes these steps, and every connection method takes the same lock on the
 * controller.
 */
using log4net;


using Cyteren.Validate;

using de.cyteren.integration.uci.net.v20.remoting.server;

namespace de.cyteren.integration.uci.net.v21.remoting.server {
	public class UciController {
		
		/// <summary>
		/// Both fields hold process-wide singletons, so every controller works on the same two
		/// remoting services.
		/// </summary>
		private UciRemoting21Service uciRemoting21Service = UciRemoting21Service.Instance;
			
		private UciRemoting20Service uciRemoting20Service = UciRemoting20Service.Instance;

		private RsWcClient rsWcClient = new RsWcClient();
		
		private static ILog log = LogManager.GetLogger(typeof(UciController));
		

		
		public UciController() {
			
		}
		
		~UciController() {
			// When the controller is collected, the remoting services and any open connection are
			// stopped.
			StopRemotingServices();
			
			StopConnection();
		}

		/*===== Public API =====*/
		

		public delegate void UciServiceChangedDlg(de.cyteren.integration.uci.net.v21.client.UciService uciService);

		public event UciServiceChangedDlg ConnectionStarted;

		public event UciServiceChangedDlg ConnectionStopped;
		
		public void StartRemotingServices() {
			log.Info("StartRemotingServices: Starting remoting services.");
			
			// The v2.1 service starts before v2.0; each keeps its own started flag, so a service
			// that is already running is left as it is.
			this.uciRemoting21Service.Start();
			
			this.uciRemoting20Service.Start();
		}
		
		public void StopRemotingServices() {
			log.Info("StopRemotingServices: Stopping remoting services.");
			
			this.uciRemoting21Service.Stop();
			
			this.uciRemoting20Service.Stop();
		}

		
		/// <summary>
		/// Only host is checked here; the other arguments go to the XMPP transport factory, and the
		/// proxy factory built from it creates the proxy at login.
		/// </summary>
		public void StartConnectionUsingUcpOverXmpp(string applicationName, string host, int port, bool useSsl, string loginId, string password) {
			lock (this) {
				Validate.NotEmpty(host, "host");

				de.cyteren.integration.uci.v21.client.transport.UcpTransportFactory factory =
					new de.cyteren.integration.uci.v21.client.transport.XmppUcpTransportFactory(applicationName, host, port, useSsl);

				de.cyteren.integration.uci.net.v21.client.ucp.UciProxyFactory proxyFactory =
					de.cyteren.integration.uci.net.v21.client.ucp.UciProxyFactory.CreateWithTransportFactory(factory);

				StartConnectionWithUciProxyFactory(proxyFactory, loginId, password);
			}
		}

		
		public void StartConnectionWithUciProxyFactory(de.cyteren.integration.uci.net.v21.client.ucp.UciProxyFactory uciProxyFactory, string loginId, string password) {
			lock (this) {
				Validate.NotNull(uciProxyFactory, "uciProxyFactory");
				Validate.NotEmpty(loginId, "loginId");
				// A null password becomes an empty string, while loginId must not be empty.
				if (password == null) {
					password = "";
				}
				
				de.cyteren.integration.uci.net.v21.client.UciProxyWithEvents uciProxy = uciProxyFactory.CreateUciProxyWithEvents(loginId, password);
				
				StartConnectionWithUciProxy(uciProxy, loginId);
			}
		}

		public void StartConnectionWithUciProxy(de.cyteren.integration.uci.net.v21.client.UciProxyWithEvents uciProxy, string loginId) {
			lock (this) {
				Validate.NotNull(uciProxy, "uciProxy");
				Validate.NotEmpty(loginId, "loginId");

				// check if connection already started
				if (IsConnectionStarted) {
					// Restarting replaces the old connection: the old proxy is closed and
					// listeners get ConnectionStopped before the new proxy is stored.
					log.Info("StartConnectionWithUciProxy: UCI connection already started, stopping it first.");
					StopConnection();
				}

				log.Info("StartConnectionWithUciProxy: Starting UCI connection...");
				
				// store uciProxy for later stop action
				this.uciProxy = uciProxy;
				
				// decorate uciProxy
				this.decoratedUciProxy = DecorateInternalUciServicePipe(uciProxy);

				// integrate UCI service into the different remoting servers 
				this.uciRemoting21Service.UciService = decoratedUciProxy;
				
				// Consumers receive the decorated service, while the undecorated proxy stays in
				// uciProxy for Close and for the started check.
				this.uciRemoting20Service.UciService = decoratedUciProxy;

				
				// inform deputyRegistry of changed uciService
				this.rsWcClient.SetUciServiceForLoginId(decoratedUciProxy, loginId);
				
				// inform listeners of connection
				OnConnectionStarted();

				// start UCI connection 
				uciProxy.OpenAsync();
				
				// This line follows the call to OpenAsync and does not by itself show that the
				// proxy is open.
				log.Info("StartConnectionWithUciProxy: UCI connection started.");
			}
		}
		

		/// <summary>
		/// Reverses the start order. Consumers lose the service before the proxy closes, and
		/// ConnectionStopped still receives the decorated proxy because the fields are cleared only
		/// afterwards.
		/// </summary>
		public void StopConnection() {
			lock (this) {
				if (IsConnectionStarted) {
					log.Info("StopConnection: Stopping UCI connection.");

					// remove registered deputies
					this.rsWcClient.ClearUciService();
					
					// remove registered UCI service
					this.uciRemoting21Service.UciService = null;
					
					this.uciRemoting20Service.UciService = null;
					

					uciProxy.Close();
					
					// inform listeners of disconnection
					OnConnectionStopped();
					
					// remove reference to internal UciProxy
					this.uciProxy = null;
					
					// delete reference to external UciProxy
					this.decoratedUciProxy = null;
				} else {
					log.Info("StopConnection: UCI connection is not started.");
				}
			}
		}
		
		private void OnConnectionStarted() {
			if (this.ConnectionStarted != null) {
				// Handlers run on the calling thread while the controller's lock is held.
				ConnectionStarted(decoratedUciProxy);
			}
		}
		
		private void OnConnectionStopped() {
			if (this.ConnectionStopped != null) {
				ConnectionStopped(decoratedUciProxy);
			}
		}

		private de.cyteren.integration.uci.net.v21.client.UciProxyWithEvents uciProxy;

		/// <summary>
		/// A non-null uciProxy is the only marker of a running connection.
		/// </summary>
		private bool IsConnectionStarted {
			get { return this.uciProxy != null; }
		}

		private de.cyteren.integration.uci.net.v21.client.UciService decoratedUciProxy;

		
		/// <summary>
		/// Subclasses may override this to wrap the service; the base version returns its argument,
		/// so decoratedUciProxy and uciProxy then refer to the same object.
		/// </summary>
		protected virtual de.cyteren.integration.uci.net.v21.client.UciService DecorateInternalUciServicePipe(de.cyteren.integration.uci.net.v21.client.UciService uciService) {
			return uciService;
		}
	}
	
}
