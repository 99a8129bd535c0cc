/*
 * Holds one calendar event as a tree of mutable objects: the outer class keeps the event's scalar
 * values, and nested classes group related values such as the start and end points, body,
 * organizer, response status and locations. Every property is a plain get/set over a private field
 * with no checks, so nothing ties values together; an end earlier than its start, for example, is
 * stored as given. Unset reference members stay null, unset bools read false, the int reads 0 and
 * unset DateTime members read DateTime.MinValue, so readers must treat those defaults as possibly
 * meaning absent.
 */
using System;
using System.Collections.Generic;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Property names are lowercase and kept exactly as written; any reflection-based mapping that
    /// matches member names, such as a JSON serializer, sees them as spelled, so renaming one
    /// changes what it binds to.
    /// </summary>
    public class Office365CalendarItem
    {
        /// <summary>
        /// Pairs a free-form response string with a DateTime; nothing limits response to a fixed
        /// set of values, and time reads DateTime.MinValue until it is set.
        /// </summary>
        public class ResponseStatus
        {
            private string _response;
            private DateTime _time;

            public string response
            {
                get { return _response;}
                set { _response = value; }
            }

            public DateTime time
            {
                get { return _time; }
                set { _time = value; }
            }
        }

        /// <summary>
        /// contentType is a plain string that is never checked against content, so code that shows
        /// content must read contentType itself to decide how to treat the text.
        /// </summary>
        public class Body
        {
            private string _contentType;
            private string _content;

            public string contentType
            {
                get { return _contentType; }
                set { _contentType = value; }
            }

            public string content
            {
                get { return _content; }
                set { _content = value; }
            }
        }

        /// <summary>
        /// Start and End have the same two members but are separate types, so a Start instance
        /// cannot be assigned to the end property, or the reverse, without copying the fields
        /// across.
        /// </summary>
        public class Start
        {
            /// <summary>
            /// The DateTime holds no zone name; its meaning depends on pairing it with timeZone,
            /// and an unset value reads DateTime.MinValue with Kind Unspecified.
            /// </summary>
            private DateTime _dateTime;
            private string _timeZone;

            public DateTime dateTime
            {
                get { return _dateTime; }
                set { _dateTime = value; }
            }

            public string timeZone
            {
                get { return _timeZone; }
                set { _timeZone = value; }
            }
        }

        /// <summary>
        /// Mirrors Start field for field; a change to the shape of one has to be repeated in the
        /// other for the two to stay parallel.
        /// </summary>
        public class End
        {
            private DateTime _dateTime;
            private string _timeZone;

            public DateTime dateTime
            {
                get { return _dateTime; }
                set { _dateTime = value; }
            }

            public string timeZone
            {
                get { return _timeZone; }
                set { _timeZone = value; }
            }
        }

        public class Address
        {
        }

        /// <summary>
        /// Used by Organizer; name and address are independent strings, and address gets no format
        /// check.
        /// </summary>
        public class EmailAddress
        {
            private string _name;
            private string _address;

            public string name
            {
                get { return _name; }
                set { _name = value; }
            }

            public string address
            {
                get { return _address; }
                set { _address = value; }
            }
        }

        /// <summary>
        /// Adds one level of nesting around EmailAddress, so reading the address takes
        /// organizer.emailAddress.address, and either step can be null.
        /// </summary>
        public class Organizer
        {
            private EmailAddress _emailAddress;

            public EmailAddress emailAddress
            {
                get { return _emailAddress; }
                set { _emailAddress = value; }
            }
        }

        /// <summary>
        /// Both members are doubles that default to 0.0, so an instance whose values were never set
        /// reads the same as a point at latitude 0, longitude 0.
        /// </summary>
        public class Coordinates
        {
            private double _latitude;
            private double _longitude;

            public double latitude
            {
                get { return _latitude; }
                set { _latitude = value; }
            }

            public double longitude
            {
                get { return _longitude; }
                set { _longitude = value; }
            }
        }

        /// <summary>
        /// The nested address and coordinates references start as null, so
        /// location.coordinates.latitude throws NullReferenceException unless coordinates was
        /// assigned first.
        /// </summary>
        public class Location
        {
            private string _displayName;
            private string _locationUri;
            private string _locationType;
            private string _uniqueId;
            private string _uniqueIdType;
            private Address _address;
            private Coordinates _coordinates;

            public string displayName
            {
                get { return _displayName; }
                set { _displayName = value; }
            }

            public string locationUri
            {
                get { return _locationUri; }
                set { _locationUri = value; }
            }

            public string locationType
            {
                get { return _locationType; }
                set { _locationType = value; }
            }

            public string uniqueId
            {
                get { return _uniqueId; }
                set { _uniqueId = value; }
            }

            public string uniqueIdType
            {
                get { return _uniqueIdType; }
                set { _uniqueIdType = value; }
            }

            public Address address
            {
                get { return _address; }
                set { _address = value; }
            }

            public Coordinates coordinates
            {
                get { return _coordinates; }
                set { _coordinates = value; }
            }
        }

        private string _id;
        private DateTime _createdDateTime;
        private DateTime _lastModifiedDateTime;
        private string _changeKey;
        /// <summary>
        /// Element type is object, so any value can be added and readers must cast or type-check
        /// each entry; the list itself is null until assigned.
        /// </summary>
        private List<object> _categories;
        private string _originalStartTimeZone;
        private string _originalEndTimeZone;
        private string _iCalUId;
        /// <summary>
        /// Defaults to 0 and is not tied to _isReminderOn; nothing here rejects a negative value.
        /// </summary>
        private int _reminderMinutesBeforeStart;
        private bool _isReminderOn;
        private bool _hasAttachments;
        private string _subject;
        private string _bodyPreview;
        private string _importance;
        private string _sensitivity;
        private bool _isAllDay;
        private bool _isCancelled;
        private bool _isOrganizer;
        private bool _responseRequested;
        /// <summary>
        /// _seriesMasterId, _onlineMeetingUrl and _recurrence are typed object, so they accept any
        /// value, including null, and consumers must test the runtime type before using them.
        /// </summary>
        private object _seriesMasterId;
        private string _showAs;
        private string _type;
        private string _webLink;
        private object _onlineMeetingUrl;
        private object _recurrence;
        private ResponseStatus _responseStatus;
        private Body _body;
        private Start _start;
        private End _end;
        /// <summary>
        /// _location and _locations are separate fields; assigning one never fills or updates the
        /// other, so code that needs every location must read both.
        /// </summary>
        private Location _location;
        private List<Location> _locations;
        /// <summary>
        /// Typed List&lt;object&gt;, so no shape is enforced on attendee entries; readers must cast
        /// each element.
        /// </summary>
        private List<object> _attendees;
        private Organizer _organizer;

        public string id
        {
            get { return _id; }
            set { _id = value; }
        }

        public DateTime createdDateTime
        {
            get { return _createdDateTime; }
            set { _createdDateTime = value; }
        }

        public DateTime lastModifiedDateTime
        {
            get { return _lastModifiedDateTime; }
            set { _lastModifiedDateTime = value; }
        }

        public string changeKey
        {
            get { return _changeKey; }
            set { _changeKey = value; }
        }

        /// <summary>
        /// Returns the stored list itself rather than a copy, so adding to the returned list
        /// changes this item's contents.
        /// </summary>
        public List<object> categories
        {
            get { return _categories; }
            set { _categories = value; }
        }

        public string originalStartTimeZone
        {
            get { return _originalStartTimeZone; }
            set { _originalStartTimeZone = value; }
        }

        public string originalEndTimeZone
        {
            get { return _originalEndTimeZone; }
            set { _originalEndTimeZone = value; }
        }

        public string iCalUId
        {
            get { return _iCalUId; }
            set { _iCalUId = value; }
        }

        public int reminderMinutesBeforeStart
        {
            get { return _reminderMinutesBeforeStart; }
            set { _reminderMinutesBeforeStart = value; }
        }

        public bool isReminderOn
        {
            get { return _isReminderOn; }
            set { _isReminderOn = value; }
        }

        public bool hasAttachments
        {
            get { return _hasAttachments; }
            set { _hasAttachments = value; }
        }

        public string subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        public string bodyPreview
        {
            get { return _bodyPreview; }
            set { _bodyPreview = value; }
        }

        public string importance
        {
            get { return _importance; }
            set { _importance = value; }
        }

        public string sensitivity
        {
            get { return _sensitivity; }
            set { _sensitivity = value; }
        }

        public bool isAllDay
        {
            get { return _isAllDay; }
            set { _isAllDay = value; }
        }

        public bool isCancelled
        {
            get { return _isCancelled; }
            set { _isCancelled = value; }
        }

        public bool isOrganizer
        {
            get { return _isOrganizer; }
            set { _isOrganizer = value; }
        }

        public bool responseRequested
        {
            get { return _responseRequested; }
            set { _responseRequested = value; }
        }

        public object seriesMasterId
        {
            get { return _seriesMasterId; }
            set { _seriesMasterId = value; }
        }

        public string showAs
        {
            get { return _showAs; }
            set { _showAs = value; }
        }

        public string type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string webLink
        {
            get { return _webLink; }
            set { _webLink = value; }
        }

        public object onlineMeetingUrl
        {
            get { return _onlineMeetingUrl; }
            set { _onlineMeetingUrl = value; }
        }

        public object recurrence
        {
            get { return _recurrence; }
            set { _recurrence = value; }
        }

        public ResponseStatus responseStatus
        {
            get { return _responseStatus; }
            set { _responseStatus = value; }
        }

        public Body body
        {
            get { return _body; }
            set { _body = value; }
        }

        /// <summary>
        /// Returns the stored Start instance, so setting start.dateTime through this getter edits
        /// this item directly.
        /// </summary>
        public Start start
        {
            get { return _start; }
            set { _start = value; }
        }

        public End end
        {
            get { return _end; }
            set { _end = value; }
        }

        public Location location
        {
            get { return _location; }
            set { _location = value; }
        }

        public List<Location> locations
        {
            get { return _locations; }
            set { _locations = value; }
        }

        public List<object> attendees
        {
            get { return _attendees; }
            set { _attendees = value; }
        }

        public Organizer organizer
        {
            get { return _organizer; }
            set { _organizer = value; }
        }
    }
}
