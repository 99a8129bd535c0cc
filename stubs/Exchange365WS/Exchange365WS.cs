// Stand-in for the generated EWS (Exchange Web Services) client that the legacy username/password
// path of the Exchange calendar part calls: a WCF ClientBase client whose FindItem operation sends
// a FindItem SOAP message, and the request and response types it reads. Called members only.
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace Exchange365WS
{
    public enum DefaultShapeNamesType { IdOnly, Default, AllProperties }
    public enum ItemQueryTraversalType { Shallow, SoftDeleted, Associated }
    public enum DistinguishedFolderIdNameType { calendar, contacts, inbox }
    public enum DateTimePrecisionType { Seconds, Milliseconds }
    public enum ResponseClassType { Success, Warning, Error }

    public class ItemIdType { public string Id { get; set; } }

    [XmlInclude(typeof(CalendarItemType))]
    public class ItemType
    {
        public ItemIdType ItemId { get; set; }
        public string Subject { get; set; }
        public string[] Categories { get; set; }
    }

    public class CalendarItemType : ItemType
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool IsAllDayEvent { get; set; }
        public string Location { get; set; }
    }

    public class CalendarViewType
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int MaxEntriesReturned { get; set; }
        public bool MaxEntriesReturnedSpecified { get; set; }
    }

    public class ItemResponseShapeType { public DefaultShapeNamesType BaseShape { get; set; } }

    [XmlInclude(typeof(DistinguishedFolderIdType))]
    public class BaseFolderIdType { }

    public class DistinguishedFolderIdType : BaseFolderIdType { public DistinguishedFolderIdNameType Id { get; set; } }

    public class FindItemType
    {
        public object Item { get; set; }
        public ItemResponseShapeType ItemShape { get; set; }
        public ItemQueryTraversalType Traversal { get; set; }
        public BaseFolderIdType[] ParentFolderIds { get; set; }
    }

    public class ArrayOfRealItemsType { public ItemType[] Items { get; set; } }

    public class FindItemParentType { public object Item { get; set; } }

    [XmlInclude(typeof(FindItemResponseMessageType))]
    public class ResponseMessageType
    {
        public ResponseClassType ResponseClass { get; set; }
        public string ResponseCode { get; set; }
        public string MessageText { get; set; }
    }

    public class FindItemResponseMessageType : ResponseMessageType { public FindItemParentType RootFolder { get; set; } }

    public class ArrayOfResponseMessagesType { public ResponseMessageType[] Items { get; set; } }

    public class FindItemResponseType { public ArrayOfResponseMessagesType ResponseMessages { get; set; } }

    [MessageContract(IsWrapped = false)]
    public class FindItemRequest
    {
        /// <summary>
        /// This constructor keeps only the precision and the FindItem body and ignores the
        /// impersonation, security context, culture, server version and time zone arguments. A
        /// svcutil-generated request class stores each argument in its own header member.
        /// </summary>
        public FindItemRequest(object exchangeImpersonation, object serializedSecurityContext, object mailboxCulture,
            object requestServerVersion, DateTimePrecisionType dateTimePrecision, object timeZoneContext, FindItemType findItem)
        {
            DateTimePrecision = dateTimePrecision;
            FindItem = findItem;
        }

        [MessageHeader] public DateTimePrecisionType DateTimePrecision;
        [MessageBodyMember] public FindItemType FindItem;
    }

    [MessageContract(IsWrapped = false)]
    public class FindItemResponse
    {
        [MessageBodyMember] public FindItemResponseType FindItemResponse1;
    }

    [ServiceContract]
    [XmlSerializerFormat]
    public interface ExchangeServicePortType
    {
        [OperationContract(Action = "http://schemas.microsoft.com/exchange/services/2006/messages/FindItem")]
        FindItemResponse FindItem(FindItemRequest request);
    }

    public class ExchangeServicePortTypeClient : ClientBase<ExchangeServicePortType>
    {
        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public FindItemResponse FindItem(FindItemRequest request) => Channel.FindItem(request);
    }
}
