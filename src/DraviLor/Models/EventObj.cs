/*
 * Builds an event record from one XML node whose child elements each carry a name attribute and a
 * text value, and maps each recognised name onto one property. Integer fields are parsed
 * leniently. DateTime and CreateDateTime arrive as hex strings that are decoded byte by byte
 * through Hex2Dec and assembled into a DateTime. ObjectState also sets OnGuard from one bit. For
 * certain type and subtype pairs, Data is decoded to text into EncryptData, which relies on Type,
 * SubType and DataSize having been read earlier in the same loop.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;

namespace DraviLor.Models
{
    public class EventObj
    {
        /// <summary>
        /// Leaves numeric fields at zero, dates at DateTime.MinValue and the string properties
        /// empty, for callers that fill the properties themselves.
        /// </summary>
        public EventObj() { }

        /// <summary>
        /// Expects doc to be the event element itself, not a whole document: only its direct
        /// children are read, one property per child. Children are processed in document order, so
        /// a repeated name overwrites the earlier value.
        /// </summary>
        public EventObj(XmlNode doc)
        {
            //
            // проход по свойствам объекта
            //
            foreach (XmlNode xn in doc.ChildNodes)
            {
                // Every child must have a name attribute. A missing attribute makes the indexer
                // return null and .Value throw NullReferenceException. A non-element child such as
                // a comment has null Attributes and fails the same way. Nothing catches this, so
                // one bad child aborts the whole constructor.
                string value = xn.Attributes["name"].Value;

                switch (value)
                {
                    case "StructVer":
                        // TryParse writes 0 into the field when the text is not a valid integer,
                        // so a malformed value silently becomes zero. The same holds for every
                        // numeric case below.
                        int.TryParse(xn.InnerText, out _structVer);
                        break;

                    case "DateTime":
                        // The value is a hex string with two characters per byte, and an odd
                        // trailing character is dropped by the integer division. At least 14
                        // characters (7 bytes) are needed, otherwise ToInt16 below throws.
                        byte[] byteArray = new byte[xn.InnerText.Length / 2];
                        for (int i = 0; i < byteArray.Length; i++)
                        {
                            string s = xn.InnerText.Substring(i * 2, 2);
                            // A pair such as "1E" becomes 30; a pair that is not hex makes
                            // byte.Parse throw FormatException.
                            byteArray[i] = Hex2Dec(s);
                        }

                        // Byte layout: 0 seconds, 1 minutes, 2 hours, 3 day, 4 month, and bytes
                        // 5-6 a 16-bit year read in the machine's byte order. On little-endian
                        // hosts the low byte comes first, so E8 03 there gives 0x03E8 = 1000.
                        // Bytes after the seventh are ignored. A part out of range, such as a
                        // month byte of 0 or 13, makes the DateTime constructor throw
                        // ArgumentOutOfRangeException.
                        _dateTime = new DateTime(
                            BitConverter.ToInt16(byteArray, 5), byteArray[4], byteArray[3],
                            byteArray[2], byteArray[1], byteArray[0]);
                        break;

                    case "CreateDateTime":
                        // Same hex decoding and byte layout as the DateTime case, stored into
                        // CreateDateTime.
                        byte[] byteArray1 = new byte[xn.InnerText.Length / 2];
                        for (int i = 0; i < byteArray1.Length; i++)
                        {
                            string s = xn.InnerText.Substring(i * 2, 2);
                            byteArray1[i] = Hex2Dec(s);
                        }

                        _createDateTime = new DateTime(
                            BitConverter.ToInt16(byteArray1, 5), byteArray1[4], byteArray1[3],
                            byteArray1[2], byteArray1[1], byteArray1[0]);
                        break;

                    case "ID":
                        int.TryParse(xn.InnerText, out _id);
                        break;

                    case "Type":
                        int.TryParse(xn.InnerText, out _type);
                        break;

                    case "SubType":
                        int.TryParse(xn.InnerText, out _subType);
                        break;

                    case "DeviceID":
                        int.TryParse(xn.InnerText, out _deviceID);
                        break;

                    case "ObjectID":
                        // ObjectID is unsigned, so negative text fails uint.TryParse and yields 0,
                        // while values above int.MaxValue up to 4294967295 are accepted.
                        uint.TryParse(xn.InnerText, out _objectID);
                        break;

                    case "ObjectGroupID":
                        int.TryParse(xn.InnerText, out _objectGroupID);
                        break;

                    case "MessageID":
                        int.TryParse(xn.InnerText, out _messageID);
                        break;

                    case "Info":
                        Info = xn.InnerText;
                        break;

                    case "ObjectState":
                        // OnGuard is recomputed from the parsed state. For example 0x10000 (65536)
                        // and 0x30001 both give true, while 0xFFFF gives false. Text that fails to
                        // parse becomes 0, which clears OnGuard.
                        int.TryParse(xn.InnerText, out _objectState);

                        // бит 16 - объект взят под охрану
                        if ((_objectState >> 16 & 1) == 1)
                            OnGuard = true;
                        else
                            OnGuard = false;
                        break;

                    case "ObjectStateChange":
                        int.TryParse(xn.InnerText, out _objectStateChange);
                        break;

                    case "SourceType":
                        int.TryParse(xn.InnerText, out _sourceType);
                        break;

                    case "SourceID":
                        int.TryParse(xn.InnerText, out _sourceID);
                        break;

                    case "ChannelID":
                        int.TryParse(xn.InnerText, out _channelID);
                        break;

                    case "ChannelNet":
                        int.TryParse(xn.InnerText, out _channelNet);
                        break;

                    case "ServerID":
                        int.TryParse(xn.InnerText, out _serverID);
                        break;

                    case "DeviceAddress":
                        int.TryParse(xn.InnerText, out _deviceAddress);
                        break;

                    case "Partition":
                        int.TryParse(xn.InnerText, out _partition);
                        break;

                    case "DeviceNumber":
                        int.TryParse(xn.InnerText, out _deviceNumber);
                        break;

                    case "ObjectNumber":
                        int.TryParse(xn.InnerText, out _objectNumber);
                        break;

                    case "SensorNumber":
                        int.TryParse(xn.InnerText, out _sensorNumber);
                        break;

                    case "PinNumber":
                        int.TryParse(xn.InnerText, out _pinNumber);
                        break;

                    case "KeyNumber":
                        int.TryParse(xn.InnerText, out _keyNumber);
                        break;

                    case "ShiftID":
                        int.TryParse(xn.InnerText, out _shiftID);
                        break;

                    case "DataSize":
                        int.TryParse(xn.InnerText, out _dataSize);
                        break;

                    case "Data":
                        Data = xn.InnerText;
                        // Only Type 3 with SubType 13, 14, 25 or 31 and a positive DataSize gets
                        // its hex payload converted to text; other events keep the raw hex in Data
                        // and leave EncryptData empty. The test reads fields set in earlier
                        // iterations, so Type, SubType and DataSize must appear before Data in the
                        // node. Otherwise they are still 0 here and the branch is skipped.
                        if (_type == 3 && (_subType == 13 || _subType == 14 || _subType == 25 || _subType == 31) && _dataSize > 0)
                        {
                            // DataSize only gates the branch; the number of decoded bytes comes
                            // from the text length. A non-hex pair throws FormatException out of
                            // the constructor.
                            byte[] byteArray2 = new byte[xn.InnerText.Length / 2];
                            for (int i = 0; i < byteArray2.Length; i++)
                            {
                                string s = xn.InnerText.Substring(i * 2, 2);
                                byteArray2[i] = Hex2Dec(s);
                            }
                            // The library's text is windows-1251.
                            EncryptData = SharpLib.ExtensionString.Ansi.GetString(byteArray2, 0, byteArray2.Length);
                        }
                        break;

                    // Unrecognised names are ignored, so extra elements in the XML do not break
                    // parsing.
                    default:
                        break;
                }
            }
        }

        public int StructVer
        {
            get { return _structVer; }
            set { _structVer = value; }
        } private int _structVer;

        public DateTime DateTime
        {
            get { return _dateTime; }
            set { _dateTime = value; }
        } private DateTime _dateTime;

        public DateTime CreateDateTime
        {
            get { return _createDateTime; }
            set { _createDateTime = value; }
        } private DateTime _createDateTime;

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        } private int _id;

        public int Type
        {
            get { return _type; }
            set { _type = value; }
        } private int _type;

        public int SubType
        {
            get { return _subType; }
            set { _subType = value; }
        } private int _subType;

        public int DeviceID
        {
            get { return _deviceID; }
            set { _deviceID = value; }
        } private int _deviceID;

        public uint ObjectID
        {
            get { return _objectID; }
            set { _objectID = value; }
        } private uint _objectID;

        public int ObjectGroupID
        {
            get { return _objectGroupID; }
            set { _objectGroupID = value; }
        } private int _objectGroupID;

        public int MessageID
        {
            get { return _messageID; }
            set { _messageID = value; }
        } private int _messageID;

        /// <summary>
        /// Info, Data, SensorName, EncryptData and Descr start as empty strings, so they are
        /// non-null when the XML omits them unless a caller assigns null.
        /// </summary>
        public string Info { get; set; } = "";

        public int ObjectState
        {
            get { return _objectState; }
            set { _objectState = value; }
        } private int _objectState;

        public int ObjectStateChange
        {
            get { return _objectStateChange; }
            set { _objectStateChange = value; }
        } private int _objectStateChange;

        public int SourceType
        {
            get { return _sourceType; }
            set { _sourceType = value; }
        } private int _sourceType;

        public int SourceID
        {
            get { return _sourceID; }
            set { _sourceID = value; }
        } private int _sourceID;

        public int ChannelID
        {
            get { return _channelID; }
            set { _channelID = value; }
        } private int _channelID;
        
        public int ChannelNet
        {
            get { return _channelNet; }
            set { _channelNet = value; }
        } private int _channelNet;

        public int ServerID
        {
            get { return _serverID; }
            set { _serverID = value; }
        } private int _serverID;

        public int DeviceAddress
        {
            get { return _deviceAddress; }
            set { _deviceAddress = value; }
        } private int _deviceAddress;

        public int Partition
        {
            get { return _partition; }
            set { _partition = value; }
        } private int _partition;

        public int DeviceNumber
        {
            get { return _deviceNumber; }
            set { _deviceNumber = value; }
        } private int _deviceNumber;

        public int ObjectNumber
        {
            get { return _objectNumber; }
            set { _objectNumber = value; }
        } private int _objectNumber;

        public int SensorNumber
        {
            get { return _sensorNumber; }
            set { _sensorNumber = value; }
        } private int _sensorNumber;

        public int PinNumber
        {
            get { return _pinNumber; }
            set { _pinNumber = value; }
        } private int _pinNumber;

        public int KeyNumber
        {
            get { return _keyNumber; }
            set { _keyNumber = value; }
        } private int _keyNumber;

        public int ShiftID
        {
            get { return _shiftID; }
            set { _shiftID = value; }
        } private int _shiftID;

        public int DataSize
        {
            get { return _dataSize; }
            set { _dataSize = value; }
        } private int _dataSize;

        public string Data { get; set; } = "";

        public bool OnGuard { get; set; }

        public string SensorName { get; set; } = "";
        
        public string EncryptData { get; set; } = "";
        
        public string Descr { get; set; } = "";

        #region Приватные методы

        /// <summary>
        /// Parses the two-character pair passed by the constructor loops into one byte.
        /// NumberStyles.HexNumber accepts upper or lower case digits and surrounding whitespace,
        /// but no 0x prefix.
        /// </summary>
        private byte Hex2Dec(string input)
        {
            return byte.Parse(input, System.Globalization.NumberStyles.HexNumber);
        }

        #endregion
    }
}
