/*
 * A SOAP client for two fulfillment operations. getFulfillmentsQuery finds fulfillments by
 * product, host id and state. renewFulfillment asks for new license text for a list of
 * fulfillments. Each operation passes its request object to SoapHttpClientProtocol.Invoke, which
 * serializes the object according to the XML attributes on the data types below and deserializes
 * the reply. The namespace constant is also the binding namespace of EntitlementOrderService and
 * of the serializers in LicensingServices.Program.
 */
using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace lmSubscribe.LicenseService {
	/// <summary>
	/// SOAP client of the licensing back office's LicenseService, with the operations and data
	/// types that the service uses. Every element is in the binding's namespace.
	/// </summary>
	[WebServiceBinding(Name = "LicenseServiceSoapBinding", Namespace = LicenseService.Ns)]
	public class LicenseService : SoapHttpClientProtocol {
		/// <summary>
		/// Changing this value changes the namespace of every element that both clients send and
		/// expect.
		/// </summary>
		public const string Ns = "urn:v1.webservices.operations.flexnet.com";

		/// <summary>
		/// Bare literal style sends the request object itself as the body element
		/// getFulfillmentsQueryRequest.
		/// </summary>
		[SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
		[return: XmlElement("getFulfillmentsQueryResponse")]
		public getFulfillmentsQueryResponseType getFulfillmentsQuery(
		    [XmlElement("getFulfillmentsQueryRequest")] getFulfillmentsQueryRequestType request) {
			return (getFulfillmentsQueryResponseType)Invoke("getFulfillmentsQuery", new object[] { request })[0];
		}

		[SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
		[return: XmlElement("renewFulfillmentResponse")]
		public advancedFulfillmentLCResponseType renewFulfillment(
		    [XmlElement("renewFulfillmentRequest")] advancedFulfillmentLCRequestType request) {
			// LicensingServices.Program answers this operation with an ordinary response rather
			// than a fault: status FAILURE, each fulfillment echoed in failedData, and no
			// responseData.
			return (advancedFulfillmentLCResponseType)Invoke("renewFulfillment", new object[] { request })[0];
		}
	}

	public enum simpleSearchType { EQUALS, HOST_ID }

	public enum StateType { ACTIVE }

	public enum StatusType { SUCCESS, FAILURE, PARTIAL_FAILURE }

	public class SimpleQueryType {
		public string value;
		/// <summary>
		/// Enum members are serialized by name, so EQUALS or HOST_ID goes over the wire as that
		/// text.
		/// </summary>
		public simpleSearchType searchType;
	}

	public class StateQueryType {
		public StateType value;
		public simpleSearchType searchType;
	}

	public class fulfillmentsQueryParametersType {
		public SimpleQueryType product;
		public SimpleQueryType hostId;
		public StateQueryType state;
	}

	public class getFulfillmentsQueryRequestType {
		public fulfillmentsQueryParametersType queryParams;
		public string pageNumber;
		public string batchSize;
		public bool includeLicenseText;
	}

	public class getFulfillmentsQueryResponseType {
		/// <summary>
		/// XmlArrayItem keeps a responseData wrapper element with one fulfillment child per entry,
		/// unlike the XmlElement array in advancedFmtLCResponseDataType.
		/// </summary>
		[XmlArrayItem("fulfillment")]
		public fulfillmentDataType[] responseData;
	}

	public class entitlementPKType { public string entitlementId; }
	public class entitlementIdentifierType { public entitlementPKType primaryKeys; }
	public class fulfillmentPKType { public string fulfillmentId; }
	public class fulfillmentIdentifierType { public fulfillmentPKType primaryKeys; }
	public class entitlementLineItemPKType { public string activationId; }
	public class entitlementLineItemIdentifierType { public entitlementLineItemPKType primaryKeys; }
	public class productPKType { public string name; }
	public class productIdentifierType { public productPKType primaryKeys; }

	public class fulfillmentDataType {
		public entitlementIdentifierType entitlementIdentifier;
		public fulfillmentIdentifierType fulfillmentIdentifier;
		public entitlementLineItemIdentifierType lineItem;
		public productIdentifierType product;
		public string soldTo;
		public string shipToAddress;
		/// <summary>
		/// DataType date reads and writes only the calendar date, as xs:date, with no time part.
		/// </summary>
		[XmlElement(DataType = "date")]
		public DateTime expirationDate;
	}

	public class ServerIDsType {
		public string server1;
	}

	public class advancedFulfillmentLCDataType {
		public string fulfillmentId;
		public string childActivationId;
		public string fulfillCount;
		[XmlElement(DataType = "date")]
		public DateTime startDate;
		/// <summary>
		/// This follows XmlSerializer's Specified pattern: while this flag is false, startDate is
		/// left out of the request. The flag itself is never serialized.
		/// </summary>
		[XmlIgnore]
		public bool startDateSpecified;
		public string soldTo;
		public string shipToEmail;
		public string shipToAddress;
		public ServerIDsType serverHost;
		public bool overridePolicy;
	}

	public class advancedFulfillmentLCRequestType {
		[XmlArrayItem("fulfillment")]
		public advancedFulfillmentLCDataType[] fulfillmentList;
	}

	public class StatusInfoType {
		public StatusType status;
		public string reason;
	}

	public class advancedFulfillmentLCInfoType {
		public string fulfillmentId;
		public string licenseText;
	}

	public class advancedFmtLCResponseDataType {
		/// <summary>
		/// Entries are repeated upgradedFulfillmentInfo elements with no wrapper. LicenseFile.Write
		/// writes the licenseText of each entry as a line.
		/// </summary>
		[XmlElement("upgradedFulfillmentInfo")]
		public advancedFulfillmentLCInfoType[] upgradedFulfillmentInfo;
	}

	public class failedAdvancedFmtLCDataType {
		public advancedFulfillmentLCDataType fulfillment;
		public string reason;
	}

	public class advancedFulfillmentLCResponseType {
		public StatusInfoType statusInfo;
		/// <summary>
		/// responseData holds the issued licenses and failedData the refused fulfillments, each
		/// under its own wrapper element.
		/// </summary>
		[XmlArrayItem("fulfillment")]
		public advancedFmtLCResponseDataType[] responseData;
		[XmlArrayItem("failedFulfillment")]
		public failedAdvancedFmtLCDataType[] failedData;
	}
}
