using System;
using System.Runtime.Serialization;

namespace Cyteren.Integration.Uci.V20
{
	/// <summary>
	/// Thrown to UCI 2.0 clients when the service is not available. Serializable, so it reaches
	/// remoting clients as this type.
	/// </summary>
	[Serializable]
	public class UciOutOfServiceException : Exception
	{
		public UciOutOfServiceException(string message) : base(message)
		{
		}

		protected UciOutOfServiceException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
