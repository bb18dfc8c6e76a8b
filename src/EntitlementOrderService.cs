/*
 * A SOAP client for one entitlement query. getActivatableItemsQuery sends search criteria (an
 * entitlement id or an activation id) through SoapHttpClientProtocol.Invoke and gets back the
 * matching line items, each with its activation id, product name and expiration date. The binding
 * uses LicenseService's namespace constant, so both services' elements share one namespace.
 */
using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace lmSubscribe.EntitlementOrderService {
	/// <summary>
	/// SOAP client of the licensing back office's EntitlementOrderService, with the operation and
	/// data types that the service uses. Every element is in the binding's namespace.
	/// </summary>
	[WebServiceBinding(Name = "EntitlementOrderServiceSoapBinding", Namespace = LicenseService.LicenseService.Ns)]
	public class EntitlementOrderService : SoapHttpClientProtocol {
		/// <summary>
		/// Bare literal style makes the request object itself the body element
		/// searchActivatableItemRequest, with no wrapper named after the method.
		/// </summary>
		[SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
		[return: XmlElement("searchActivatableItemResponse")]
		public searchActivatableItemResponseType getActivatableItemsQuery(
		    [XmlElement("searchActivatableItemRequest")] searchActivatableItemRequestType request) {
			// Element 0 of Invoke's result is the deserialized response.
			return (searchActivatableItemResponseType)Invoke("getActivatableItemsQuery", new object[] { request })[0];
		}
	}

	public class SimpleQueryType {
		public string value;
	}

	public class searchActivatableItemDataType {
		public SimpleQueryType entitlementId;
		public SimpleQueryType activationId;
	}

	public class searchActivatableItemRequestType {
		public searchActivatableItemDataType activatableItemSearchCriteria;
		public string batchSize;
		public string pageNumber;
	}

	public class searchActivatableItemResponseType {
		/// <summary>
		/// As an XmlElement array, each item is a repeated activatableItem element directly under
		/// the response, with no enclosing array element.
		/// </summary>
		[XmlElement("activatableItem")]
		public activatableItemDetailType[] activatableItem;
	}

	public class activatableItemDetailType {
		public createEntitlementLineItemDataType activatableItemData;
	}

	public class idType { public string id; }
	public class productPKType { public string name; }
	public class productIdentifierType { public productPKType primaryKeys; }

	public class createEntitlementLineItemDataType {
		public idType activationId;
		public productIdentifierType product;
		[XmlElement(DataType = "date")]
		public DateTime expirationDate;
	}
}
