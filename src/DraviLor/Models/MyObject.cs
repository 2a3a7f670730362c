/*
 * Builds an object record from an XML document of the same shape Group reads: each child of the
 * root is scanned, and each grandchild's name attribute selects the property it fills, with later
 * duplicates winning. Besides plain copies and lenient numeric parsing, it pulls an Ink= value out
 * of the Settings text into INK. It also decodes CaptureDateTime from the same seven-byte hex
 * layout EventObj uses for its timestamps. StateObj, the two request flags and ListLastEvents are
 * left at their defaults by the parser: ListLastEvents starts as an empty list and the flags as
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace DraviLor.Models
{
    public class MyObject
    {
        public DraviLor.Communication.StateObject StateObj { get; set; }

        /// <summary>
        /// Public fields rather than properties, both starting false; this class never sets them.
        /// </summary>
        public bool IsClientsAndSensorRequested;

        public bool IsLastEventRequested;

        public List<EventObj> ListLastEvents { get; set; } = new List<EventObj>();

        /// <summary>
        /// Requires a document with a root element, and each grandchild must carry a name attribute
        /// or the loop throws NullReferenceException. A malformed CaptureDateTime also escapes the
        /// constructor, unlike a malformed Settings value.
        /// </summary>
        public MyObject(XmlDocument doc)
        {
            foreach (XmlNode xe in doc.DocumentElement.ChildNodes)
            {
                // проход по свойствам объекта
                foreach (XmlNode xn in xe.ChildNodes)
                {
                    string value = xn.Attributes["name"].Value;

                    switch (value)
                    {
                        case "StructVer":
                            int.TryParse(xn.InnerText, out _structVer);
                            break;

                        case "ID":
                            // ID and Group are parsed as uint, so negative text becomes 0.
                            uint.TryParse(xn.InnerText, out _id);
                            break;

                        case "Group":
                            uint.TryParse(xn.InnerText, out _group);
                            break;

                        case "Number":
                            int.TryParse(xn.InnerText, out _number);
                            break;

                        case "ExternalNumber":
                            int.TryParse(xn.InnerText, out _externalNumber);
                            break;

                        case "DeviceID":
                            int.TryParse(xn.InnerText, out _deviceID);
                            break;

                        case "Partition":
                            int.TryParse(xn.InnerText, out _partition);
                            break;

                        case "Type":
                            int.TryParse(xn.InnerText, out _type);
                            break;

                        case "Flags":
                            int.TryParse(xn.InnerText, out _flags);
                            break;

                        case "LiveTimeout":
                            int.TryParse(xn.InnerText, out _liveTimeout);
                            break;

                        case "ScheduleInterval":
                            int.TryParse(xn.InnerText, out _scheduleInterval);
                            break;

                        case "Name":
                            Name = xn.InnerText;
                            break;

                        case "Descr":
                            Descr = xn.InnerText;
                            break;

                        case "GBR":
                            GBR = xn.InnerText;
                            break;

                        case "Password":
                            Password = xn.InnerText;
                            break;

                        case "Settings":
                            Settings = xn.InnerText;
                            try
                            {
                                // Extracts the text between "Ink=" and the next CRLF. For Settings
                                // "A=1\r\nInk=77\r\n", p is 5 and s is 11, so Substring(9, 2)
                                // gives "77". The match is case-sensitive and takes the first
                                // occurrence, even inside a longer key such as "XInk=".
                                if (Settings.Contains("Ink="))
                                {
                                    int p = Settings.IndexOf("Ink=");
                                    // If no CRLF follows, s is -1, the computed length is negative
                                    // and Substring throws. The empty catch swallows that, so INK
                                    // keeps its prior value (empty by default) while Settings
                                    // itself is already stored.
                                    int s = Settings.IndexOf("\r\n", p);

                                    INK = Settings.Substring(p + 4, s - p - 4);
                                }
                            }
                            catch { }
                            break;

                        case "GUID":
                            GUID = xn.InnerText;
                            break;

                        case "DataSize":
                            int.TryParse(xn.InnerText, out _dataSize);
                            break;

                        case "Data":
                            Data = xn.InnerText;
                            break;

                        case "State":
                            // State is the only 64-bit field, so values beyond int range parse
                            // here; invalid text still yields 0.
                            long.TryParse(xn.InnerText, out _state);
                            break;

                        case "StateMask":
                            int.TryParse(xn.InnerText, out _stateMask);
                            break;

                        case "DynamicState":
                            int.TryParse(xn.InnerText, out _dynamicState);
                            break;

                        case "MessageID":
                            int.TryParse(xn.InnerText, out _messageID);
                            break;

                        case "Key":
                            int.TryParse(xn.InnerText, out _key);
                            break;

                        case "CaptureDateTime":
                            // Same hex format as the timestamps in EventObj: byte 0 seconds
                            // through byte 4 month, bytes 5-6 the year in machine byte order.
                            // Fewer than 14 hex characters, a non-hex pair or an invalid date part
                            // throws, and nothing catches it, so the constructor fails.
                            byte[] byteArray = new byte[xn.InnerText.Length / 2];
                            for (int i = 0; i < byteArray.Length; i++)
                            {
                                string s = xn.InnerText.Substring(i * 2, 2);
                                byteArray[i] = Hex2Dec(s);
                            }

                            _captureDateTime = new DateTime(
                            BitConverter.ToInt16(byteArray, 5), byteArray[4], byteArray[3],
                            byteArray[2], byteArray[1], byteArray[0]);
                            break;

                        case "OriginServerId":
                            uint.TryParse(xn.InnerText, out _originServerId);
                            break;

                        case "UserId":
                            int.TryParse(xn.InnerText, out _userId);
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        #region Приватные методы

        /// <summary>
        /// Same helper as in EventObj: parses one two-character hex pair into a byte.
        /// </summary>
        private byte Hex2Dec(string input)
        {
            return byte.Parse(input, System.Globalization.NumberStyles.HexNumber);
        }

        #endregion

        /// <summary>
        /// Starts empty and is filled only when Settings contains an Ink= entry followed by a CRLF.
        /// </summary>
        public string INK { get; set; } = "";

        public int StructVer
        {
            get { return _structVer; }
            set { _structVer = value; }
        } private int _structVer;

        public uint ID
        {
            get { return _id; }
            set { _id = value; }
        } private uint _id;

        public int CanMove
        {
            get { return _canMove; }
            set { _canMove = value; }
        } private int _canMove;

        public uint Group
        {
            get { return _group; }
            set { _group = value; }
        } private uint _group;

        public int Number
        {
            get { return _number; }
            set { _number = value; }
        } private int _number;

        public int ExternalNumber
        {
            get { return _externalNumber; }
            set { _externalNumber = value; }
        } private int _externalNumber;

        public int DeviceID
        {
            get { return _deviceID; }
            set { _deviceID = value; }
        } private int _deviceID;

        public int Partition
        {
            get { return _partition; }
            set { _partition = value; }
        } private int _partition;

        public int Type
        {
            get { return _type; }
            set { _type = value; }
        } private int _type;

        public int Flags
        {
            get { return _flags; }
            set { _flags = value; }
        } private int _flags;

        public int LiveTimeout
        {
            get { return _liveTimeout; }
            set { _liveTimeout = value; }
        } private int _liveTimeout;

        public int ScheduleInterval
        {
            get { return _scheduleInterval; }
            set { _scheduleInterval = value; }
        } private int _scheduleInterval;

        /// <summary>
        /// Unlike INK, these strings stay null when the XML omits them.
        /// </summary>
        public string Name { get; set; }

        public string Descr { get; set; }

        public string GBR { get; set; }

        public string Password { get; set; }

        public string Settings { get; set; }

        public string GUID { get; set; }

        public int DataSize
        {
            get { return _dataSize; }
            set { _dataSize = value; }
        } private int _dataSize;

        public string Data { get; set; }

        public long State
        {
            get { return _state; }
            set { _state = value; }
        } private long _state;

        public int StateMask
        {
            get { return _stateMask; }
            set { _stateMask = value; }
        } private int _stateMask;

        public int DynamicState
        {
            get { return _dynamicState; }
            set { _dynamicState = value; }
        } private int _dynamicState;

        public int MessageID
        {
            get { return _messageID; }
            set { _messageID = value; }
        } private int _messageID;

        public int Key
        {
            get { return _key; }
            set { _key = value; }
        } private int _key;

        public DateTime CaptureDateTime
        {
            get { return _captureDateTime; }
            set { _captureDateTime = value; }
        } private DateTime _captureDateTime;

        public uint OriginServerId
        {
            get { return _originServerId; }
            set { _originServerId = value; }
        } private uint _originServerId;

        public int UserId
        {
            get { return _userId; }
            set { _userId = value; }
        } private int _userId;
    }
}
