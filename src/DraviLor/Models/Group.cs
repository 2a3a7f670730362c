/*
 * Builds a group record from an XML document by walking every child of the root element and
 * treating each grandchild as a named property. Several child elements therefore merge into one
 * object, with later values overwriting earlier ones. Numeric fields use TryParse and become 0 on
 * bad text, text fields are copied as-is, and unlisted names are ignored.
 */
using System;
using System.Xml;

namespace DraviLor.Models
{
    public class Group
    {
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

        public int Type
        {
            get { return _type; }
            set { _type = value; }
        } private int _type;

        public string Name { get; set; }

        public string Descr { get; set; }

        public string Settings { get; set; }

        public int AutoProcess
        {
            get { return _autoProcess; }
            set { _autoProcess = value; }
        } private int _autoProcess;

        public int ServerID
        {
            get { return _serverID; }
            set { _serverID = value; }
        } private int _serverID;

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

        /// <summary>
        /// Requires doc.DocumentElement to be non-null; an empty XmlDocument makes the outer loop
        /// throw NullReferenceException before any field is set.
        /// </summary>
        public Group(XmlDocument doc)
        {
            foreach (XmlNode xe in doc.DocumentElement.ChildNodes)
            {
                //
                // проход по свойствам объекта
                //
                foreach (XmlNode xn in xe.ChildNodes)
                {
                    // Every grandchild, including non-element nodes such as comments or text
                    // directly inside a child, must expose a name attribute. Otherwise this line
                    // throws NullReferenceException and the constructor fails.
                    string value = xn.Attributes["name"].Value;

                    switch (value)
                    {
                        case "StructVer":
                            int.TryParse(xn.InnerText, out _structVer);
                            break;

                        case "ID":
                            // ID and OriginServerId are unsigned: negative text yields 0, while
                            // values up to 4294967295 parse.
                            uint.TryParse(xn.InnerText, out _id);
                            break;

                        case "Type":
                            int.TryParse(xn.InnerText, out _type);
                            break;

                        case "Name":
                            // Name, Descr and Settings are copied verbatim and stay null when the
                            // XML lacks them, unlike the strings in EventObj, which default to
                            // empty.
                            Name = xn.InnerText;
                            break;

                        case "Descr":
                            Descr = xn.InnerText;
                            break;

                        case "Settings":
                            Settings = xn.InnerText;
                            break;

                        case "AutoProcess":
                            int.TryParse(xn.InnerText, out _autoProcess);
                            break;

                        case "ServerID":
                            int.TryParse(xn.InnerText, out _serverID);
                            break;

                        case "Number":
                            int.TryParse(xn.InnerText, out _number);
                            break;

                        case "ExternalNumber":
                            int.TryParse(xn.InnerText, out _externalNumber);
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
    }
}
