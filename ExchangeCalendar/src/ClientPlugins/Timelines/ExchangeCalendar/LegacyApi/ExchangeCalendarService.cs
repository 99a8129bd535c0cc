/*
 * Fetches calendar items in a date range from an Exchange Web Services endpoint, signing in with a
 * user name and password. GetCalendarItems builds the binding, the client and a calendar view,
 * then hands them to GetItems, which sends one FindItem request against the calendar folder and
 * unwraps the reply. Security modes, array sizes, indexes and the endpoint URL all come from
 * ConstantTables and StringResources lookups, so changing them means changing those embedded
 * resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Exchange365WS;
using static ConstantTables;
using static StringResources;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi
{
    public class ExchangeCalendarService
    {
        /// <summary>
        /// The client is disposed when this method returns, but GetItems has already finished the
        /// FindItem call by then, so the returned sequence only walks response data already in
        /// memory.
        /// </summary>
        public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
        {
            // Create the binding
            BasicHttpBinding binding = new BasicHttpBinding();
            // The security mode and the transport credential type both come from the constant
            // table and must match the scheme of the endpoint URL below.
            binding.Security.Mode = (BasicHttpSecurityMode)GetInt(2);
            binding.Security.Transport.ClientCredentialType = (HttpClientCredentialType)GetInt(2);

            // Create the client
            Uri url = new Uri(GetString(4650));
            EndpointAddress endPoint = new EndpointAddress(url);
            using ExchangeServicePortTypeClient service = new ExchangeServicePortTypeClient(binding, endPoint);
            // These credentials are sent as the transport credential type set on the binding
            // requires.
            service.ClientCredentials.UserName.UserName = username;
            service.ClientCredentials.UserName.Password = password;

            // Query Appointments
            var range = new CalendarViewType
            {
                StartDate = from,
                EndDate = to,
                MaxEntriesReturned = ConstantTables.GetInt(16),
                MaxEntriesReturnedSpecified = ConstantTables.GetInt(2) != 0
            };

            return GetItems(service, range);
        }

        private static IEnumerable<CalendarItemType> GetItems(ExchangeServicePortTypeClient service, CalendarViewType paging)
        {
            FindItemType request = new FindItemType();
            request.Item = paging;

            // The base shape, taken from the constant table, decides which item properties the
            // server fills in.
            request.ItemShape = new ItemResponseShapeType { BaseShape = (DefaultShapeNamesType)GetInt(8) };
            // Shallow returns only items directly in the calendar folder, not items in its
            // subfolders.
            request.Traversal = ItemQueryTraversalType.Shallow;

            // The array length and the slot index come from separate constants and must agree, so
            // that the slot written here is the one read back two lines down.
            DistinguishedFolderIdType[] folderIds = new DistinguishedFolderIdType[GetInt(2)];
            folderIds[GetInt(3)] = new DistinguishedFolderIdType();
            request.ParentFolderIds = folderIds;
            (request.ParentFolderIds[GetInt(3)] as DistinguishedFolderIdType).Id = DistinguishedFolderIdNameType.calendar;

            // Only the request body and a time precision are passed; the other SOAP header
            // arguments are left null.
            FindItemResponse response = service.FindItem(new FindItemRequest(null, null, null, null, (DateTimePrecisionType)GetInt(3), null, request));

            // Any response class other than Success, warnings included, throws with the server's
            // code and text formatted into a resource template.
            if (response.FindItemResponse1.ResponseMessages.Items[GetInt(3)].ResponseClass != ResponseClassType.Success)
                throw new Exception(string.Format(GetString(4634), response.FindItemResponse1.ResponseMessages.Items[GetInt(3)].ResponseCode, response.FindItemResponse1.ResponseMessages.Items[GetInt(3)].MessageText));

            var rootFolder = (response.FindItemResponse1.ResponseMessages.Items[GetInt(3)] as FindItemResponseMessageType)
                .RootFolder;

            // The cast throws InvalidCastException if the root folder holds some other item
            // container.
            var items = (ArrayOfRealItemsType)rootFolder.Item;

            // Items is null when nothing falls in the range, so that case returns a new array
            // instead of a sequence over null.
            if (items.Items == null)
            {
                return new CalendarItemType[GetInt(3)];
            }

            // Cast is lazy, so an element that is not a CalendarItemType throws only when the
            // caller reaches it.
            return items.Items.Cast<CalendarItemType>();
        }
    }
}
