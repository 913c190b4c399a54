/*
 * UCI 2.0 fax requests: read the state of a fax as properties, or send a fax from a text file and
 * a PDF file.
 */
using System.Collections.Generic;

namespace Cyteren.Integration.Uci.V20.Server
{
	public interface UciServerCommunicationFax
	{
		IDictionary<string, object> GetFaxState(string faxId);

		string SendFax(string faxNumber, string faxId, string textFile, string pdfFile);
	}
}
