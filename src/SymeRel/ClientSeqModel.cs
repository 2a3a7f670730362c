/*
 * Keeps a serializable list of timed items with connection settings, and runs a worker-thread
 * client session against a server through InteractionDraviLor. The session logs in, replaces a
 * test user, and builds numbered groups, objects and devices, attaching objects to devices. It
 * then repeats a send-and-count cycle of tamper events through BenchControl until the thread is
 * asked to stop, deletes what it recorded and closes the connection. Each Execute_ helper sends
 * one FenlevelIoCtrl request carrying XML text, packed little-endian integers, or an empty buffer,
 * and shares FenlevelCliId and _userId. StartThr must supply both collaborators, and GroupStart,
 * ObjectStart and DeviceStart must be nonzero.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Diagnostics;

using DraviLor;
using SharpLib;
using DraviLor.Communication;


namespace SymeRel
{
    public class ClientSeqModel
    {
        /// <summary>
        /// The structure version sits in the low bits, and each UPDATE flag takes its own bit from
        /// bit 24 to bit 28, so they can be ORed together without overlap. Execute_CreateObject
        /// combines the version with the CARD and GROUP flags to build the StructVer value it
        /// sends.
        /// </summary>
        public const uint MS_OBJECT_CURRENT_STRUCTURE_VER = 2;
        public const uint MS_OBJECT_UPDATE_CARD = 0x1000000;
        public const uint MS_OBJECT_UPDATE_STATE = 0x2000000;
        public const uint MS_OBJECT_UPDATE_KEY = 0x4000000;
        public const uint MS_OBJECT_UPDATE_ATTACH = 0x08000000;
        public const uint MS_OBJECT_UPDATE_GROUP = 0x10000000;

        public bool Repeat { get; set; }
        public bool IsRandom { get; set; }

        /// <summary>
        /// OnThr sets this from the Authorization result and clears it again before it closes the
        /// connection, so it reads true only while the worker holds a logged-in session. XmlIgnore
        /// keeps it out of XmlSerializer output.
        /// </summary>
        [XmlIgnore]
        public bool IsAuthorized { get; set;}

        /// <summary>
        /// Items are the serialized part of the model. TotalTime and GetCurrentItem only read them,
        /// so changes made through the collection show up on their next call.
        /// </summary>
        public ObservableCollection<ClientSeqItem> Items { get; set; }
        /// <summary>
        /// TotalTime is derived, so XmlIgnore keeps it out of the serialized form, and it is
        /// recomputed on every read rather than cached.
        /// </summary>
        [XmlIgnore]
        public TimeSpan TotalTime
        {
            get
            {
                // The sum starts at zero, so an empty Items gives 00:00:00. For example, durations
                // of 1:30 and 0:45 give 2:15.
                TimeSpan time = new TimeSpan(0, 0, 0);
                foreach (var item in Items)
                {
                    time = time.Add(item.Duration);
                }

                return time;
            }
        }
        /// <summary>
        /// These are plain public properties, so XmlSerializer writes them with the model. The
        /// initial values remain when a loaded document leaves them out. OnThr passes all four
        /// unchanged to Authorization.
        /// </summary>
        public string ConnIp { get; set; } = "localhost";
        public int ConnPort { get; set; } = 5000;
        public string ConnLogin { get; set; } = "admin";
        public string ConnPass { get; set; } = "admin";
        /// <summary>
        /// -1 means no client channel exists yet, and OnThr opens one only in that case. Closing
        /// the connection does not set it back to -1, so a later run reuses the same id. The value
        /// also appears in every trace, in the user, group, device and object names, and it decides
        /// which client sends events in the loop.
        /// </summary>
        [XmlIgnore]
        public int FenlevelCliId { get; set; } = -1;

        /// <summary>
        /// _userId 0 stands for "no user", and Execute_DeleteUser relies on that. The id lists are
        /// created once and live as long as the model, so ids recorded in one run stay until the
        /// teardown in OnThr clears them.
        /// </summary>
        public ClientSeqModel()
        {
            Items = new ObservableCollection<ClientSeqItem>();
            _userId = 0;
            _groupIds = new List<uint>();
            _deviceIds = new List<uint>();
        }

        /// <summary>
        /// Collects every item whose Start equals exactly the given number of whole seconds.
        /// TimeSpan normalizes the value, so 90 matches an item that starts at 00:01:30. Several
        /// items can match, no match gives an empty list rather than null, and a Start with a
        /// fraction of a second never matches.
        /// </summary>
        public List<ClientSeqItem> GetCurrentItem(int seconds)
        {
            List<ClientSeqItem> list = new List<ClientSeqItem>();
            TimeSpan ts = new TimeSpan(0, 0, seconds);
            foreach (var item in Items)
            {
                if (item.Start == ts)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// StartThr creates this once and reuses it. IsThr and the event loop in OnThr read its
        /// ThreadState, and the loop uses it to notice a stop request.
        /// </summary>
        private ModuleThreadBase _thr;
        /// <summary>
        /// StartThr replaces both fields each time it runs. OnThr uses _fenlevel without a null
        /// check. _bc may be null, and then the event loop only sleeps until the thread is stopped.
        /// </summary>
        InteractionDraviLor _fenlevel;
        BenchControl _bc;
        /// <summary>
        /// Holds the server id of the test user, with 0 meaning none. Execute_GetUser and
        /// Execute_CreateUser set it. Execute_DeleteUser refuses to run while it is 0 and sets it
        /// back to 0 after a successful delete.
        /// </summary>
        uint _userId;
        /// <summary>
        /// These lists hold the ids of the groups and devices created in the current run, in
        /// creation order. Teardown deletes the groups first and the devices after them, then
        /// empties both lists.
        /// </summary>
        List<uint> _groupIds;
        List<uint> _deviceIds;
        /// <summary>
        /// These are the first numbers for groups, objects and devices. OnThr stops at once if any
        /// of them is 0. The numbers then rise by one for each item created, so GroupStart 100 with
        /// three groups gives group numbers 100, 101 and 102.
        /// </summary>
        public int GroupStart;
        public int ObjectStart;
        public int DeviceStart;
        /// <summary>
        /// The event loop compares these with nEvents. Each counter is reset to 0 just before its
        /// batch is sent, and the matching step advances only when the counter equals the count
        /// SendEvent returned. OnThr never raises them itself, so the writes must come from outside
        /// this method as the events arrive.
        /// </summary>
        public int EvCountTamperFault;
        public int EvCountTamperNorm;

        /// <summary>
        /// Stores the interaction and bench objects before starting the worker, because OnThr reads
        /// them as soon as it runs.
        /// </summary>
        public void StartThr(InteractionDraviLor fenlevel, BenchControl bc)
        {
            _fenlevel = fenlevel;
            _bc = bc;
            // The thread wrapper is created once and reused; later calls only start it again with
            // the new fenlevel and bc.
            if (_thr == null)
            {
                _thr = new ModuleThreadBase("ThrCli", OnThr);
            }
            _thr.StartThread();
        }

        /// <summary>
        /// Does nothing when no thread was ever created. OnThr checks for the Stoping state only
        /// inside its event loop, and it still runs teardown and closes the connection before it
        /// returns.
        /// </summary>
        public void StopThr()
        {
            if (_thr != null)
            {
               _thr.StopThread();
            }
        }

        /// <summary>
        /// A thread that is stopping or suspended still counts as alive, so this stays true while
        /// OnThr finishes its teardown. Any other state, or no thread at all, gives false.
        /// </summary>
        public bool IsThr()
        {
            if (_thr != null)
            {
                if (_thr.ThreadState == ModuleThreadState.Runing ||
                   _thr.ThreadState == ModuleThreadState.Run ||
                   _thr.ThreadState == ModuleThreadState.Stoping ||
                   _thr.ThreadState == ModuleThreadState.Suspend ||
                   _thr.ThreadState == ModuleThreadState.Suspending)
                { return true; }
            }
            return false;
        }

        /// <summary>
        /// The worker body runs in order: checks, opening the channel and logging in, setup, the
        /// event loop, teardown, and closing the connection. The two checks at the top and a failed
        /// channel creation return before any login. A failed login skips straight to closing.
        /// </summary>
        private void OnThr()
        {
            int nEvents = 0;
            TimeSpan ts = new TimeSpan();

            if (!_fenlevel.IsSuccessLoadDll)
            {
                _fenlevel.FenlevelTraceError("Библиотека клиента не загружена");
                return;
            }

            // Each start number begins a run of consecutive numbers, and 0 is treated as not set.
            if (GroupStart == 0 || ObjectStart == 0 || DeviceStart == 0)
            {
                _fenlevel.FenlevelTraceError("Параметры начальных номеров не инициализированы");
                return;
            }

            string strErrDesc = "";

            //Создание канала
            if (FenlevelCliId == -1)
            {
                FenlevelCliId = _fenlevel.CreateConnectionCli(ref strErrDesc);

                if (FenlevelCliId == -1)
                {
                    _fenlevel.FenlevelTraceError("Ошибка: " + strErrDesc);
                    return;
                }
            }
			
            // The first arrival time in step 1 of the event loop is measured from here, so it
            // includes login, setup and sending. Step 2 resets this for the restore events.
            DateTime dtStart = DateTime.Now;
            strErrDesc = "";
            _fenlevel.CliTyp = 21;
            IsAuthorized = _fenlevel.Authorization(FenlevelCliId, ConnIp, ConnPort, ConnLogin, ConnPass, ref strErrDesc);

            // When login fails, the else branch traces strErrDesc and control falls through to
            // closing the connection.
            if (IsAuthorized)
            {
                string strUser = "Клиент " + FenlevelCliId;
                bool bOK = false;

                //проверка пользователя
                bOK = Execute_GetUser(strUser);
                // A user left over with the same name is deleted and then created again, with the
                // client id as its password. bOK carries into the group loop. If it is false
                // there, creation stops at the first group unless an existing group is found and
                // deleted successfully first.
                if (bOK)
                {
                    if (_userId != 0)
                    {
                        _fenlevel.FenlevelTraceError("Клиент id " + FenlevelCliId + ": пользователь " + strUser + " существует, будет удален");
                        bOK = Execute_DeleteUser();
                    }

                    if (bOK)
                    {
                        bOK = Execute_CreateUser(strUser, FenlevelCliId.ToString());
                    }
                }

                // gr, dv and ob hold the next number to use and advance only after a successful
                // create, so the numbers stay consecutive. The i counters count successes for the
                // summary trace.
                int gr = GroupStart;
                int dv = DeviceStart;
                int ob = ObjectStart;
                int iGroups = 0;
                int iDevices = 0;
                int iObjects = 0;
                // Objects per group are the devices times the partitions, spread over the groups.
                // For example, 2 devices, 4 partitions and 2 groups give 2*4/2 = 4 objects per
                // group and 8 objects in total.
                int nObjInGr = (int)(SharpLib.Program.Config.AmountOfDevices * SharpLib.Program.Config.AmountOfPartitions / SharpLib.Program.Config.AmountOfGroups);
                // This value persists across objects and groups, so each object is attached to the
                // most recently created device until the next partition-0 object creates another
                // one.
                uint nDeviceId = 0;
                // This counts objects over all groups and is never reset per group. It drives both
                // the partition number and the points where a new device is made.
                long objectCount = 0;
                for (int i = 0; i < SharpLib.Program.Config.AmountOfGroups; i++)
                {
                    uint nGrId = 0;
                    string strGrName = "Тест группа " + gr.ToString() + ", клиент " + FenlevelCliId;
                    // An existing group with this number and name is deleted before it is created
                    // again. When no group is found, the lookup returns false and bOK keeps the
                    // value from the step before.
                    if (Execute_GetObjectGroup(gr, strGrName, ref nGrId))
                    {
                        _fenlevel.FenlevelTraceError("Ошибка, Клиент id " + FenlevelCliId + ": группа уже существует, будет удалена: " + strGrName);
                        bOK = Execute_DeleteObjectGroup(nGrId);
                    }

                    if (bOK)
                    {
                        bOK = Execute_CreateObjectGroup(gr, strGrName, ref nGrId);
                    }

                    // A failed group ends the whole setup, and the false bOK also skips the event
                    // loop.
                    if (!bOK)
                    {
                        break;
                    }
                    else
                    {
                        _groupIds.Add(nGrId);
                        iGroups++;
                    }

                    gr++;

                    string strDevName = "";
                    //Создаем объекты и устройства
                    for (int j = 0; j < nObjInGr; j++)
                    {
                        uint nObjID = 0;
                        // The partition in the name is objectCount modulo the partition count, so
                        // with 4 partitions objects cycle through partitions 0, 1, 2, 3, 0 and so
                        // on.
                        string strObjName = "Тест объект " + ob + ", раздел " + (objectCount % SharpLib.Program.Config.AmountOfPartitions) + ", клиент " + FenlevelCliId;

                        // The outcome is judged only by nObjID, and the method's return value is
                        // not used. An id of 0 ends this group's objects, but the outer loop
                        // continues with the next group. The user id passed is 0.
                        Execute_CreateObject(0, nGrId, ob, strObjName, ref nObjID);
                        if (nObjID <= 0)
                        {
                            break;
                        }
                        else
                        {
                            ob++;
                            iObjects++;
                        }

                        //для каждого PARTITION_NUMBER объекта создавать устройство и привязывать
                        if ((objectCount % SharpLib.Program.Config.AmountOfPartitions) == 0)
                        {
                            // A device is created at each partition-0 object. With 4 partitions
                            // that happens at objectCount 0, 4 and 8. If a group holds a number of
                            // objects that is not a multiple of 4, a device serves objects in two
                            // groups.
                            strDevName = "Тест устройство " + dv.ToString() + ", клиент " + FenlevelCliId;
                            if (Execute_GetDevice(dv, strDevName, ref nDeviceId))
                            {
                                _fenlevel.FenlevelTraceError("Ошибка, Клиент id " + FenlevelCliId + ": устройство уже существует, будет удалено: " + strDevName);
                                bOK = Execute_DeleteDevice(nDeviceId);
                            }

                            if (bOK)
                            {
                                bOK = Execute_CreateDevice(dv, strDevName, ref nDeviceId);
                            }

                            // A failed device leaves bOK false. That ends this group's objects,
                            // and usually the whole setup, since the next group lookup then stops
                            // the outer loop unless it finds and deletes a group.
                            if (!bOK)
                            {
                                break;
                            }
                            else
                            {
                                _deviceIds.Add(nDeviceId);
                                dv++;
                                iDevices++;
                            }
                        }

                        // Attachment starts once the first device exists, and its result is not
                        // checked. The partition sent is the same modulo value used in the
                        // object's name.
                        if (nDeviceId > 0)
                        {
                            Execute_Attach(nObjID, nDeviceId, (int)(objectCount%SharpLib.Program.Config.AmountOfPartitions));
                        }

                        objectCount++;
                    }
                }

                // This elapsed time covers login and the whole setup, measured from dtStart.
                ts = DateTime.Now - dtStart;
                if (bOK)
                {
                    _fenlevel.FenlevelTraceDebug("Клиент id " + FenlevelCliId + string.Format(" Создание {0} групп, {1} объектов, {2} устройств ЗАВЕРШЕНО, прошло ", iGroups, iObjects, iDevices) + ts.ToString("c"));
                }
                else
                {
                    _fenlevel.FenlevelTraceError("Клиент id " + FenlevelCliId + string.Format(" Создание {0} групп, {1} объектов, {2} устройств ЗАВЕРШЕНО С ОШИБКОЙ, прошло ", iGroups, iObjects, iDevices) + ts.ToString("c"));
                }

                //Отправка событий
                
                int nStepSendEvents = 0;
                // The loop runs only after a successful setup and polls every 10 ms. nEvents,
                // dtStart and ts are shared with the lambdas below, so the values they set are
                // visible to the later steps.
                while (bOK)
                {

                    if (_bc != null)
                    {
                        // The loop is a four-step state machine: 0 sends alarm events, 1 waits
                        // until all of them have arrived, 2 sends restore events, and 3 waits for
                        // those and then returns to 0. Only the client with id 0 sends events and
                        // checks arrival. Other clients move from step 0 to 1 and then stay at
                        // step 1, because its condition requires FenlevelCliId == 0.
                        if (nStepSendEvents == 0)
                        {
                            if (FenlevelCliId == 0)
                            {
                                // Dispatcher.Invoke runs the lambda on the UI thread and waits for
                                // it to finish. As a result, _bc is used on the UI thread, and
                                // nEvents is set before the step counter moves to 1.
                                App.Current.Dispatcher.Invoke(new Action(() => 
                                {
                                    EvCountTamperFault = 0;
                                    _bc.SelectAll();
                                    nEvents = _bc.SendEvent(MsrvEventTyp.GENERAL_TAMPER_FAULT, 0);
                                    _fenlevel.FenlevelTraceDebug("Клиент id " + FenlevelCliId + 
                                                           string.Format(" Отправка {0} событий Тампер авария ЗАВЕРШЕНО", nEvents));
                                }));
                            }

                            nStepSendEvents++;
                        }
                        else if (nStepSendEvents == 1)
                        {
                            // For a nonzero client this condition is never true, so that client
                            // stays at this step until the thread is stopped.
                            if (FenlevelCliId == 0 && EvCountTamperFault == nEvents)
                            {
                                ts = DateTime.Now - dtStart;
                                _fenlevel.FenlevelTraceDebug("Клиент id " + FenlevelCliId + 
                                                     string.Format(" Прием {0} событий Тампер авария ЗАВЕРШЕНО, прошло ", nEvents)
                                                     + ts.ToString("c"));
                                nStepSendEvents++;
                            }
                        }
                        else if (nStepSendEvents == 2)
                        {
                            if (FenlevelCliId == 0)
                            {
                                App.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    EvCountTamperNorm = 0;
                                    // Resetting dtStart here means step 3 reports only the time
                                    // for sending and receiving the restore events.
                                    dtStart = DateTime.Now;
                                    _bc.SelectAll();
                                    nEvents = _bc.SendEvent(MsrvEventTyp.GENERAL_TAMPER_NORM, 0);
                                    ts = DateTime.Now - dtStart;
                                    _fenlevel.FenlevelTraceDebug("Клиент id " + FenlevelCliId + 
                                                           string.Format(" Отправка {0} событий Тампер норма ЗАВЕРШЕНО", nEvents));
                                }));
                            }
                            nStepSendEvents++;
                        }
                        else if (nStepSendEvents == 3)
                        {
                            if (FenlevelCliId == 0 && EvCountTamperNorm == nEvents)
                            {
                                ts = DateTime.Now - dtStart;
                                _fenlevel.FenlevelTraceDebug("Клиент id " + FenlevelCliId + 
                                                     string.Format(" Прием {0} событий Тампер норма ЗАВЕРШЕНО, прошло ", nEvents)
                                                     + ts.ToString("c"));

                                nStepSendEvents = 0;
                            }
                        }
                    }
                    
                    // The sleep keeps the loop from spinning. The stop check follows it, so a stop
                    // request is noticed within about one 10 ms pass.
                    Thread.Sleep(10);
                    if (_thr.ThreadState == ModuleThreadState.Stoping)
                    {
                        break;
                    }
                }

                // Teardown runs even after a failed setup. bOK is forced back to true so that
                // whatever ids were recorded are still deleted.
                dtStart = DateTime.Now;

                //Удаление групп и устройств

                iGroups = 0;
                iDevices = 0;
                iObjects = 0;
                bOK = true;

                //удаляем группы
                if (bOK)
                {
                    // Objects are not deleted one by one. Only groups are deleted here, and the
                    // summary trace reports them as deleted together with their objects.
                    foreach (uint nId in _groupIds)
                    {
                        bOK = Execute_DeleteObjectGroup(nId);
                        if (!bOK)
                        {
                            break;
                        }
                        else
                        {
                            iGroups++;
                        }
                    }
                    // The list is cleared even after a failed delete, so ids that were not deleted
                    // are dropped and not retried. A group failure also skips deleting devices and
                    // the user.
                    _groupIds.Clear();
                }

                if (bOK)
                {
                    //удаляем устройства
                    foreach (uint nID in _deviceIds)
                    {
                        bOK = Execute_DeleteDevice(nID);
                        if (!bOK)
                        {
                            break;
                        }
                        else
                        {
                            iDevices++;
                        }
                    }

                    _deviceIds.Clear();
                }

                if (bOK)
                {
                    // The user is deleted last. The call traces and returns false when _userId is
                    // 0, for example after user creation failed.
                    bOK = Execute_DeleteUser();
                }

                ts = DateTime.Now - dtStart;
                _fenlevel.FenlevelTraceDebug("Клиент id " + FenlevelCliId + 
                                     string.Format(" Удаление {0} групп вместе с объектами, {1} устройств ЗАВЕРШЕНО, прошло ", iGroups, iDevices)
                                        + ts.ToString("c"));
            }
            else
            {
                _fenlevel.FenlevelTraceError("Ошибка, Клиент id " + FenlevelCliId + ": " + strErrDesc);
            }

            // This is cleared on every path that reaches here, before the connection is closed.
            IsAuthorized = false;
			
            //закрытие подключения
            dtStart = DateTime.Now;
            // FenlevelCliId keeps its value after closing, so the next run skips
            // CreateConnectionCli.
            if (!_fenlevel.CloseConnectionCli(FenlevelCliId, ref strErrDesc))
            {
                _fenlevel.FenlevelTraceError("Ошибка, Клиент id " + FenlevelCliId + ": " + strErrDesc);
                return;
            }
            else
            {
                ts = DateTime.Now - dtStart;
                _fenlevel.FenlevelTraceDebug("Клиент id " + FenlevelCliId + " Закрытие подключения, прошло " + ts.ToString("c"));
            }
        }


        /// <summary>
        /// Fetches the whole user list with an empty request buffer, then scans each user's var
        /// children for a Name equal to strName and takes that user's ID. The ID is remembered from
        /// a var seen earlier in the same user, so it must come before Name. Returns true with
        /// _userId 0 when nothing matches or the answer is empty. Returns false on a failed call,
        /// unreadable XML or a zero ID.
        /// </summary>
        bool Execute_GetUser(string strName)
        {
            bool bOK = false;
            _userId = 0;

            string strErrDesc = "";
            byte[] bufAns = null;
            List<byte> lbuf = new List<byte>();
            bOK = _fenlevel.FenlevelIoCtrl(FenlevelCliId, (int)FenlevelOperation.GetUsers, lbuf.ToArray(), ref bufAns, ref strErrDesc);
            if (bOK)
            {
                if (bufAns.Length > 0)
                {
                    XmlDocument doc = _fenlevel.CreateXml(bufAns, ref strErrDesc);
                    if (doc == null)
                    {
                        bOK = false;
                        _fenlevel.FenlevelTraceError("Ошибка, Клиент id " +
                                               FenlevelCliId + " загрузка xml списка пользователей, " + strErrDesc); 
                    }

                    if (bOK)
                    {
                        foreach (XmlNode nDev in doc.DocumentElement.ChildNodes)//user
                        {
                            uint id = 0;
                            foreach (XmlNode n in nDev.ChildNodes)//var
                            {
                                // Every var child is expected to carry a name attribute. The ID
                                // seen so far in this user becomes _userId, and a 0 there means
                                // the ID var was absent or came after Name.
                                if (n.Attributes["name"].Value == "Name" && n.InnerText == strName)
                                {
                                    _userId = id;
                                    if (id == 0)
                                    {
                                        bOK = false;
                                        _fenlevel.FenlevelTraceError("Ошибка, Клиент id " +
                                                               FenlevelCliId + " при присвоении ID пользователя"); 
                                    }
                                    break;
                                }
                                else if (n.Attributes["name"].Value == "ID")
                                {
                                    id = (uint)n.InnerText.ToIntEx();
                                    if (id == 0)
                                    {
                                        bOK = false;
                                        _fenlevel.FenlevelTraceError("Ошибка, Клиент id " +
                                                               FenlevelCliId + " при получении ID пользователя");
                                    }
                                }
                            }
                            // The search stops at the first user that matched with a nonzero ID.
                            if (_userId != 0)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    _fenlevel.FenlevelTraceDebug("Клиент id " + FenlevelCliId +
                                          " чтение списка пользователей: пусто");
                }
            }
            else
            {
                _fenlevel.FenlevelTraceError("Ошибка, Клиент id " +
                                       FenlevelCliId + ": чтение списка пользователей: " + strErrDesc);
            }
            return bOK;
        }

        /// <summary>
        /// Sends a one-user list with ID 0 and the given name and password. strName and strPass are
        /// inserted as they are, so they must not contain XML markup characters. A reply of exactly
        /// four bytes becomes _userId. A reply of any other length is traced, the method still
        /// returns the call result, and _userId keeps its earlier value.
        /// </summary>
        bool Execute_CreateUser(string strName, string strPass)
        {
            bool bOK = false;
            List<byte> lbuf = new List<byte>();
            string strErrDesc = "";
            byte[] bufAns = null;

            string strXml =
  "<?xml version=\"1.0\" encoding=\"windows-1251\" ?>\n" +
  "<userlist>\n" +
  "\t<user>\n" +
  "\t\t<var name=\"StructVer\">1</var>\n" +
  "\t\t<var name=\"ID\">0</var>\n" +
  "\t\t<var name=\"Role\">1</var>\n" +
  "\t\t<var name=\"Rights\">0</var>\n" +
  "\t\t<var name=\"Name\">" + strName + "</var>\n" +
  "\t\t<var name=\"Descr\">1</var>\n" +
  "\t\t<var name=\"Password\">" + strPass + "</var>\n" +
  "\t\t<var name=\"ObjectCount\">0</var>\n" +
  "\t\t<var name=\"Settings\">Rights=01&#x0D;&#x0A;</var>\n" +
  "\t\t<var name=\"Flags\">1</var>\n" +
  "\t\t<var name=\"ClientTyp\">4294967295</var>\n" +
  "\t\t<var name=\"EventFilter\">2.9</var>\n" +
  "\t\t<var name=\"ClientFilter\"></var>\n" +
  "\t\t<var name=\"OriginServerId\">4294967295</var>\n" +
  "\t</user>\n" +
  "</userlist>\n";

            // ToBufferEx turns the XML text into bytes, and a single zero byte is appended after
            // it. Every XML request in this class uses the same framing.
            lbuf.AddRange(strXml.ToBufferEx());
            lbuf.Add(0);

            bOK = _fenlevel.FenlevelIoCtrl(FenlevelCliId, 106, lbuf.ToArray(), ref bufAns, ref strErrDesc);
            if (bOK)
            {
                if (bufAns.Length == 4)
                {
                    // The four reply bytes are read little-endian, so 2A 01 00 00 gives 0x12A,
                    // which is 298.
                    _userId = (uint)bufAns[0] + ((uint)bufAns[1] << 8) + ((uint)bufAns[2] << 16) + ((uint)bufAns[3] << 24);
                }
                else
                {
                    _fenlevel.FenlevelTraceError("Ошибка, Клиент id " + FenlevelCliId +
                                   ": создание пользователя " + strName + " - длина ответа не равна 4, а равна " + bufAns.Length);
                }
            }
            else
            {
                _fenlevel.FenlevelTraceError("Ошибка, Клиент id " +
                                   FenlevelCliId + ": ошибка создания пользователя " + strName + " - " + strErrDesc);
            }
            return bOK;
        }

        /// <summary>
        /// Identifies the user to delete only by the ID from _userId. The other vars are fixed
        /// values. On success _userId returns to 0, so a second call is refused instead of being
        /// sent.
        /// </summary>
        bool Execute_DeleteUser()
        {
            if (_userId == 0)
            {
                _fenlevel.FenlevelTraceError("Ошибка, Клиент id " +
                                   FenlevelCliId + ": удаление пользователя отменено, id пользователя == 0");
                return false;
            }

            List<byte> lbuf = new List<byte>();
            string strErrDesc = "";
            byte[] bufAns = null;

            string strXml =
                "<?xml version=\"1.0\" encoding=\"windows-1251\" ?>\n" +
                "<userlist>\n" +
                "\t<user>\n" +
                "\t\t<var name=\"StructVer\">1</var>\n" +
                "\t\t<var name=\"ID\">" + _userId.ToString() + "</var>\n" +
                "\t\t<var name=\"Role\">0</var>\n" +
                "\t\t<var name=\"Rights\">0</var>\n" +
                "\t\t<var name=\"Name\"></var>\n" +
                "\t\t<var name=\"Descr\"></var>\n" +
                "\t\t<var name=\"Password\"></var>\n" +
                "\t\t<var name=\"ObjectCount\">0</var>\n" +
                "\t\t<var name=\"Settings\"></var>\n" +
                "\t\t<var name=\"Flags\">0</var>\n" +
                "\t\t<var name=\"ClientTyp\">0</var>\n" +
                "\t\t<var name=\"EventFilter\">0</var>\n" +
                "\t\t<var name=\"ClientFilter\"></var>\n" +
                "\t\t<var name=\"OriginServerId\">0</var>\n" +
                "\t</user>\n" +
                "</userlist>\n";

            lbuf.AddRange(strXml.ToBufferEx());
            lbuf.Add(0);

            bool bOK = _fenlevel.FenlevelIoCtrl(FenlevelCliId, 306, lbuf.ToArray(), ref bufAns, ref strErrDesc);
            if (bOK)
            {
                _userId = 0;
            }
            else
            {
                _fenlevel.FenlevelTraceError("Ошибка, Клиент id " +
                                   FenlevelCliId + ": удаления пользователя - " + strErrDesc);
            }
            return bOK;
        }

        //получить список групп и проверить номер и имя группы
        bool Execute_GetObjectGroup(int nNumber, string strName, ref uint nID)
        {
            bool bOK = false;
            List<byte> lbuf = new List<byte>();
            string strErrDesc = "";
            byte[] bufAns = null;

            nID = 0;
            // The number is packed as four little-endian bytes, so 300 becomes 2C 01 00 00 and -1
            // becomes FF FF FF FF.
            lbuf.Add((byte)((nNumber) & 0xFF));
            lbuf.Add((byte)((nNumber >> 8) & 0xFF));
            lbuf.Add((byte)((nNumber >> 16) & 0xFF));
            lbuf.Add((byte)((nNumber >> 24) & 0xFF));

            bOK = _fenlevel.FenlevelIoCtrl(FenlevelCliId, 16, lbuf.ToArray(), ref bufAns, ref strErrDesc);
            if (bOK)
            {
                if (bufAns.Length > 0)
                {
                    XmlDocument doc = _fenlevel.CreateXml(bufAns, ref strErrDesc);
                    if (doc == null)
                    {
                        bOK = false;
                        _fenlevel.FenlevelTraceError("Ошибка, Клиент id " +
                                               FenlevelCliId + " загрузка xml группы по номеру, " + strErrDesc);
                    }

                    if (bOK)
                    {
                        foreach (XmlNode nDev in doc.DocumentElement.ChildNodes)//objectgroup
                        {
                            uint id = 0;
                            bool isNumberCorrect = false;
                            bool isNameCorrect = false;
                            foreach (XmlNode n in nDev.ChildNodes)//var
                            {
                                // After a zero ID the remaining vars are skipped, and the check
                                // below then traces a mismatch as well.
                                if (!bOK) break;
                                if (n.Attributes["name"].Value == "Number")
                                {
                                    if (n.InnerText == nNumber.ToString())
                                        isNumberCorrect = true;
                                }
                                else if (n.Attributes["name"].Value == "Name")
                                {
                                    if (n.InnerText == strName)
                                        isNameCorrect = true;
                                }
                                else if (n.Attributes["name"].Value == "ID")
                                {
                                    id = (uint)n.InnerText.ToIntEx();
                                    if (id == 0)
                                    {
                                        bOK = false;
                                        _fenlevel.FenlevelTraceError("Ошибка, Клиент id " +
                                                       FenlevelCliId + " при получении ID группы");
                                    }

                                }
                            }
                            if (isNumberCorrect && isNameCorrect && id != 0)
                            {
                                nID = id;
                                break;
                            }
                            else
                            {
                                bOK = false;
                                _fenlevel.FenlevelTraceError("Ошибка, Клиент id " +
                                                   FenlevelCliId + " при присвоении ID группы: isNumberCorrect==" +
                                                   isNumberCorrect + ", isNameCorrect==" + isNameCorrect + ", id==" + id);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    _fenlevel.FenlevelTraceDebug("Клиент id " + FenlevelCliId +
                                          " получения группы по номеру: пусто");
                }
            }
            else
            {
                //группа с таким номером не найдена "Группа не найдена по номеру"
                if(strErrDesc != "Группа не найдена по номеру")
                {
                    _fenlevel.FenlevelTraceError("Ошибка, Клиент id " +
                                    FenlevelCliId + ": ошибка получения группы по номеру - " + strErrDesc);
                }
            }
            return bOK;
        }

        /// <summary>
        /// Sends a group with ID 0 and the given Name and Number, then reads a four-byte
        /// little-endian id as user creation does. nID stays 0 when the call fails or the reply has
        /// another length, and a wrong length still returns true.
        /// </summary>
        bool Execute_CreateObjectGroup(int nNumber, string strName, ref uint nID)
        {
            bool bOK = false;
            List<byte> lbuf = new List<byte>();
            string strErrDesc = "";
            byte[] bufAns = null;

            nID = 0;
            string strXml =
                "<?xml version=\"1.0\" encoding=\"windows-1251\" ?>\n" +
                "<objectgrouplist>" +
                    "<objectgroup>" +
                            "<var name=\"StructVer\">1</var>" +
                            "<var name=\"ID\">0</var>" +
                            "<var name=\"Type\">0</var>" +
                            "<var name=\"Name\">" + strName + "</var>" +
                            "<var name=\"Descr\"></var>" +
                            "<var name=\"Settings\"></var>" +
                            "<var name=\"AutoProcess\">0</var>" +
                            "<var name=\"ServerID\">0</var>" +
                            "<var name=\"Number\">" + nNumber + "</var>" +
                            "<var name=\"ExternalNumber\">0</var>" +
                            "<var name=\"OriginServerId\">4294967295</var>" +
                    "</objectgroup>" +
                "</objectgrouplist>";

            lbuf.AddRange(strXml.ToBufferEx());
            lbuf.Add(0);

            bOK = _fenlevel.FenlevelIoCtrl(FenlevelCliId, 105, lbuf.ToArray(), ref bufAns, ref strErrDesc);
            if (bOK)
            {
                if (bufAns.Length == 4)
                {
                    nID = (uint)bufAns[0] + ((uint)bufAns[1] << 8) + ((uint)bufAns[2] << 16) + ((uint)bufAns[3] << 24);
                }
                else
                {
                    _fenlevel.FenlevelTraceError("Ошибка, Клиент id " + FenlevelCliId +
                                   ": создание группы № " + nNumber + " - длина ответа не равна 4, а равна " + bufAns.Length);
                }
            }
            else
            {
                _fenlevel.FenlevelTraceError("Ошибка, Клиент id " +
                                   FenlevelCliId + ": ошибка создания группы № " + nNumber + " - " + strErrDesc);
            }
            return bOK;
        }

        /// <summary>
        /// Deletes a group by ID alone, and success expects an empty reply. A non-empty reply is
        /// traced, and the call result is returned unchanged.
        /// </summary>
        bool Execute_DeleteObjectGroup(uint nID)
        {
            List<byte> lbuf = new List<byte>();
            string strErrDesc = "";
            byte[] bufAns = null;

            string strXml =
                "<?xml version=\"1.0\" encoding=\"windows-1251\" ?>\n" +
                "<objectgrouplist>" +
                    "<objectgroup>" +
                            "<var name=\"StructVer\">1</var>" +
                            "<var name=\"ID\">" + nID.ToString() + "</var>" +
                            "<var name=\"Type\">0</var>" +
                            "<var name=\"Name\"></var>" +
                            "<var name=\"Descr\"></var>" +
                            "<var name=\"Settings\"></var>" +
                            "<var name=\"AutoProcess\">0</var>" +
                            "<var name=\"ServerID\">0</var>" +
                            "<var name=\"Number\">0</var>" +
                            "<var name=\"ExternalNumber\">0</var>" +
                            "<var name=\"OriginServerId\">4294967295</var>" +
                    "</objectgroup>" +
                "</objectgrouplist>";

            lbuf.AddRange(strXml.ToBufferEx());
            lbuf.Add(0);

            bool bOK = _fenlevel.FenlevelIoCtrl(FenlevelCliId, 305, lbuf.ToArray(), ref bufAns, ref strErrDesc);
            if (bOK)
            {
                if (bufAns.Length != 0)
                {
                    _fenlevel.FenlevelTraceError("Ошибка, Клиент id " + FenlevelCliId +
                               ": удаление группы - длина ответа не равна 0, а равна " + bufAns.Length);
                    return bOK;
                }
            }
            else
            {
                _fenlevel.FenlevelTraceError("Ошибка, Клиент id " +
                                   FenlevelCliId + ": ошибка удаления группы - " + strErrDesc);
            }

            return bOK;
        }

        //получить список устройств и проверить имя
        bool Execute_GetDevice(int nNumber, string strName, ref uint nID)
        {
            bool bOK = false;
            List<byte> lbuf = new List<byte>();
            string strErrDesc = "";
            byte[] bufAns = null;

            nID = 0;
            // The device number is packed little-endian in the same way as the group number.
            lbuf.Add((byte)((nNumber) & 0xFF));
            lbuf.Add((byte)((nNumber >> 8) & 0xFF));
            lbuf.Add((byte)((nNumber >> 16) & 0xFF));
            lbuf.Add((byte)((nNumber >> 24) & 0xFF));
            bOK = _fenlevel.FenlevelIoCtrl(FenlevelCliId, 6, lbuf.ToArray(), ref bufAns, ref strErrDesc);
            if (bOK)
            {
                if (bufAns.Length > 0)
                {
                    XmlDocument doc = _fenlevel.CreateXml(bufAns, ref strErrDesc);
                    if (doc == null)
                    {
                        bOK = false;
                        _fenlevel.FenlevelTraceError("Ошибка, Клиент id " +
                                               FenlevelCliId + " загрузка xml устройства по номеру, " + strErrDesc);
                    }

                    if (bOK)
                    {
                        foreach (XmlNode nDev in doc.DocumentElement.ChildNodes)//device
                        {
                            uint id = 0;
                            bool isNumberCorrect = false;
                            bool isNameCorrect = false;
                            string strSensorName = "";
                            string strDevNum = "";
                            foreach (XmlNode n in nDev.ChildNodes)//var
                            {
                                if (!bOK) break;
                                if (n.Attributes["name"].Value == "Number")
                                {
                                    strDevNum = n.InnerText;
                                    if (strDevNum == nNumber.ToString())
                                    {
                                        isNumberCorrect = true;
                                    }
                                }
                                else if (n.Attributes["name"].Value == "Name")
                                {
                                    strSensorName = n.InnerText;
                                    if (strSensorName == strName)
                                    {
                                        isNameCorrect = true;
                                    }
                                }
                                else if (n.Attributes["name"].Value == "ID")
                                {
                                    id = (uint)n.InnerText.ToIntEx();
                                    if (id == 0)
                                    {
                                        bOK = false;
                                        _fenlevel.FenlevelTraceError("Ошибка, Клиент id " +
                                                       FenlevelCliId + " при получении ID устройства №" + strDevNum + ", " + strSensorName);
                                    }
                                }
                            }
                            if (isNumberCorrect && isNameCorrect && id != 0)
                            {
                                nID = id;
                                break;
                            }
                            else
                            {
                                bOK = false;
                                _fenlevel.FenlevelTraceError("Ошибка, Клиент id " +
                                               FenlevelCliId + " при получении ID устройства №" + strDevNum + ", " + strSensorName + ": isNumberCorrect ==" +
                                               isNumberCorrect + ", isNameCorrect==" + isNameCorrect + ", id==" + id);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    _fenlevel.FenlevelTraceDebug("Клиент id " + FenlevelCliId +
                                          " получения устройства по номеру: пусто");
                }
            }
            else
            {
                //устройство не найдено "Устройство не найдено при запросе по номеру"
                if (strErrDesc != "Устройство не найдено при запросе по номеру")
                {
                    _fenlevel.FenlevelTraceError("Ошибка, Клиент id " +
                                   FenlevelCliId + ": ошибка получения устройства по номеру - " + strErrDesc);
                }
            }
            return bOK;
        }

        /// <summary>
        /// Sends one device with ID 0 and the given Number and Name. All other vars are fixed text
        /// sent unchanged. The reply is read as a four-byte little-endian id, as for groups.
        /// </summary>
        bool Execute_CreateDevice(int nNumber, string strName, ref uint nID)
        {
            bool bOK = false;
            List<byte> lbuf = new List<byte>();
            string strErrDesc = "";
            byte[] bufAns = null;

            nID = 0;
            string strXml =
                    "<?xml version=\"1.0\" encoding=\"windows-1251\" ?>" +
                    "<devicelist>" +
                    "<device>" +
                        "<var name=\"StructVer\">1</var>" +
                        "<var name=\"ID\">0</var>" +
                        "<var name=\"Number\">" + nNumber.ToString() + "</var>" +
                        "<var name=\"Type\">0</var>" +
                        "<var name=\"Flags\">0</var>" +
                        "<var name=\"Name\">" + strName + "</var>" +
                        "<var name=\"Descr\"></var>" +
                        "<var name=\"Password\">11111</var>" +
                        "<var name=\"Settings\">MainPhone=+70000000005&#x0D;&#x0A;ReservePhone=+70000000007&#x0D;&#x0A;CommandType=0&#x0D;&#x0A;&#x0D;&#x0A;ChannelName=&#x0D;&#x0A;Comment=</var>" +
                        "<var name=\"Info\"></var>" +
                        "<var name=\"SignalInfo\">L.0.0=23.000;23.000;23.000;23.000;23.000;23.000;23.000;23.000;23.000;23.000&#x0D;&#x0A;L.0.1=31.000;31.000;31.000;31.000;31.000;31.000;31.000;31.000;31.000;31.000&#x0D;&#x0A;</var>" +
                        "<var name=\"DataSize\">0</var>" +
                        "<var name=\"Data\"></var>" +
                        "<var name=\"State\">0</var>" +
                        "<var name=\"CaptureDateTime\">3500130109DB0700</var>" +
                        "<var name=\"OriginServerId\">4294967295</var>" +
                    "</device>" +
                    "</devicelist>";


            lbuf.AddRange(strXml.ToBufferEx());
            lbuf.Add(0);

            bOK = _fenlevel.FenlevelIoCtrl(FenlevelCliId, 101, lbuf.ToArray(), ref bufAns, ref strErrDesc);
            if (bOK)
            {
                if (bufAns.Length == 4)
                {
                    nID = (uint)bufAns[0] + ((uint)bufAns[1] << 8) + ((uint)bufAns[2] << 16) + ((uint)bufAns[3] << 24);
                }
                else
                {
                    _fenlevel.FenlevelTraceError("Ошибка, Клиент id " + FenlevelCliId +
                                   ": создание устройства № " + nNumber + " - длина ответа не равна 4, а равна " + bufAns.Length);
                }
            }
            else
            {
                _fenlevel.FenlevelTraceError("Ошибка, Клиент id " +
                                   FenlevelCliId + ": ошибка создания устройства № " + nNumber + " - " + strErrDesc);
            }
            return bOK;
        }

        /// <summary>
        /// Deletes a device by ID, leaving Number and Name empty. Like group deletion, it expects
        /// an empty reply, traces any other reply and returns the call result.
        /// </summary>
        bool Execute_DeleteDevice(uint nID)
        {
            List<byte> lbuf = new List<byte>();
            string strErrDesc = "";
            byte[] bufAns = null;

            string strXml =
                    "<?xml version=\"1.0\" encoding=\"windows-1251\" ?>" +
                    "<devicelist>" +
                    "<device>" +
                        "<var name=\"StructVer\">1</var>" +
                        "<var name=\"ID\">" + nID.ToString() + "</var>" +
                        "<var name=\"Number\"></var>" +
                        "<var name=\"Type\">0</var>" +
                        "<var name=\"Flags\">0</var>" +
                        "<var name=\"Name\"></var>" +
                        "<var name=\"Descr\"></var>" +
                        "<var name=\"Password\">11111</var>" +
                        "<var name=\"Settings\">MainPhone=+70000000005&#x0D;&#x0A;ReservePhone=+70000000007&#x0D;&#x0A;CommandType=0&#x0D;&#x0A;&#x0D;&#x0A;ChannelName=&#x0D;&#x0A;Comment=</var>" +
                        "<var name=\"Info\"></var>" +
                        "<var name=\"SignalInfo\">L.0.0=23.000;23.000;23.000;23.000;23.000;23.000;23.000;23.000;23.000;23.000&#x0D;&#x0A;L.0.1=31.000;31.000;31.000;31.000;31.000;31.000;31.000;31.000;31.000;31.000&#x0D;&#x0A;</var>" +
                        "<var name=\"DataSize\">0</var>" +
                        "<var name=\"Data\"></var>" +
                        "<var name=\"State\">0</var>" +
                        "<var name=\"CaptureDateTime\">3500130109DB0700</var>" +
                        "<var name=\"OriginServerId\">4294967295</var>" +
                    "</device>" +
                    "</devicelist>";

            lbuf.AddRange(strXml.ToBufferEx());
            lbuf.Add(0);

            bool bOK = _fenlevel.FenlevelIoCtrl(FenlevelCliId, 301, lbuf.ToArray(), ref bufAns, ref strErrDesc);
            if (bOK)
            {
                if (bufAns.Length != 0)
                {
                    _fenlevel.FenlevelTraceError("Ошибка, Клиент id " + FenlevelCliId +
                                  ": удаление устройства - длина ответа не равна 0, а равна " + bufAns.Length);
                    return bOK;
                }
            }
            else
            {
                _fenlevel.FenlevelTraceError("Ошибка, Клиент id " +
                                   FenlevelCliId + ": ошибка удаления устройства - " + strErrDesc);
            }

            return bOK;
        }

        /// <summary>
        /// Creates an object in group nGrID with DeviceID 0 and Partition 0, because attaching it
        /// to a device is a separate request made by Execute_Attach. The reply is a four-byte
        /// little-endian id, as for the other create calls.
        /// </summary>
        bool Execute_CreateObject(uint nUserID, uint nGrID, int nNumber, string strName, ref uint nID)
        {
            bool bOK = false;
            List<byte> lbuf = new List<byte>();
            string strErrDesc = "";
            byte[] bufAns = null;

            nID = 0;
            // VER is 2 | 0x1000000 | 0x10000000, which is 0x11000002, and it is sent as the
            // decimal 285212674.
            uint VER = ClientSeqModel.MS_OBJECT_CURRENT_STRUCTURE_VER |
                ClientSeqModel.MS_OBJECT_UPDATE_CARD | ClientSeqModel.MS_OBJECT_UPDATE_GROUP;
            string strXml =
                    "<?xml version=\"1.0\" encoding=\"windows-1251\" ?>" +
                    "<objectlist>" +
                    "<object>" +
                        "<var name=\"StructVer\">" + VER.ToString() + "</var>" +
                            "<var name=\"ID\">0</var>" +
                            "<var name=\"Group\">" + nGrID.ToString() + "</var>" +
                            "<var name=\"Number\">" + nNumber.ToString() + "</var>" +
                            "<var name=\"ExternalNumber\">0</var>" +
                            "<var name=\"DeviceID\">0</var>" +
                            "<var name=\"Partition\">0</var>" +
                            "<var name=\"Type\">0</var>" +
                            "<var name=\"Flags\">0</var>" +
                            "<var name=\"LiveTimeout\">0</var>" +
                            "<var name=\"ScheduleInterval\">0</var>" +
                            "<var name=\"Name\">" + strName + "</var>" +
                            "<var name=\"Descr\"></var>" +
                            "<var name=\"GBR\"></var>" +
                            "<var name=\"Password\"></var>" +
                            "<var name=\"Settings\">CheckSuppression=0&#x0D;&#x0A;Timer.0=960&#x0D;&#x0A;Timer.1=200&#x0D;&#x0A;UseChannel.0=1&#x0D;&#x0A;Timer.2=65&#x0D;&#x0A;Timer.5=0&#x0D;&#x0A;UseChannel.1=1&#x0D;&#x0A;Timer.3=60&#x0D;&#x0A;Timer.6=0&#x0D;&#x0A;UseChannel.2=0&#x0D;&#x0A;Timer.4=0&#x0D;&#x0A;Timer.7=0&#x0D;&#x0A;Address=&#x0D;&#x0A;Phone=&#x0D;&#x0A;Timer.8=0&#x0D;&#x0A;Timer.9=0&#x0D;&#x0A;</var>" +
                            "<var name=\"GUID\"></var>" +
                            "<var name=\"DataSize\">0</var>" +
                            "<var name=\"Data\"></var>" +
                            "<var name=\"State\">0</var>" +
                            "<var name=\"StateMask\">0</var>" +
                            "<var name=\"DynamicState\">0</var>" +
                            "<var name=\"MessageID\">0</var>" +
                            "<var name=\"Key\">4294967295</var>" +
                            "<var name=\"CaptureDateTime\">2C37070A02DF0700</var>" +
                            "<var name=\"OriginServerId\">4294967295</var>" +
                            "<var name=\"UserId\">" + nUserID.ToString() + "</var>" +
                    "</object>" +
                "</objectlist>";

            lbuf.AddRange(strXml.ToBufferEx());
            lbuf.Add(0);

            bOK = _fenlevel.FenlevelIoCtrl(FenlevelCliId, 100, lbuf.ToArray(), ref bufAns, ref strErrDesc);
            if (bOK)
            {
                if (bufAns.Length == 4)
                {
                    nID = (uint)bufAns[0] + ((uint)bufAns[1] << 8) + ((uint)bufAns[2] << 16) + ((uint)bufAns[3] << 24);
                }
                else
                {
                    _fenlevel.FenlevelTraceError("Ошибка, Клиент id " + FenlevelCliId +
                                   ": создание объекта № " + nNumber + " - длина ответа не равна 4, а равна " + bufAns.Length);
                }
            }
            else
            {
                _fenlevel.FenlevelTraceError("Ошибка, Клиент id " +
                                   FenlevelCliId + ": ошибка создания объекта № " + nNumber + " - " + strErrDesc);
            }
            return bOK;
        }

        /// <summary>
        /// Packs the object id, device id and partition as three little-endian 32-bit values into a
        /// 12-byte buffer. For example, 5, 7 and 2 become 05 00 00 00 07 00 00 00 02 00 00 00.
        /// Unlike the deletes, a non-empty reply makes it return false.
        /// </summary>
        bool Execute_Attach(uint nObjID, uint nDevID, int nPart)
        {
            bool bOK = false;
            List<byte> lbuf = new List<byte>();
            string strErrDesc = "";
            byte[] bufAns = null;

            lbuf.Add((byte)((nObjID) & 0xFF));
            lbuf.Add((byte)((nObjID >> 8) & 0xFF));
            lbuf.Add((byte)((nObjID >> 16) & 0xFF));
            lbuf.Add((byte)((nObjID >> 24) & 0xFF));
            lbuf.Add((byte)((nDevID) & 0xFF));
            lbuf.Add((byte)((nDevID >> 8) & 0xFF));
            lbuf.Add((byte)((nDevID >> 16) & 0xFF));
            lbuf.Add((byte)((nDevID >> 24) & 0xFF));

            lbuf.Add((byte)((nPart) & 0xFF));
            lbuf.Add((byte)((nPart >> 8) & 0xFF));
            lbuf.Add((byte)((nPart >> 16) & 0xFF));
            lbuf.Add((byte)((nPart >> 24) & 0xFF));

            bOK = _fenlevel.FenlevelIoCtrl(FenlevelCliId, 400, lbuf.ToArray(), ref bufAns, ref strErrDesc);
            if (bOK)
            {
                if(bufAns.Length != 0)
                {
                    bOK = false;
                    _fenlevel.FenlevelTraceError("Ошибка, Клиент id " +
                                       FenlevelCliId + " прикрепления устройства к объекту - неверный формат ответа");
                }
            }
            else
            {
                _fenlevel.FenlevelTraceError("Ошибка, Клиент id " +
                                   FenlevelCliId + ": ошибка прикрепления устройства к объекту - " + strErrDesc);
            }
            return bOK;
        }
    }
}
