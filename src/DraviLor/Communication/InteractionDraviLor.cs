/*
 * Loads a native client library from a given path at run time, binds its exported functions to
 * delegates, and runs client connections, control requests and event polling through them.
 * InitInteractionDraviLor must run first: it loads the library, registers a callback, reads the
 * library's info text and starts a 100 ms polling timer. CreateConnectionCli makes a client
 * handle, and Authorization sets it up, opens it and records it in ClientEntries. That list
 * decides which handles may send requests, which callback events are passed on and which clients
 * the timer polls; CloseConnectionCli removes a handle from it. Every request goes through
 * FenlevelIoCtrl, and the user, group and object managers decode its replies as NUL-terminated XML
 * text or as arrays of 4-byte IDs. Failed steps return false, null, -1 or 0 and put a message into
 * the ref resultStr.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Xml;
using DraviLor.Models;
using SharpLib;

namespace DraviLor.Communication
{
    /// <summary>
    /// Holds the library handle, the bound native functions, the list of authorised clients and the
    /// polling timer. Subscribers get events in two forms: raw callback payloads through
    /// EventDraviLor and parsed EventObj lists through EventDraviLorSimple.
    /// </summary>
    public class InteractionDraviLor : SharpLib.ModuleBase
    { 
        /// <summary>
        /// Each handle here has completed Authorization. Every access inside this class takes
        /// ClientEntriesLocker, because the native callback and the timer thread read the list
        /// while callers add and remove entries.
        /// </summary>
        public List<CliEntry> ClientEntries;
        private object ClientEntriesLocker;
        /// <summary>
        /// Signature of the callback the library calls. The first argument points to the block that
        /// CreateConnectionCli filled with the client handle. pInBuffer and pInBufferSize give the
        /// event payload, and the returned int goes back to the library.
        /// </summary>
        public delegate int ClientLibCallbackDelegate(IntPtr parameter, int eventCode, IntPtr pInBuffer, int pInBufferSize, IntPtr pOutBuffer, int pOutBufferSize, IntPtr returnBytes);
        /// <summary>
        /// Held in a field so the delegate passed to dll_Initialize stays reachable for as long as
        /// native code may call it.
        /// </summary>
        private ClientLibCallbackDelegate _clientLibCallback { get; }

        /// <summary>
        /// Raised from ClientLibCallbackHandler with the client handle, the event code and a
        /// managed copy of the payload, and only for handles present in ClientEntries.
        /// </summary>
        public event DelegateEventDraviLor EventDraviLor;
        /// <summary>
        /// Raised by the polling timer once per client and pass, with all EventObj items parsed
        /// from the XML event strings read in that pass.
        /// </summary>
        public event DelegateEventDraviLorSimple EventDraviLorSimple;
        
        /// <summary>
        /// Managed signatures of the library exports. Each returns ClientLibResult, and only Ok is
        /// treated as success by the callers below.
        /// </summary>
        private delegate ClientLibResult dll_InitializeDelegate(ClientLibCallbackDelegate callback);
        private delegate ClientLibResult dll_GetInfoDelegate(byte[] buffer, int size);
        private delegate ClientLibResult dll_CreateDelegate(IntPtr callbackParam, out int hClient);
        private delegate ClientLibResult dll_FinalizeDelegate();
        private delegate ClientLibResult dll_OpenDelegate(int hClient, string host, int port, string login, string pass);
        private delegate ClientLibResult dll_CloseDelegate(int hClient);
        private delegate ClientLibResult dll_IsConnectedDelegate(int hClient);
        private delegate ClientLibResult dll_IOCtrlDelegate(int hClient, int nCode, IntPtr pInBuffer, int nInBufferSize, IntPtr pOutBuffer, int nOutBufferSize, out UInt32 pnReturnBytes);
        private delegate ClientLibResult dll_GetLastErrorDelegate(int hClient, byte[] buffer, int size);
        private delegate ClientLibResult dll_ReadEventDelegate(int hClient, byte[] szBuffer, int nBufferSize);

        /// <summary>
        /// Static, so the bindings are shared by every instance and are replaced each time
        /// InitInteractionDraviLor runs. They stay null until then, which FenlevelReadEvent checks.
        /// </summary>
        private static dll_InitializeDelegate dll_Initialize;
        private static dll_GetInfoDelegate dll_GetInfo;
        private static dll_CreateDelegate dll_Create;
        private static dll_FinalizeDelegate dll_Finalize;
        private static dll_OpenDelegate dll_Open;
        private static dll_CloseDelegate dll_Close;
        private static dll_IsConnectedDelegate dll_IsConnected;
        private static dll_IOCtrlDelegate dll_IOCtrl;
        private static dll_GetLastErrorDelegate dll_GetLastError;
        private static dll_ReadEventDelegate dll_ReadEvent;

        /// <summary>
        /// Module handle from LoadLibraryEx, used only to resolve the exports.
        /// </summary>
        private IntPtr _hDll;
        /// <summary>
        /// Created only when initialisation succeeds. Its callback stops the timer while it runs
        /// and restarts it at the end, so polling passes never overlap.
        /// </summary>
        private System.Threading.Timer _timerForReadFenlevelEvent;
        public bool IsSuccessLoadDll { get; set; }
        public string  Info { get; set; }



        /// <summary>
        /// Binds the callback delegate and creates the client list and its lock. The library itself
        /// is not touched until InitInteractionDraviLor is called.
        /// </summary>
        public InteractionDraviLor()
        : base(ModuleTyp.ProtDraviLor, "DraviLor")
        {
            this._clientLibCallback = this.ClientLibCallbackHandler;
            this.ClientEntries = new List<CliEntry>();
            this.ClientEntriesLocker = new object();
           

        }

        /// <summary>
        /// Windows loader call. With flags 0 it loads the module like LoadLibrary and returns
        /// IntPtr.Zero on failure.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, UInt32 dwFlags);

        /// <summary>
        /// Resolves an export by name and returns IntPtr.Zero if the name is not found.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern IntPtr GetProcAddress(IntPtr hModule,
        [MarshalAs(UnmanagedType.LPStr)] string procName);

        // Данная функция срабатывает перед работой с путь с использованием модуля связи
        public bool InitInteractionDraviLor(string pathDll, ref string resultStr)
        {
            // Any exception here, including the one GetDelegateForFunctionPointer throws when an
            // export is missing and its address is zero, is reported as "тип 1" with
            // IsSuccessLoadDll left false.
            try
            {
                _hDll = LoadLibraryEx(pathDll, IntPtr.Zero, 0);
                if (_hDll == IntPtr.Zero)
                {
                    resultStr = "Модуль связи с ПЦН не загружен: " + pathDll;
                    IsSuccessLoadDll = false;
                    return false;
                }

                // All ten exports are bound before any of them is called. A single missing name
                // ends initialisation through the catch block.
                dll_Initialize = (dll_InitializeDelegate)Marshal.GetDelegateForFunctionPointer(GetProcAddress(this._hDll, "fenlevel_Initialize"), typeof(dll_InitializeDelegate));
                dll_GetInfo = (dll_GetInfoDelegate)Marshal.GetDelegateForFunctionPointer(GetProcAddress(this._hDll, "fenlevel_GetInfo"), typeof(dll_GetInfoDelegate));
                dll_Create = (dll_CreateDelegate)Marshal.GetDelegateForFunctionPointer(GetProcAddress(this._hDll, "fenlevel_Create"), typeof(dll_CreateDelegate));
                dll_Finalize = (dll_FinalizeDelegate)Marshal.GetDelegateForFunctionPointer(GetProcAddress(this._hDll, "fenlevel_Finalize"), typeof(dll_FinalizeDelegate));
                dll_Open = (dll_OpenDelegate)Marshal.GetDelegateForFunctionPointer(GetProcAddress(this._hDll, "fenlevel_Open"), typeof(dll_OpenDelegate));
                dll_Close = (dll_CloseDelegate)Marshal.GetDelegateForFunctionPointer(GetProcAddress(this._hDll, "fenlevel_Close"), typeof(dll_CloseDelegate));
                dll_IsConnected = (dll_IsConnectedDelegate)Marshal.GetDelegateForFunctionPointer(GetProcAddress(this._hDll, "fenlevel_IsConnected"), typeof(dll_IsConnectedDelegate));
                dll_IOCtrl = (dll_IOCtrlDelegate)Marshal.GetDelegateForFunctionPointer(GetProcAddress(this._hDll, "fenlevel_IOCtrl"), typeof(dll_IOCtrlDelegate));
                dll_GetLastError = (dll_GetLastErrorDelegate)Marshal.GetDelegateForFunctionPointer(GetProcAddress(this._hDll, "fenlevel_GetLastError"), typeof(dll_GetLastErrorDelegate));
                dll_ReadEvent = (dll_ReadEventDelegate)Marshal.GetDelegateForFunctionPointer(GetProcAddress(this._hDll, "fenlevel_ReadEvent"), typeof(dll_ReadEventDelegate));

                // Registers the callback with the library. Clients are created only after this, so
                // every event they raise has a handler.
                if (dll_Initialize(this._clientLibCallback) != ClientLibResult.Ok)
                {
                    resultStr = "Ошибка загрузки модуля связи с ПЦН при инициализации сетевой подсистемы";
                    IsSuccessLoadDll = false;
                    return false;
                }

                // The library writes a NUL-terminated string; only the bytes before the first zero
                // are decoded as windows-1251, and a string filling all 4096 bytes
                // is taken whole.
                byte[] buffer = new byte[4096];
                dll_GetInfo(buffer, buffer.Length);
                int i;
                for (i = 0; i < buffer.Length; i++)
                {
                    if (buffer[i] == 0) break;
                }
                if (i > 0)
                {
                    Info = ExtensionString.Ansi.GetString(buffer, 0, i);
                }
                else
                {
                    Info = "Нет информации о модуле";
                }
            }
            catch(Exception e)
            {
                resultStr = "Exception тип 1. " + e.Message;
                IsSuccessLoadDll = false;
                return false;
            }
            // Polling starts only after every step above has succeeded. The timer first fires 100
            // ms from now and then every 100 ms, until ReadFenlevelEventsSimple takes over
            // rescheduling.
            _timerForReadFenlevelEvent = new System.Threading.Timer(ReadFenlevelEventsSimple);
            _timerForReadFenlevelEvent.Change(100, 100);
            IsSuccessLoadDll = true;
            return true;
        }

        /// <summary>
        /// Client type byte sent in the SetTypClient request during Authorization. The default is
        /// 6.
        /// </summary>
        public byte CliTyp { get; set; } = 6;

        /// <summary>
        /// Returns the native client handle, or -1 on failure. FenlevelIoCtrl turns that -1 away
        /// before any native call.
        /// </summary>
        public int CreateConnectionCli(ref string resultStr)
        {
            int hClient = -1;
            try
            {
                // Unmanaged block sized for one int. Its address is handed to the library as the
                // callback parameter, and ClientLibCallbackHandler reads the handle back from it.
                IntPtr pIntegerParam = Marshal.AllocCoTaskMem(Marshal.SizeOf(hClient));
                // The handle is only known after creation, so it is written into the block
                // afterwards. The block starts with unset contents.
                if (dll_Create(pIntegerParam, out hClient) != ClientLibResult.Ok)
                {
                    resultStr = "Ошибка загрузки модуля связи с ПЦН при инициализации клиента. Установление соединение завершено с ошибкой.";
                    Marshal.FreeCoTaskMem(pIntegerParam);
                    return -1;
                } 
                // A failed creation frees the block and yields -1, as an exception does. The block
                // of a created client stays for the life of its handle, which may be opened again.
                Marshal.StructureToPtr(hClient, pIntegerParam, false);
            }
            catch (Exception e)
            {
                resultStr = "Exception тип 2. " + e.Message;
                return -1;
            }
            return hClient;
        }

        /// <summary>
        /// Sets the client type, then opens the connection with host, port, login and password.
        /// Only on success is the handle added to ClientEntries, which lets later FenlevelIoCtrl
        /// calls and callback events through for it.
        /// </summary>
        public bool Authorization(int hClient, string ip, int port, string login, string pass, ref string resultStr)
        {
            // A handle already in ClientEntries is refused before any native call.
            if (CliEntryGetById(hClient)!= null)
            {
                resultStr = "Повторная авторизация, уже авторизован";
                return false;
            }
            try
            {
                // Four bytes, CliTyp followed by three zeros, the same layout BitConverter gives
                // for a little-endian uint32. With the default of 6 the buffer is 06 00 00 00.
                List<byte> bufClient = new List<byte>();
                bufClient.Add(CliTyp);
                bufClient.Add(0);
                bufClient.Add(0);
                bufClient.Add(0);
                byte[] outData = null;
                string resultStrLoc = "";
                // SetTypClient is the only operation that FenlevelIoCtrl lets through for a client not
                // yet authorised, which is why it can run before dll_Open.
                if (!FenlevelIoCtrl(hClient, (int)FenlevelOperation.SetTypClient, bufClient.ToArray(), ref outData, ref resultStrLoc))
                {
                    resultStr = "Ошибка установки типа клиента в библиотеке: " + resultStrLoc;
                    return false;
                }
                // On failure the library's last error text becomes resultStr. If that text cannot
                // be read, a generic message is used instead.
                if (dll_Open(hClient, ip, port, login, pass) != ClientLibResult.Ok)
                {
                    byte[] buffer = new byte[4096];
                    // Read up to the first NUL byte, as in initialisation. An empty string gets
                    // the fallback message below.
                    if (dll_GetLastError(hClient, buffer, buffer.Length) != ClientLibResult.Ok)
                    {
                        resultStr = "Ошибка авторизации";
                        return false;
                    }
                    int i;
                    for (i = 0; i < buffer.Length; i++)
                    {
                        if (buffer[i] == 0) break;
                    }
                    if (i > 0)
                    {
                        resultStr = ExtensionString.Ansi.GetString(buffer, 0, i);
                    }
                    else
                    {
                        resultStr = "Не удалось подключиться к ПЦН, нет информации об ошибке";
                    }
                    return false;
                }
            }
            catch(Exception e)
            {
                resultStr = "Exception тип 3. "+ e.Message;
                return false;
            }
            TraceDebug("Клиент " + hClient.ToString() + " подключен " + ip + ":" + port.ToString()  + "  " + login);
            // Added only after both the type request and the open have succeeded.
            lock (ClientEntriesLocker)
            {
                ClientEntries.Add(new CliEntry(hClient, ip, port, login, pass));
            }
            return true;
        }

        /// <summary>
        /// Removes the entry first and then closes the native handle. The entry is therefore gone
        /// even if dll_Close fails, and events for the handle are dropped from then on.
        /// </summary>
        public bool CloseConnectionCli(int hClient, ref string resultStr)
        {

            CliEntry ce = null;
            // Only the first entry with a matching id is removed. The loop breaks at once, because
            // the foreach could not go on after the list changes.
            lock (ClientEntriesLocker)
            {
                foreach (CliEntry cliEntry in ClientEntries)
                {
                    if (cliEntry.CliId == hClient)
                    {
                        ce = cliEntry;
                        ClientEntries.Remove(cliEntry);
                        break;
                    }
                }
            }

            // A handle that was never authorised is still passed to dll_Close. Success in that
            // case is logged with the "not connected" message.
            if (dll_Close(hClient) != ClientLibResult.Ok)
            {
                resultStr = "Ошибка отключения ПЦН, клиент не найден";
                return false;
            }
            if (ce != null)
            {
                TraceDebug("Клиент " + ce.CliId + " отключен " + ce.CliIp + ":" + ce.CliPort + "  " + ce.CliLogin);
            }
            else
            {
                TraceDebug("Клиент " + hClient + " отключен, не был подключен");
            }
            return true;
        }

        /// <summary>
        /// Connection details kept per authorised client. Entries are found by CliId, and the timer
        /// walks them by position.
        /// </summary>
        public class CliEntry
        {
            public int CliId { get; set; } = -1;
            public string CliIp { get; set; } = "localhost";
            public int CliPort { get; set; } = 5000;
            public string CliLogin { get; set; } = "admin";
            public string CliPass { get; set; } = "admin";

            public CliEntry(int hClient, string ip, int port, string login, string pass)
            {
                CliId = hClient;
                CliIp = ip;
                CliPort = port;
                CliLogin = login;
                CliPass = pass;
            }
        }

        /// <summary>
        /// Linear search under the lock. Returns the first entry with this id, or null.
        /// </summary>
        public CliEntry CliEntryGetById(int hClient)
        {
            lock (ClientEntriesLocker)
            {
                foreach (CliEntry cliEntry in ClientEntries)
                {
                    if (cliEntry.CliId == hClient)
                    {
                        return cliEntry;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns null for a position outside 0..Count-1. The polling loop uses that null as its
        /// end condition.
        /// </summary>
        public CliEntry CliEntryGetByPos(int pos)
        {
            lock (ClientEntriesLocker)
            {
                if (pos >=0 && pos < ClientEntries.Count)
                {
                    return ClientEntries[pos];
                }
            }
            return null;
        }

        /// <summary>
        /// Runs when the library raises an event. It turns the parameter block back into a handle
        /// and forwards a managed copy of the payload.
        /// </summary>
        private int ClientLibCallbackHandler(IntPtr parameter, int eventCode, IntPtr pInBuffer, int pInBufferSize, IntPtr pOutBuffer, int pOutBufferSize, IntPtr returnBytes)
        {
            try
            {

            // Reads the handle that CreateConnectionCli stored in the block passed as the callback
            // parameter.
            int hClient = Marshal.PtrToStructure<int>(parameter);
            byte[] localInBuffer = new byte[pInBufferSize];
            // The payload is copied before the handler returns, so subscribers never read the
            // native buffer. A size of 0 gives an empty array.
            if (pInBufferSize > 0) Marshal.Copy(pInBuffer, localInBuffer, 0, pInBufferSize);

                // Events for handles that are not authorised, or that were already closed, are
                // dropped quietly.
                if (CliEntryGetById(hClient) != null)
                {
                    if (EventDraviLor != null) EventDraviLor(hClient, eventCode, localInBuffer);
                }
            }
            catch (Exception e)
            {
                TraceError("Событие сервера вызвало исключение: " + e.Message);
            }
            // The library always receives 0. Exceptions from subscribers are logged here and never
            // reach native code.
            return 0;
        }

        /// <summary>
        /// Shared wrapper for every control request. It checks the handle, runs the request through
        /// a 512000-byte output buffer and returns the reply trimmed to the reported length in
        /// pOutBuffer. On failure it returns false with resultStr set.
        /// </summary>
        public bool FenlevelIoCtrl(int hClient, int nCode, byte[] pInBuffer, ref byte[] pOutBuffer, ref string resultStr)
        {
            // -1 is the value CreateConnectionCli returns on failure.
            if (hClient == -1)
            {
                resultStr = "Ошибка работы с ПЦН, модуль связи не загружен";
                return false;
            }

            // Before authorisation only SetTypClient may pass, because Authorization has to send
            // it before the handle is in ClientEntries.
            if (CliEntryGetById(hClient) == null && nCode != (int)FenlevelOperation.SetTypClient)
            {
                resultStr = "Ошибка работы с ПЦН, клиент не авторизован";
                return false;
            }

            uint outBufferSize = 0;
            ClientLibResult result = ClientLibResult.Error;
            // Reply buffer of 1024*500 = 512000 bytes. Any bytes supplied in pOutBuffer are copied
            // in first, so the request can see them.
            byte[] outData = new byte[1024*500];
            if (pOutBuffer != null) Mem.Copy(outData, pOutBuffer, pOutBuffer.Length);
            unsafe
            {
                // fixed pins both arrays for the native call. An empty input array, such as the
                // bufSend of GetUsers, gives a null pointer with size 0.
                fixed (byte* pInBuf = pInBuffer, pOutBuf = outData)
                {
                    result = dll_IOCtrl(hClient, nCode, (IntPtr)pInBuf, pInBuffer.Length, (IntPtr)pOutBuf, outData.Length, out outBufferSize);
                }
            }
            switch (result)
            {
                case ClientLibResult.Ok:
                    // A reply that fills all 512000 bytes counts as possible truncation and fails.
                    // For example, a reported length of 512000 is refused, while 511999 is copied
                    // out.
                    if (outBufferSize == outData.Length)
                    {
                        resultStr = "Ошибка работы с ПЦН, переполнение выходного буфера";
                        return false;
                    }
                    pOutBuffer = new byte[outBufferSize];
                    Mem.Copy(pOutBuffer, outData, (int)outBufferSize);
                    return true;
                case ClientLibResult.InvalidHandle:
                    resultStr = "Ошибка работы с ПЦН, клиент не найден";
                    return false;
                case ClientLibResult.Error:

                    byte[] buffer = new byte[4096];
                    // On a general error the library's last error text is returned, decoded up to
                    // the first NUL byte. A failed read or an empty text gets a fixed message.
                    result = dll_GetLastError(hClient, buffer, buffer.Length);
                    if (result != ClientLibResult.Ok)
                    {
                        resultStr = "Ошибка работы с ПЦН, при выполнении команды не удалось получить детали ошибки";
                        return false;
                    }
                    int i;
                    for (i = 0; i < buffer.Length; i++)
                    {
                        if (buffer[i] == 0) break;
                    }
                    if (i > 0)
                    {
                        resultStr = ExtensionString.Ansi.GetString(buffer, 0, i);
                    }
                    else
                    {
                        resultStr = "Ошибка работы с ПЦН, при выполнении команды, нет информации об ошибке";
                    }
                    return false;
                default:
                    resultStr = "Ошибка работы с ПЦН, не известная";
                    return false;
            }
        }

        // Получить событие
        private string FenlevelReadEvent(int hClient)
        {
            // Reading is skipped until the library has been loaded, because the timer callback may
            // fire before the delegates are set. null means no event was read.
            if (dll_ReadEvent == null) return null;

            // Each event is read as a NUL-terminated string from a 10000-byte buffer.
            byte[] buffer = new byte[10000];
            ClientLibResult result = dll_ReadEvent(hClient, buffer, buffer.Length);

            if (result != ClientLibResult.Ok)
            {
                // QueueEmpty or an error such as an invalid handle: no event.
                return null;
                
            }
            int i;
            for (i = 0; i < buffer.Length; i++)
            {
                if (buffer[i] == 0) break;
            }
            if (i > 0)
            {
                return ExtensionString.Ansi.GetString(buffer, 0, i);
            }
            else
            {
                // An Ok read with an empty string is no event either.
                return null;
            }
        }
        // Получить все события
        private void FenlevelReadAllEvents(int hClient, List<string> listEvent)
        {
            // One event is read per call and the method recurses while events come; an empty
            // queue, an error or an empty read ends this pass for the client.
            string xmlEvent = FenlevelReadEvent(hClient);
            if (xmlEvent != null)
            {
                listEvent.Add(xmlEvent);
                FenlevelReadAllEvents(hClient, listEvent);
            }
        }

        // Чтение событий (упрощенная структура min)
        private void ReadFenlevelEventsSimple(Object sender)
        {
            // Change(-1, -1) stops the timer, so a pass that takes longer than 100 ms is not
            // entered a second time.
            _timerForReadFenlevelEvent.Change(-1, -1);
            int i = 0;

            // Clients are walked by position, and each step takes the lock anew. Entries added or
            // removed between steps shift which entry a position returns.
            CliEntry cliEntry = CliEntryGetByPos(i);
            while (cliEntry != null)
            {
                try
                {
                    List<string> listEvent = new List<string>();
                    FenlevelReadAllEvents(cliEntry.CliId, listEvent);// Получить все события
                    if (listEvent.Count != 0)
                    {
                        List<DraviLor.Models.EventObj> li = new List<DraviLor.Models.EventObj>();
                        foreach (string e in listEvent)
                        {
                            XmlDocument xmlDoc = new XmlDocument();
                            // Each event string is one XML document, and every child of its root
                            // element becomes one EventObj. An exception in any string skips this
                            // client's notification for the pass, and the loop moves on to the
                            // next client.
                            xmlDoc.LoadXml(e);
                            foreach (XmlNode xmlE in xmlDoc.DocumentElement.ChildNodes)
                            {
                                li.Add(new DraviLor.Models.EventObj(xmlE));
                            }
                        }
                        if (li.Count != 0)
                        {
                            // One notification per client per pass, carrying the items from all
                            // events read in that pass.
                            EventDraviLorSimple?.Invoke(cliEntry.CliId, li);
                        }
                    }
                }
                catch(Exception e)
                {
                    TraceError("Чтение событий от объектов, устройств из библиотеки вызвало исключение: " + e.Message);
                }
                 cliEntry = CliEntryGetByPos(++i);
            }

            // Restarts polling 100 ms after the pass ends.
            _timerForReadFenlevelEvent.Change(100, 100);
        }

        // Менеджер UserPcn
        public Dictionary<uint, UserPCN> GetUsers(int hClient, ref string resultStr)
        {
            // Requests all users as XML and keeps only the Operator and Viewer roles. For each
            // kept user a second request fetches its linked object IDs. Any failed request or
            // parse returns null, with the reason in resultStr.
            try
            {
                byte[] bufSend = new byte[0];
                byte[] outData = null;
                string resultStrLoc = "";
                if (FenlevelIoCtrl(hClient, (int)FenlevelOperation.GetUsers, bufSend, ref outData, ref resultStrLoc))
                {
                    resultStrLoc = "";
                    XmlDocument xmlDoc = CreateXml(outData, ref resultStrLoc);
                    if (xmlDoc != null)
                    {
                        Dictionary<uint, DraviLor.Models.UserPCN> dictionarys = new Dictionary<uint, DraviLor.Models.UserPCN>();
                        foreach (XmlNode xmlE in xmlDoc.DocumentElement.ChildNodes)
                        {
                            DraviLor.Models.UserPCN value = new DraviLor.Models.UserPCN(xmlE);
                            // With a duplicate ID the first kept user wins, and later records with
                            // that ID are skipped.
                            if (!dictionarys.ContainsKey(value.ID))
                            {
                                if (value.Role == (byte)StateUser.Operator || value.Role == (byte)StateUser.Viewer)
                                {

                                    resultStrLoc = "";
                                    value.ListID = GetUserLink(hClient, value.ID, ref resultStrLoc);// отправится еще доп. запрос для определения ссылок для данного пользователя
                                    // GetUserLink returns an empty list for a user with no links
                                    // and null only on failure, so only a failed request aborts
                                    // the whole load.
                                    if (value.ListID == null)
                                    {
                                        resultStr = "Ошибка ссылок при запросе пользователей:" + resultStrLoc;
                                        return null;
                                    }
                                    dictionarys.Add(value.ID, value);
                                }
                            }
                        }
                        return dictionarys;
                    }
                    else
                    {
                        resultStr = "Ошибка разбора xml при запросе пользователей:" + resultStrLoc;
                        return null;
                    }
                }
                else
                {
                    resultStr = "Ошибка при запросе пользователей: " + resultStrLoc;
                    return null;
                }
            }
            catch (Exception e)
            {
                resultStr = "Exception. Ошибка при запросе пользователей: " + e.Message;
                return null;
            }
        }

        // Менеджер Group

        public Dictionary<uint, Group> LoadGroups(int hClient, ref string resultStr)
        {
            // Fetches the group ID list, then requests each group as XML and keys it by the
            // requested ID. The first failure, or a duplicate ID that makes Dictionary.Add throw,
            // ends the load with null.
            Dictionary<uint, Group> dictionarys = new Dictionary<uint, Group>();
            try
            {

                
                string resultStrLoc = "";
                List<uint> listIDGroups = GetListID(hClient, (int)FenlevelOperation.GetIDGroups, ref resultStrLoc);
                if (listIDGroups == null)
                {
                    resultStr = "Ошибка запроса списка id групп: " + resultStrLoc;
                    return null;
                }


                byte[] outData = null;
                foreach (uint e in listIDGroups)
                {
                    List<byte> bufSend = new List<byte>();
                    // The request body is the group ID as BitConverter bytes, four in all.
                    bufSend.AddRange(BitConverter.GetBytes(e));
                    outData = null;
                    resultStrLoc = "";
                    if (FenlevelIoCtrl(hClient, (int)FenlevelOperation.GetGroup, bufSend.ToArray(), ref outData, ref resultStrLoc))
                    {
                        resultStrLoc = "";
                        XmlDocument xmlDoc = CreateXml(outData, ref resultStrLoc);
                        if (xmlDoc != null)
                        {
                            dictionarys.Add(e, new Group(xmlDoc));

                        }
                        else
                        {
                            resultStr = "Ошибка разбора xml при запросе группы id " + e.ToString() + ": " + resultStrLoc;
                            return null;
                        }
                    }
                    else
                    {
                        resultStr = "Ошибка при запросе группы id " + e.ToString() + ": " + resultStrLoc;
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                resultStr = "Exception. Ошибка при запросе списка групп." + e.Message;
                return null;
            }
           return dictionarys;
        }

        // менеджер Object
        public Dictionary<uint, MyObject> LoadObjects(int hClient, ref string resultStr)
        {
            // Same pattern as LoadGroups for objects. It also derives StateObj from the numeric
            // State and reads CanMove from the Settings text.
            Dictionary<uint, MyObject> dictionarys = new Dictionary<uint, MyObject>();
            try
            {
                string resultStrLoc = "";
                List<uint> listIDObjects = GetListID(hClient, (int)FenlevelOperation.GetIDObjects, ref resultStrLoc);
                if (listIDObjects == null)
                {
                    resultStr = "Ошибка запроса списка id объектов: " + resultStrLoc;
                    return null;
                }


                byte[] outData = null;
                foreach (uint e in listIDObjects)
                {
                    List<byte> bufSend = new List<byte>();
                    bufSend.AddRange(BitConverter.GetBytes(e));
                    outData = null;
                    resultStrLoc = "";
                    if (FenlevelIoCtrl(hClient, (int)FenlevelOperation.GetObject, bufSend.ToArray(), ref outData, ref resultStrLoc))
                    {
                        resultStrLoc = "";
                        XmlDocument xmlDoc = CreateXml(outData, ref resultStrLoc);
                        if (xmlDoc != null)
                        {
                            MyObject body = new MyObject(xmlDoc);
                            body.StateObj = GetState(body.State);
                            // передвижной или нет
                            int posSettings = body.Settings.IndexOf("CanMove=");
                            // CanMove is read from "CanMove=" up to the next CRLF, or to the end
                            // of Settings. For example, Settings "CanMove=1\r\nX=2" gives
                            // posSettings 0 and s1 9, so Substring(8, 1) is "1".
                            if (posSettings!=-1)
                            
                            {
                                int s1 = body.Settings.IndexOf("\r\n", posSettings);
                                if (s1 == -1) s1 = body.Settings.Length;
                                string canmoveswitch = body.Settings.Substring(posSettings + 8, s1 - posSettings - 8);
                                int can = 0;
                                // Text that does not parse leaves can at 0, so a missing or
                                // non-numeric value counts as 0.
                                int.TryParse(canmoveswitch, out can);
                                body.CanMove = can;
                            }
                            dictionarys.Add(e, body);

                        }
                        else
                        {
                            resultStr = "Ошибка разбора xml при запросе объекта id " + e.ToString() + ": " + resultStrLoc;
                            return null;
                        }
                    }
                    else
                    {
                        resultStr = "Ошибка при запросе объекта id " + e.ToString() + ": " + resultStrLoc;
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                resultStr = "Exception. Ошибка при запросе объектов." + e.Message;
                return null;
            }
            return dictionarys;
        }
        /// <summary>
        /// Tests bits in a fixed order, and the first set bit wins: bit 31 Technical, then bit 29
        /// Deactivation, then bit 16 Arm, otherwise Disarm. For example, 0x80010000 gives Technical
        /// even though bit 16 is set, 0x00010000 gives Arm and 0 gives Disarm.
        /// </summary>
        public StateObject GetState(long state)
        {
            if ((((state >> 31) & 0x01) ==1))
            {
                return StateObject.Technical;
            }
            if ((((state >> 29) & 0x01) == 1))
            {
                return StateObject.Deactivation;
            }
            if ((((state >> 16) & 0x01) ==1))
            {
                return StateObject.Arm;
            }
            return StateObject.Disarm;

        }

        // Универсальный запрос списка ID
        public List<uint> GetListID(int hClient, int code, ref string resultStr)
        {
            // Sends an empty request with the given code and reads the reply as consecutive 4-byte
            // IDs. An 8-byte reply gives two IDs, and an empty reply gives an empty list. A failed
            // request returns null, with the message left in resultStr by FenlevelIoCtrl.
            try
            {
                byte[] outData = null;
                byte[] bufSend = new byte[0];
                bool result = FenlevelIoCtrl(hClient, code, bufSend, ref outData, ref resultStr);
                List<uint> listID = new List<uint>();
                if (result)
                {
                    // A reply length that is not a multiple of 4 makes ToUInt32 throw at the last
                    // partial word, and that ends in the catch block.
                    for (int i = 0; i < outData.Length; i += 4)
                    {
                        listID.Add(BitConverter.ToUInt32(outData, i));
                    }
                    return listID;
                }
                return null;
            }
            catch (Exception e)
            {
                resultStr = "Exception. Ошибка при запросе списка ID: " + e.Message;
                return null;
            }
        }

        // Менеджер UserPcn

        public UInt32 AddUsers(int hClient, string user, ref string resultStr)
        {
            // Sends the user text through ToBufferEx with a closing NUL byte, and expects a reply
            // of exactly one 4-byte ID. Every failure returns 0, with the reason in resultStr.
            UInt32 id = 0;
            try
            {
                byte[] outData = null;
                List<byte> bufClient = new List<byte>();
                bufClient.AddRange(user.ToBufferEx());
                bufClient.Add(0);
                // When FenlevelIoCtrl fails, its message stays in resultStr and this method's text
                // is appended after it.
                if (FenlevelIoCtrl(hClient, 106, bufClient.ToArray(), ref outData, ref resultStr))
                {
                    if (outData.Length == 4)
                    {
                        id = BitConverter.ToUInt32(outData, 0);
                    }
                    else
                    {
                        resultStr = "Ошибка при добавлении пользователя. Вответе больше или меньше данных.";
                    }
                }
                else
                {
                    resultStr += ". Ошибка при добавлении пользователя.";
                }
            }
            catch (Exception e)
            {
                resultStr = "Exception. Ошибка при добавлении пользователя." + e.Message;
            }
            return id;
        }
        /// <summary>
        /// Sends the user text with a closing NUL byte. Returns FenlevelIoCtrl's result, with this
        /// method's text appended to resultStr on failure.
        /// </summary>
        public bool DeleteUsers(int hClient, string user, ref string resultStr)
        {
            bool result = false;
            try
            {
                byte[] outData = null;
                List<byte> bufClient = new List<byte>();
                bufClient.AddRange(user.ToBufferEx());
                bufClient.Add(0);
                result = FenlevelIoCtrl(hClient, 306, bufClient.ToArray(), ref outData, ref resultStr);
                if (!result)
                {
                    resultStr += ". Ошибка при удалении пользователя.";
                }
            }
            catch (Exception e)
            {
                resultStr = "Exception. Ошибка при удалении пользователя." + e.Message;
            }
            return result;
        }
        /// <summary>
        /// Same request shape as DeleteUsers, with a different code. Any reply bytes are ignored.
        /// </summary>
        public bool ChangeUsers(int hClient, string user, ref string resultStr)
        {
            bool result = false;
            try
            {
                byte[] outData = null;
                List<byte> bufClient = new List<byte>();
                bufClient.AddRange(user.ToBufferEx());
                bufClient.Add(0);
                result = FenlevelIoCtrl(hClient, 206, bufClient.ToArray(), ref outData, ref resultStr);
                if (!result)
                {
                    resultStr += ". Ошибка при изменении данных пользователя.";
                }
            }
            catch (Exception e)
            {
                resultStr = "Exception. Ошибка при изменении данных пользователя." + e.Message;
            }
            return result;
        }

        /// <summary>
        /// Body is the user ID followed by each object ID, four bytes apiece. For example, user 5
        /// with objects [1, 2] gives a 12-byte request. An empty list sends only the user ID.
        /// </summary>
        public bool SetUserLink(int hClient, uint idUser, List<uint> listObjects, ref string resultStr)
        {
            bool result = false;
            try
            {
                byte[] outData = null;
                List<byte> bufClient = new List<byte>();
                bufClient.AddRange(BitConverter.GetBytes(idUser));
                foreach (uint e in listObjects)
                {
                    bufClient.AddRange(BitConverter.GetBytes(e));
                }
                
                result = FenlevelIoCtrl(hClient, 207, bufClient.ToArray(), ref outData, ref resultStr);
                if (!result)
                {
                    resultStr += ". Ошибка при создании ссылок на объекты для пользователя.";
                }
            }
            catch (Exception e)
            {
                resultStr = "Exception. Ошибка при создании ссылок на объекты для пользователя." + e.Message;
            }
            return result;
        }
        /// <summary>
        /// Sends the user ID and reads the reply as 4-byte object IDs. An empty reply gives an
        /// empty list. null means the request failed or threw, and GetUsers relies on that
        /// difference.
        /// </summary>
        public List<uint> GetUserLink(int hClient, uint idUser, ref string resultStr)
        {
            List<uint> listIDObjects = new List<uint>();
            try
            {
                byte[] outData = null;
                List<byte> bufClient = new List<byte>();
                bufClient.AddRange(BitConverter.GetBytes(idUser));
                if (FenlevelIoCtrl(hClient, (int)FenlevelOperation.GetUserLinks, bufClient.ToArray(), ref outData, ref resultStr))
                {
                    for (int i = 0; i < outData.Length; i += 4)
                    {
                        listIDObjects.Add(BitConverter.ToUInt32(outData, i));
                    }
                    return listIDObjects;
                }
                else
                {
                    resultStr += ". Ошибка при запросе ссылок на объекты для пользователя.";
                    return null;
                }
            }
            catch (Exception e)
            {
                resultStr = "Exception. Ошибка при запросе ссылок на объекты для пользователя." + e.Message;
                return null;
            }
        }

        // выспомогательная функция
        public XmlDocument CreateXml(byte[] data, ref string resultStr)
        {
            // Decodes the bytes before the first NUL and parses them as XML. Returns null when the
            // first byte is zero, when data is null or when the text is not valid XML, with the
            // reason in resultStr.
            try
            {
                int i;
                for (i = 0; i < data.Length; i++)
                {
                    if (data[i] == 0) break;
                }
                if (i > 0)
                {
                    string xmls = ExtensionString.Ansi.GetString(data, 0, i);
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(xmls);
                    return xmlDoc;
                }
                else
                {
                    resultStr = "Ошибка при создании объекта xml из отсутствия данных";
                    return null;
                }
            }
            catch (Exception e)
            {
                resultStr = "Exception. Ошибка при создании объекта xml из массива байт: " + e.Message;
                return null;
            }
        }
        /// <summary>
        /// Handler type for raw callback events: client handle, library event code and a copy of
        /// the payload.
        /// </summary>
        public delegate void DelegateEventDraviLor(int hClient, int eventCode ,byte[] data);

        /// <summary>
        /// Handler type for parsed polling events: client handle and all EventObj items read for it
        /// in one pass.
        /// </summary>
        public delegate void DelegateEventDraviLorSimple(int hClient, List<DraviLor.Models.EventObj> li);

        /// <summary>
        /// Public pass-throughs to the base module's debug and error trace output.
        /// </summary>
        public void FenlevelTraceDebug(string dbg)
        {
            TraceDebug(dbg);
        }

        public void FenlevelTraceError(string err)
        {
            TraceError(err);
        }
    }
    /// <summary>
    /// Error code with display text. The text is either supplied by the caller or looked up from
    /// the code.
    /// </summary>
    public class ModuleError
    {
        public ModuleErrorCode Code { get; }
        public string Message { get; }

        /// <summary>
        /// Keeps the caller's message as given, whatever the code.
        /// </summary>
        public ModuleError(ModuleErrorCode code, string message)
        {
            Code = code;
            Message = message;
        }
        /// <summary>
        /// Fills in a fixed Russian message for each listed code. None gives an empty string.
        /// </summary>
        public ModuleError(ModuleErrorCode code)
        {
            Code = code;
            switch (code)
            {
                case ModuleErrorCode.None:
                    Message = "";
                    break;
                case ModuleErrorCode.Exception:
                    Message = "Исключение";
                    break;
                case ModuleErrorCode.AccessDenied:
                    Message = "Доступ запрещен";
                    break;
                case ModuleErrorCode.WrongParam:
                    Message = "Неверные параметры";
                    break;
                case ModuleErrorCode.WrongPortName:
                    Message = "Неверное имя порта";
                    break;
                case ModuleErrorCode.NotOpened:
                    Message = "Не открыт";
                    break;
                case ModuleErrorCode.AlreadyOpen:
                    Message = "Уже открыт";
                    break;
                case ModuleErrorCode.PortNotPresent:
                    Message = "Порт не существует";
                    break;
                case ModuleErrorCode.SendToClosed:
                    Message = "Передача данных в закрытый порт";
                    break;
                case ModuleErrorCode.BufferIsNull:
                    Message = "Буфер равен null";
                    break;
                case ModuleErrorCode.Timeout:
                    Message = "Время выполнения операции истекло";
                    break;
                case ModuleErrorCode.Interrupted:
                    Message = "Операция отменена";
                    break;
                // Codes not listed above get the same text as Interrupted.
                default:
                    Message = "Операция отменена";
                    break;
            }
        }
    }
}
