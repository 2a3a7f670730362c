/*
 * Holds one user account record and converts it to and from a flat XML form in which each field is
 * a var element identified by its name attribute. The XmlNode constructor walks those elements. It
 * parses numbers into backing fields, takes FIO out of the Settings text and splits the
 * comma-separated ClientFilter into ClientFilterList. GetUserAsStr goes the other way, rebuilding
 * Settings from FIO and ClientFilter from ClientFilterList. CloneUser makes a copy whose lists are
 * independent, while CopyUser overwrites an existing record's attributes but keeps its identity
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;

namespace DraviLor.Models
{
    /// <summary>
    /// Структура клиента для PCN
    /// </summary>
    public class UserPCN
    {
        /// <summary>
        /// Not set by the XML constructor and not copied by CloneUser or CopyUser, so a clone
        /// starts with false whatever the source holds.
        /// </summary>
        public bool IsChange { get; set; } = false;

        /// <summary>
        /// The numeric properties keep explicit backing fields because the XML constructor passes
        /// those fields to TryParse as out arguments, which a property cannot be.
        /// </summary>
        private int _structVer;
        /// <summary>
        /// Структура записи пользователя
        /// </summary>
        public int StructVer
        {
            get { return _structVer; }
            set { _structVer = value; }
        }

        private uint _id;
        /// <summary>
        /// Идентификатор пользователя
        /// </summary>
        public uint ID
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Has no var element of its own: the constructor takes it from the Fio= entry inside
        /// Settings, and GetSettings writes it back the same way.
        /// </summary>
        public string FIO { get; set; } = "";
        /// <summary>
        /// Идентификаторы объектов пользователя (ссылки)
        /// </summary>
        public List<uint> ListID { set; get; } = new List<uint>();

        private int _role;
        /// <summary>
        /// Роль пользователя
        /// </summary>
        public int Role
        {
            get { return _role; }
            set { _role = value; }
        }

        private int _rights;
        /// <summary>
        /// Права уровня пользователя
        /// </summary>
        public int Rights
        {
            get { return _rights; }
            set { _rights = value; }
        }        
        /// <summary>
        /// Имя
        /// </summary>
        public string Name { get; set; } = "";
        /// <summary>
        /// Описание
        /// </summary>
        public string Descr { get; set; } = "";
        /// <summary>
        /// Пароль
        /// </summary>
        public string Password { get; set; } = "";
        private int _objectCount;
        /// <summary>
        /// Количество обьектов
        /// </summary>
        public int ObjectCount
        {
            get { return _objectCount; }
            set { _objectCount = value; }
        }

        /// <summary>
        /// Настройки
        /// </summary>
        public string Settings { get; set; } = "";
        
        private int _flags;
        /// <summary>
        /// Флаги пользователя
        /// </summary>
        public int Flags
        {
            get { return _flags; }
            set { _flags = value; }
        }

        private int _clientTyp;
        /// <summary>
        /// Тип подключения клиента
        /// </summary>
        public int ClientTyp
        {
            get { return _clientTyp; }
            set { _clientTyp = value; }
        }

        /// <summary>
        /// Фильтр для событий
        /// </summary>
        public string EventFilter { get; set; } = "";

        /// <summary>
        /// Фильтр для учетных записей
        /// </summary>
        public string ClientFilter { get; set; } = "";

        /// <summary>
        /// Фильтр для учетных записей в виде списка
        /// </summary>
        public List<string> ClientFilterList { get; set; } = new List<string>();

        private int _originServerId;
        /// <summary>
        /// Идентификатор сервера
        /// </summary>
        public int OriginServerId
        {
            get { return _originServerId; }
            set { _originServerId = value; }
        }

        public UserPCN()
        {

        }

        /// <summary>
        /// Expects the node whose children are the var elements, that is, the user element that
        /// GetUserAsStr writes, not the userlist root. Every child must carry a name attribute, or
        /// the indexer returns null and reading Value throws. Names that match no case are ignored,
        /// and when a scalar name repeats, the last value wins.
        /// </summary>
        public UserPCN(XmlNode doc)
        {
            foreach (XmlNode childnode in doc.ChildNodes)
            {
                string name = childnode.Attributes["name"].Value;

                switch (name)
                {
                    case "StructVer":
                        // TryParse writes 0 when the text is not a valid number, so a bad value
                        // replaces any earlier one with 0 rather than leaving it.
                        int.TryParse(childnode.InnerText, out _structVer);
                        break;
                    case "ID":
                        uint.TryParse(childnode.InnerText, out _id);
                        break;
                    case "Role":
                        int.TryParse(childnode.InnerText, out _role);
                        break;
                    case "Rights":
                        int.TryParse(childnode.InnerText, out _rights);
                        break;
                    case "Name":
                        Name = childnode.InnerText;
                        break;
                    case "Descr":
                        Descr = childnode.InnerText;
                        break;
                    case "Password":
                        Password = childnode.InnerText;
                        break;
                    case "ObjectCount":
                        int.TryParse(childnode.InnerText, out _objectCount);
                        break;
                    case "Settings":
                        Settings = childnode.InnerText;
                        try
                        {
                            // FIO is the text between Fio= and the next CRLF. For Settings
                            // "Fio=ABC\r\nRights=1\r\n", firstindex is 0 and lastindex is 7, so
                            // Substring(4, 3) yields "ABC".
                            if (Settings.Contains("Fio="))
                            {
                                var firstindex = Settings.IndexOf("Fio=");
                                // If no CRLF follows, IndexOf returns -1, the computed length goes
                                // negative and Substring throws. The empty catch then leaves FIO
                                // with the value it had.
                                var lastindex = Settings.IndexOf("\r\n", firstindex);
                                FIO = Settings.Substring(firstindex + 4, lastindex - firstindex - 4);
                            }
                        }
                        catch { }
                        break;
                    case "Flags":
                        int.TryParse(childnode.InnerText, out _flags);
                        break;
                    case "ClientTyp":
                        int.TryParse(childnode.InnerText, out _clientTyp);
                        break;
                    case "EventFilter":
                        EventFilter = childnode.InnerText;
                        break;
                    case "ClientFilter":
                        ClientFilter = childnode.InnerText;
                        // Empty pieces from leading, doubled or trailing commas are skipped, so
                        // "a,,b," gives a list of "a" and "b". Entries are appended, so a second
                        // ClientFilter node adds to the list while the ClientFilter string is
                        // replaced.
                        var array = ClientFilter.Split(',');
                        for (int i = 0; i < array.Length; i++)
                        {
                            var filter = array[i];
                            if (!string.IsNullOrEmpty(filter))
                                ClientFilterList.Add(filter);
                        }
                        break;
                    case "OriginServerId":
                        int.TryParse(childnode.InnerText, out _originServerId);
                        break;
                }
            }
        }

        /// <summary>
        /// Клонировать пользователя
        /// </summary>
        /// <returns></returns>
        public UserPCN CloneUser()
        {
            // ClientFilterList and ListID are copied, so a change to the clone's lists leaves the
            // source's lists as they were.
            var newUser = new UserPCN() 
            {
                ClientFilter = this.ClientFilter,
                ClientTyp = this.ClientTyp,
                Descr = this.Descr,
                EventFilter = this.EventFilter,
                Flags = this.Flags,
                ID = this.ID,
                Name = this.Name,
                ObjectCount = this.ObjectCount,
                OriginServerId = this.OriginServerId,
                Password = this.Password,
                Rights = this.Rights,
                Role = this.Role,
                Settings = this.Settings,
                StructVer = this.StructVer,
                ClientFilterList = new List<string>(this.ClientFilterList),
                FIO = this.FIO,
                ListID = new List<uint>(this.ListID)
            };
            return newUser;
        }

        /// <summary>
        /// Выдача в виде xml строки
        /// </summary>
        /// <returns></returns>
        public string GetUserAsStr()
        {
            // Builds the document by string concatenation, with one userlist holding one user.
            // Text fields go through SecurityElement.Escape so that &, <, >, quotes and
            // apostrophes become entities; numbers need none.
            var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"windows-1251\" ?>\n<userlist>\n<user>\n" );
            xml.Append("\t\t<var name=\"StructVer\">" + StructVer.ToString() + "</var>\n");
            xml.Append("\t\t<var name=\"ID\">" + ID.ToString() + "</var>\n");
            xml.Append("\t\t<var name=\"Role\">" + Role.ToString() + "</var>\n");
            xml.Append("\t\t<var name=\"Rights\">" + Rights.ToString() + "</var>\n");
            xml.Append("\t\t<var name=\"Name\">" + SecurityElement.Escape(Name) + "</var>\n");
            xml.Append("\t\t<var name=\"Descr\">" + SecurityElement.Escape(Descr) + "</var>\n");
            xml.Append("\t\t<var name=\"Password\">" + SecurityElement.Escape(Password) + "</var>\n");
            xml.Append("\t\t<var name=\"ObjectCount\">" + ObjectCount.ToString() + "</var>\n");
            // GetSettings rebuilds this value from FIO and a fixed Rights entry in place of the
            // stored Settings string, so other entries of the parsed Settings text are not written
            // out.
            xml.Append("\t\t<var name=\"Settings\">" + GetSettings() + "</var>\n");
            xml.Append("\t\t<var name=\"Flags\">" + Flags.ToString() + "</var>\n");
            xml.Append("\t\t<var name=\"ClientTyp\">" + ClientTyp.ToString() + "</var>\n");
            xml.Append("\t\t<var name=\"EventFilter\">" + SecurityElement.Escape(EventFilter) + "</var>\n");
            // GetClientFilter also overwrites the ClientFilter property with the joined list, so
            // producing the XML changes the object's state.
            xml.Append("\t\t<var name=\"ClientFilter\">" + SecurityElement.Escape(GetClientFilter()) + "</var>\n");
            xml.Append("\t\t<var name=\"OriginServerId\">" + OriginServerId.ToString() + "</var>\n" + "\t</user>\n</userlist>\n");
            return xml.ToString();
        }

        private string GetSettings()
        {
            // CR and LF are written as character references so that an XML parser turns them back
            // into real line breaks, which is what the constructor searches for after Fio=. FIO is
            // escaped here because GetUserAsStr inserts this result without escaping it again.
            return "Fio=" + SecurityElement.Escape(FIO) + "&#x0D;&#x0A;" + 
                "Rights=00003&#x0D;&#x0A;";
        }

        private string GetClientFilter()
        {
            // Each entry is followed by a comma, so a list of "a" and "b" gives "a,b,", and an
            // empty list gives an empty string. The constructor's split drops the trailing empty
            // piece, so the list is restored as it was.
            var clientFilter = "";
            foreach(var filter in ClientFilterList )
            {
                clientFilter += filter + ",";
            }
            this.ClientFilter = clientFilter;
            return clientFilter;
        }

        /// <summary>
        /// Overwrites this account's attributes with those of user, one field at a time. IsChange
        /// is left as it was.
        /// </summary>
        public void CopyUser(UserPCN user)
        {
            this.ClientFilter = user.ClientFilter;
            this.ClientTyp = user.ClientTyp;
            this.Descr = user.Descr;
            this.EventFilter = user.EventFilter;
            this.Flags = user.Flags;
            this.ObjectCount = user.ObjectCount;
            this.OriginServerId = user.OriginServerId;
            this.Rights = user.Rights;
            this.Role = user.Role;
            this.Settings = user.Settings;
            this.StructVer = user.StructVer;
            // The list is copied, not shared with the source user. ID, Name, Password, FIO and
            // ListID are not taken over, so the account keeps its own identity and credentials.
            this.ClientFilterList = new List<string>(user.ClientFilterList);
        }
    }
}
