// Stand-in for the licensing back office, which can't be had here: it serves the two SOAP
// services that the worker calls (LicenseService and EntitlementOrderService) from a small XML
// data file, over HTTP with basic authentication. As a licence server it always refuses a renewal.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using lmSubscribe.EntitlementOrderService;
using lmSubscribe.LicenseService;

namespace LicensingServices {
	public static class Program {
		private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
		private const string Refusal = "Refused: this stand-in for the license server issues no license.";
		private static XElement data;

		/// <summary>
		/// LicensingServices.exe PREFIX DATAFILE, e.g. http://localhost:8085/ data.xml
		/// </summary>
		private static void Main(string[] args) {
			Start(args[0], args[1]);
			Console.WriteLine("Licensing services stand-in listening on " + args[0]);
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// Serves both services on the prefix, on a background thread, until the listener stops.
		/// </summary>
		public static HttpListener Start(string prefix, string dataFile) {
			data = XElement.Load(dataFile);
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			new Thread(() => {
				while (listener.IsListening) {
					HttpListenerContext context;
					try {
						context = listener.GetContext();
					} catch (Exception) {
						return;
					}
					try {
						Serve(context);
					} catch (Exception e) {
						Console.WriteLine(e);
						context.Response.StatusCode = 500;
					}
					context.Response.Close();
				}
			}) { IsBackground = true }.Start();
			return listener;
		}

		/// <summary>
		/// Every request needs the user's basic credentials; an authenticated GET is the logon check.
		/// </summary>
		private static void Serve(HttpListenerContext context) {
			string credentials = (string)data.Attribute("user") + ":" + (string)data.Attribute("password");
			if (context.Request.Headers["Authorization"] != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials))) {
				context.Response.StatusCode = 401;
				context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"licensing\"");
				return;
			}
			if (context.Request.HttpMethod != "POST")
				return;
			XElement request = XElement.Load(context.Request.InputStream).Element(XName.Get("Body", Soap)).Elements().First();
			object answer;
			switch (request.Name.LocalName) {
			case "getFulfillmentsQueryRequest":
				answer = Fulfillments(Read<getFulfillmentsQueryRequestType>(request).queryParams);
				break;
			case "searchActivatableItemRequest":
				answer = ActivatableItems(Read<searchActivatableItemRequestType>(request).activatableItemSearchCriteria);
				break;
			case "renewFulfillmentRequest":
				answer = Renew(Read<advancedFulfillmentLCRequestType>(request));
				break;
			default:
				throw new NotSupportedException(request.Name.ToString());
			}
			context.Response.ContentType = "text/xml; charset=utf-8";
			using (XmlWriter writer = XmlWriter.Create(context.Response.OutputStream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) })) {
				writer.WriteStartElement("soap", "Envelope", Soap);
				writer.WriteStartElement("soap", "Body", Soap);
				Serializer(answer.GetType(), request.Name.LocalName.Replace("Request", "Response")).Serialize(writer, answer);
			}
		}

		private static XmlSerializer Serializer(Type type, string element) {
			return new XmlSerializer(type, null, new Type[0], new XmlRootAttribute(element) { Namespace = LicenseService.Ns }, LicenseService.Ns);
		}

		private static T Read<T>(XElement request) {
			return (T)Serializer(typeof(T), request.Name.LocalName).Deserialize(request.CreateReader());
		}

		/// <summary>
		/// The fulfillments of the host id, product name and state asked for.
		/// </summary>
		private static getFulfillmentsQueryResponseType Fulfillments(fulfillmentsQueryParametersType query) {
			return new getFulfillmentsQueryResponseType { responseData = data.Descendants("fulfillment").Where(f =>
			    ((string)f.Attribute("hostId") == query.hostId.value) &&
			    ((string)f.Parent.Attribute("product") == query.product.value) &&
			    ((string)f.Attribute("state") == query.state.value.ToString())).Select(f => new fulfillmentDataType {
				entitlementIdentifier = new entitlementIdentifierType { primaryKeys = new entitlementPKType { entitlementId = (string)f.Parent.Parent.Attribute("id") } },
				fulfillmentIdentifier = new fulfillmentIdentifierType { primaryKeys = new fulfillmentPKType { fulfillmentId = (string)f.Attribute("id") } },
				lineItem = new entitlementLineItemIdentifierType { primaryKeys = new entitlementLineItemPKType { activationId = (string)f.Parent.Attribute("activationId") } },
				product = new lmSubscribe.LicenseService.productIdentifierType { primaryKeys = new lmSubscribe.LicenseService.productPKType { name = (string)f.Parent.Attribute("product") } },
				soldTo = (string)f.Parent.Parent.Attribute("soldTo"),
				shipToAddress = (string)f.Parent.Parent.Attribute("shipToAddress"),
				expirationDate = (DateTime)f.Attribute("expirationDate")
			}).ToArray() };
		}

		/// <summary>
		/// The line items of the activation id or of the entitlement asked for.
		/// </summary>
		private static searchActivatableItemResponseType ActivatableItems(searchActivatableItemDataType criteria) {
			return new searchActivatableItemResponseType { activatableItem = data.Descendants("lineItem").Where(l =>
			    ((criteria.activationId != null) && ((string)l.Attribute("activationId") == criteria.activationId.value)) ||
			    ((criteria.entitlementId != null) && ((string)l.Parent.Attribute("id") == criteria.entitlementId.value))).Select(l =>
			    new activatableItemDetailType { activatableItemData = new createEntitlementLineItemDataType {
				activationId = new idType { id = (string)l.Attribute("activationId") },
				product = new lmSubscribe.EntitlementOrderService.productIdentifierType { primaryKeys = new lmSubscribe.EntitlementOrderService.productPKType { name = (string)l.Attribute("product") } },
				expirationDate = (DateTime)l.Attribute("expirationDate")
			} }).ToArray() };
		}

		/// <summary>
		/// Always refuses: no license text is ever issued, and each requested fulfillment comes
		/// back as sent, with the reason.
		/// </summary>
		private static advancedFulfillmentLCResponseType Renew(advancedFulfillmentLCRequestType request) {
			return new advancedFulfillmentLCResponseType {
				statusInfo = new StatusInfoType { status = StatusType.FAILURE, reason = Refusal },
				failedData = request.fulfillmentList.Select(f => new failedAdvancedFmtLCDataType { fulfillment = f, reason = Refusal }).ToArray()
			};
		}
	}
}
