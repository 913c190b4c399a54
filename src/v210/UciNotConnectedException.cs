using System;
using System.Runtime.Serialization;

namespace de.cyteren.integration.uci.net.v210
{
	/// <summary>
	/// Thrown when a request is made while there is no connection to CYTEREN. Serializable, so it
	/// reaches remoting clients as this type.
	/// </summary>
	[Serializable]
	public class UciNotConnectedException : Exception
	{
		public UciNotConnectedException(string message) : base(message)
		{
		}

		protected UciNotConnectedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
