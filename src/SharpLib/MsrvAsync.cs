/*
 * Implements one end of a framed packet protocol with two layers of encoding, built on ProtoBase.
 * Outgoing payloads are built by PreparePacket, prefixed with the MSRV signature and handed out
 * through RaiseEventWrite. Incoming bytes pass through the PutBuf state machine, then CheckPacket,
 * then OnReceive. A client opening runs a three-step handshake (AUTH, then SYNC, then CONFIG),
 * tracked in m_SubTask and m_Try; each request arms m_hTimer, and DoPoll resends or gives up when
 * it expires. The session key m_Key is replaced during AUTH and then serves as the inner-layer key
 * for the Send helpers. Init must run first, since it allocates the receive buffer and registers
 * both timers.
 */
using System;

namespace SharpLib
{
public class MsrvAsync : ProtoBase
{
    // размер внутреннего буфера
    private const int MSRV_BUF_SIZE = 8 * 1024;

    // размер заголовка пакета для первых 14 байт (3 заголовок + 8 адреса + 2 crc + 1 нормировка)
    private const int MSRV_HLEN = 14;

    // таймаут парсера межбайтного интервала
    private const int MSRV_PARSER_TIMEOUT = 5000;

    // количество попыток выполнения по умолчанию
    private const int MSRV_MAX_TRY_AUTH = 3;
    private const int MSRV_MAX_TRY_SYNC = 2;
    private const int MSRV_MAX_TRY_CFG = 1;

    // больший таймаут при синхронном ожидании авторизации
    private const int MSRV_WAIT_IN_AUTH = 7000;

    // таймауты ответов
    private const int MSRV_MI_TIME_OUT = 10000;
    private const int MSRV_DATA_TIME_OUT = 5000;
    private const int MSRV_ETH_TIME_OUT = 3000;

    #region PrivateField
    /// <summary>
    /// Prepended to each outgoing frame by SendPacket through AddSign; PutBuf matches the same four
    /// bytes before collecting a frame.
    /// </summary>
    private const string MSRV_SIGN = "MSRV";
    private const string MSRV_SIGN_SMS = "MSRS";
    private const string MSRV_PASS_DEFAULT = "11111   ";
    /// <summary>
    /// Fixed outer-layer key, applied from byte 4 of every frame whatever the session key is.
    /// </summary>
    private const int MSRV_KEY_1 = 1403142540;

    // буфер прприема
    private byte[] m_BufIn;

    #region Parser
    /// <summary>
    /// Parser position: 0 to 3 while matching the four signature bytes, 4 while collecting the two
    /// length bytes, 5 while collecting the rest of the frame.
    /// </summary>
    private int m_ParserStage;
    /// <summary>
    /// Number of bytes stored in m_BufIn; reset to zero once the signature matches, so the stored
    /// frame starts at its length field.
    /// </summary>
    private int m_Count;
    /// <summary>
    /// Total frame length read from the first two bytes after the signature; only values from 19 to
    /// MSRV_BUF_SIZE are kept.
    /// </summary>
    private int m_Expect;
    /// <summary>
    /// Interval given to m_hTimerParser on every incoming chunk; a longer silence in the middle of
    /// a frame lets OnParserTimeOut drop the partial frame.
    /// </summary>
    private int m_TimeOutParser;
    private CoreTimer m_hTimerParser;
    #endregion

    /// <summary>
    /// Chooses the DoOpen branch and the key id in SendAuthReq; a server waits for the peer's AUTH
    /// request instead of sending one.
    /// </summary>
    private bool m_Server;
    /// <summary>
    /// Response timer, started by SendPacket for every request; DoPoll treats a stopped timer
    /// during Opening or Sending as a missing answer.
    /// </summary>
    private CoreTimer m_hTimer;
    /// <summary>
    /// Current handshake step; OnReceive ignores AUTH, SYNC and CONFIG acknowledgements that do not
    /// match it.
    /// </summary>
    protected MsrvAsyncTask m_SubTask;
    /// <summary>
    /// Attempts left for the current step, counted down in DoPoll.
    /// </summary>
    private int m_Try;
    private int m_TimeOut;
    private MsrvVersion m_Ver;
    /// <summary>
    /// Session key for the inner encoding layer. SendAuthReq replaces it with a fresh random value,
    /// and an incoming AUTH request replaces it with the peer's value.
    /// </summary>
    private UInt32 m_Key;
    private UInt32 m_LocalId;
    private UInt32 m_RemoteId;
    /// <summary>
    /// Password text fed into GetKey2 to derive the AUTH key, both when sending and when receiving.
    /// </summary>
    private string m_Pass;
    private MsrvConfigIdClient _configClient;
    private MsrvConfigIdNetwork _configNetwork;
    private MsrvConfigIdChannel _configChannel;
    #endregion

    #region PublicProperty
    public MsrvVersion Ver
    {
        get { return m_Ver; }
        set { m_Ver = value; }
    }
    public UInt32 Key
    {
        get { return m_Key; }
        set { m_Key = value; }
    }
    public UInt32 LocalId
    {
        get { return m_LocalId; }
        set { m_LocalId = value; }
    }
    public string Pass
    {
        get { return m_Pass; }
        set { m_Pass = value; }
    }
    public bool IsServer
    {
        get { return m_Server; }
        set { m_Server = value; }
    }
    public int TimeOut
    {
        get { return m_TimeOut; }
        set { m_TimeOut = value; }
    }
    public MsrvConfigIdClient ConfigClient
    {
        get { return _configClient; }
        set { _configClient = value; }
    }
    /// <summary>
    /// Setting Unknow leaves the network pair out of the CONFIG request that SendCfgReq builds.
    /// </summary>
    public MsrvConfigIdNetwork ConfigNetwork
    {
        get { return _configNetwork; }
        set { _configNetwork = value; }
    }
    public MsrvConfigIdChannel ConfigChannel
    {
        get { return _configChannel; }
        set { _configChannel = value; }
    }
    #endregion

    #region Event
    /// <summary>
    /// Raised by OnReceive, while Opened, for request or async packets whose subpacket the class
    /// does not answer itself.
    /// </summary>
    public event MsrvPacketEvent OnPacket;
    #endregion

    #region Implementation

    #region Core
    public MsrvAsync(string title = "Msrv", int index = 0)
        : base(ModuleTyp.ProtoMsrv, title, index)
    {
    }

    /// <summary>
    /// Must run before PutBuf or any send, since it allocates m_BufIn and registers both timers; it
    /// also drops every OnPacket subscriber.
    /// </summary>
    public void Init()
    {
        m_BufIn = new byte[MSRV_BUF_SIZE];
        m_ParserStage = 0;
        m_Count = 0;
        m_Expect = 0;
        
        m_TimeOutParser = 50;

        m_TimeOut = MSRV_MI_TIME_OUT;

        m_Ver = MsrvVersion.Ver_10;
        m_Key = 45026;
        m_Server = false;
        m_Pass = "11111";
        m_LocalId = 0;
        m_RemoteId = 0;

        OnPacket = null;

        _configClient = MsrvConfigIdClient.Unknow;
        _configNetwork = MsrvConfigIdNetwork.Network_1;
        _configChannel = MsrvConfigIdChannel.Unknow;
        
        // The parser timer calls OnParserTimeOut when it expires; the response timer is registered
        // without a handler here and is checked through IsRun in DoPoll.
        m_hTimerParser = ServerTimer.Register(OnParserTimeOut, this);
        m_hTimer = ServerTimer.Register();
    }

    /// <summary>
    /// Stops both timers before unregistering them, then removes the module from CoreExecute.
    /// </summary>
    public void Uninit()
    {
        m_hTimer.Stop();
        m_hTimerParser.Stop();
        ServerTimer.Unregister(m_hTimer);
        ServerTimer.Unregister(m_hTimerParser);
        CoreExecute.UnregisterModule(this);
    }

    public void RaiseEventPacket(MsrvPacket packet) { if (OnPacket != null) OnPacket(this, packet); }

    #region Parser
    /// <summary>
    /// Discards any partial frame when bytes stop arriving mid-packet, so the next chunk is
    /// searched for a fresh signature.
    /// </summary>
    public int OnParserTimeOut(CoreTimer sender, object data)
    {
        m_ParserStage = 0;
        m_Count = 0;
        m_Expect = 0;
        return 0;
    }
    #endregion
    #endregion

    #region Packet
    #region Static
    /// <summary>
    /// The key is a by-value parameter passed on by ref, so any change SKey makes to it stays
    /// inside this call; the same holds for Decode.
    /// </summary>
    public static byte[] Encode(byte[] buffer, int index, int size, UInt32 key)
    {
        return SKey.Encode(buffer, index, size, ref key);
    }

    public static byte[] Decode(byte[] buffer, int index, int size, UInt32 key)
    {
        return SKey.Decode(buffer, index, size, ref key);
    }

    // Для работы с Ethernet-портом применяется ключ 'k1' следующей структуры:
    // 0xXXYY(FF-Is_device_present,FF-Is_server_port):0xZZQQ(FF-Integers_Bits,FF-Factor);
    public static UInt32 GetKey1()
    {
        return MSRV_KEY_1;
    }

    // Для работы с USB- , RS- и IrDa-портами применяется ключ 'k2'
    // служащий для аутентификации и получения в подпакете ответа ключа 'k3'.
    // Для передачи пакетов аутентификации сервер 'k2' вычисляет по следующему алгоритму:
    // идентификатор + пароль аутентификации ('11111  ' - 5 пробелов) ==> 'k2'
    public static UInt32 GetKey2(string pass, UInt32 id)
    {
        byte[] w = {
            0x20, 0x20, 0x20, 0x20,
            0x20, 0x20, 0x20, 0x20
        };

        // The password is forced to exactly eight characters (cut, or padded with spaces), and the
        // low byte of each character goes into w, overwriting all of it. The two little-endian
        // halves are then XORed with id. For example, "abc" becomes "abc" plus five spaces, so v2
        // is 0x20202020 and the key is v1 ^ 0x20202020 ^ id. A null pass throws on pass.Length.
        if (pass.Length > 8) pass = pass.Substring(0, 8);
        else if (pass.Length < 8) pass = pass.PadRight(8, ' ');
        
        for (int i = 0; i < pass.Length; i++)
        {
            w[i] = (byte)pass[i];
        }

        UInt32 v1 = ExtensionBuffer.GetByte32Ex(w, 0, Endianess.Little);
        UInt32 v2 = ExtensionBuffer.GetByte32Ex(w, 4, Endianess.Little);

        return v1 ^ v2 ^ id;
    }

    // Для работы с USB- , RS- и IrDa-портами применяется ключ 'k3',
    // который сервер сам вычисляет и передает клиенту в подпакете ответа.
    // Формат подпакета ответа при аутентификации выглядит следующим образом:
    // <4 байта ключа 'k3'> | <4 байта случайного числа>
    public static UInt32 GetKey3()
    {
        // Gives a new random value on each call; SendAuthReq stores it as m_Key and sends it to
        // the peer inside the AUTH request.
        return Rand.Get();
    }

    // извлечение ключа из данных пакета
    public static UInt32 ExtractKey(MsrvPacket packet)
    {
        // Reads the first four data bytes as a little-endian key, the layout SendAuthReq writes;
        // the random buffer only serves as the four-byte target.
        byte[] wtmp = Rand.GetBuffer(4);
        Mem.Copy(wtmp, packet.Data, 4);
        return ExtensionBuffer.GetByte32Ex(wtmp, 0, Endianess.Little);
    }

    /// <summary>
    /// Validates and unpacks one frame without its signature. Layout: bytes 0-1 total length, 2
    /// version, 3 type, 4-11 destination and source ids, 12-13 header CRC, 14-15 normaliser, 16
    /// subpacket, then the data, then a 2-byte body CRC; 19 bytes is the size with no data. The
    /// outer layer (MSRV_KEY_1) is removed first, then the inner layer (key), the reverse of
    /// PreparePacket.
    /// </summary>
    public static MsrvError CheckPacket(byte[] buffer, UInt32 key, ref MsrvPacket packet)
    {
        if ((buffer == null) || (buffer.Length < 2)) return MsrvError.ErrorLen;

        // The length field counts the whole frame, itself included, so a 23-byte buffer must start
        // with 23.
        int len = ExtensionBuffer.GetByte16Ex(buffer, 0, Endianess.Little);
        if ((buffer.Length != len) || (buffer.Length < 19)) return MsrvError.ErrorLen;

        // Version and type sit outside both encoded layers, so they are set even when a later
        // check fails; OnReceive relies on packet.Ver after a failed first attempt.
        packet.Ver = (MsrvVersion)buffer[2];
        packet.Typ = (MsrvTyp)buffer[3];

        // decode 0
        buffer = Decode(buffer, 4, buffer.Length - 4, MSRV_KEY_1);
        // A header CRC failure returns before the session key is tried, so the result is the same
        // whatever key was passed.
        if (!Crc16.Check(buffer, 4, 8, false)) return MsrvError.CrcHeader;

        packet.DestId = ExtensionBuffer.GetByte32Ex(buffer, 4, Endianess.Little);     // DEST ADR
        packet.SourceId = ExtensionBuffer.GetByte32Ex(buffer, 8, Endianess.Little);   // SRC RDR

        // decode 1
        buffer = Decode(buffer, MSRV_HLEN, buffer.Length - MSRV_HLEN, key);
        // The body CRC span is buffer.Length - 16 bytes from offset 14, covering normaliser,
        // subpacket and data; for a 23-byte frame that is 7 bytes, with the CRC in bytes 21-22.
        if (!Crc16.Check(buffer, MSRV_HLEN, buffer.Length - 16, false)) return MsrvError.CrcBody;

        packet.Sp = (MsrvSubpacket)buffer[16];
        // Data runs from byte 17 up to the trailing CRC, which gives length 0 for a 19-byte frame.
        packet.Data = Mem.Clone(buffer, 17, buffer.Length - 19);

        return MsrvError.Ok;
    }

    /// <summary>
    /// An empty sign returns the same buffer. Otherwise the low byte of each character is written
    /// in front of the frame bytes, so a 23-byte frame with "MSRV" becomes 27 bytes.
    /// </summary>
    public static byte[] AddSign(string sign, byte[] buffer)
    {
        if (sign != string.Empty)
        {
            int size = buffer.Length + sign.Length;

            byte[] packet = new byte[size];
            for (int i = 0; i < sign.Length; i++)
            {
                packet[i] = (byte)sign[i];
            }

            Array.Copy(buffer, 0, packet, sign.Length, buffer.Length);
            return packet;
        }
        return buffer;
    }

    /// <summary>
    /// Builds a frame of blen + 19 bytes in the layout CheckPacket reads, then encodes it twice.
    /// First comes the inner layer with key from byte 14 over blen + 5 bytes, then the outer layer
    /// with MSRV_KEY_1 from byte 4. For 4 data bytes the frame is 23 bytes, the inner layer covers
    /// bytes 14-22 and the outer layer bytes 4-22.
    /// </summary>
    public static byte[] PreparePacket(MsrvVersion version, MsrvTyp typ, UInt32 destId, UInt32 sourceId, UInt32 key, MsrvSubpacket sp, byte[] buffer)
    {
        byte[] packet;
        int blen;

        if (buffer != null)
        {
            blen = buffer.Length;
            packet = new byte[buffer.Length + MSRV_HLEN + 5];
        }
        else
        {
            blen = 0;
            packet = new byte[19];                  // заголовок + адрес +  2(CRC 'c1') + 2(нормировщик №1) + 3 (подпакет)
        }

        // The cast keeps only the low 16 bits, so the frame must fit a UInt16; PutBuf also rejects
        // frames above MSRV_BUF_SIZE on receipt.
        Mem.PutByte16(packet, 0, (UInt16)(blen + MSRV_HLEN + 5), Endianess.Little);      // общий размер пакета

        Mem.PutByte8(packet, 2, (byte)version);
        Mem.PutByte8(packet, 3, (byte)typ);                 // заголовок

        // encode 0 destId, sourceId
        Mem.PutByte32(packet, 4, destId, Endianess.Little);     // DEST ADR
        Mem.PutByte32(packet, 8, sourceId, Endianess.Little);   // SRC RDR
        // The header CRC covers only the two ids (bytes 4-11), so CheckPacket can check it after
        // removing just the outer layer.
        Mem.PutByte16(packet, MSRV_HLEN - 2, Crc16.Get(packet, 4, 8), Endianess.Little);         // CRC

        // normalization   
        Mem.PutByte16(packet, MSRV_HLEN, (UInt16)Rand.Get(), Endianess.Little);    // NORM / 2=C1 (всегда минимум 1 нормировщик)

        // encode 1 key
        Mem.PutByte8(packet, MSRV_HLEN + 2, (byte)sp);      // подпакет
        Mem.Copy(packet, MSRV_HLEN + 3, buffer);          // данные

        // Covers the normaliser, the subpacket byte and the data (blen + 3 bytes); the two bytes
        // after that span are the body CRC that CheckPacket checks over the same span.
        Crc16.Check(packet, MSRV_HLEN, blen + 3, true);         // CRC

        // The inner layer is applied before the outer one because CheckPacket strips the outer
        // layer first.
        packet = Encode(packet, MSRV_HLEN, blen + 5, key);
        packet = Encode(packet, 4, blen + 5 + MSRV_HLEN - 4, MSRV_KEY_1);

        return packet;
    }

    #endregion

    #region Send/Receive

    /// <summary>
    /// A client starts the handshake at once, sending an AUTH request with three tries. A server
    /// only arms m_hTimer and waits, with one try, for the peer's AUTH request, which OnReceive
    /// handles. In both cases Opened is set later, from OnReceive.
    /// </summary>
    protected override bool DoOpen()
    {
        if (!m_Server)
        {
            m_SubTask = MsrvAsyncTask.Auth;
            m_Try = MSRV_MAX_TRY_AUTH;

            SendAuthReq();
        }
        else
        {
            m_hTimer.Start(5000 * 1000);

            m_SubTask = MsrvAsyncTask.Wait;
            m_Try = 1;
        }

        return false;
    }

    protected override bool DoClose()
    {
        // Clearing the step makes OnReceive ignore handshake acknowledgements that arrive late.
        m_SubTask = MsrvAsyncTask.None;

        return true;
    }

    protected override void DoPoll()
    {
        switch (Task)
        {
            case EProtoTask.Opening:
                // While the timer runs, the answer may still arrive.
                if (m_hTimer.IsRun) return;

                TraceWarn("Нет ответа");

                // m_Try drops before each resend, and the step fails when it reaches zero, so N
                // tries give N transmissions. With MSRV_MAX_TRY_AUTH = 3, the AUTH request goes
                // out once from DoOpen and twice from here, and the third timeout closes with
                // Timeout. A server's single Wait try closes on the first expiry.
                if (m_Try > 0)
                {
                    m_Try--;
                    if (m_Try == 0)
                    {
                        TraceWarn("Попытки закончились");

                        SetState(EProtoState.Closed, EProtoResult.Timeout);
                        m_SubTask = MsrvAsyncTask.None;
                        break;
                    }
                }

                // Wait and None have no case here, so a waiting server resends nothing. Each
                // resend goes through SendPacket as a request, which restarts m_hTimer.
                switch (m_SubTask)
                {
                    case MsrvAsyncTask.Auth:
                        SendAuthReq();
                        break;
                    case MsrvAsyncTask.Sync:
                        SendSyncReq();
                        break;
                    case MsrvAsyncTask.Config:
                        SendCfgReq();
                        break;
                }
                break;

            case EProtoTask.Sending:
                // For a Sending task, one missing answer ends the task with Timeout and raises a
                // send error, without any retry.
                if (m_hTimer.IsRun) return;

                TraceWarn("Ошибка передачи. Нет ответа");
                SetTask(EProtoTask.None, EProtoResult.Timeout);
                RaiseEventError(EProtoError.Send);
                break;
        }
    }

    #region Parser
    /// <summary>
    /// Accepts chunks of any size and rebuilds frames across calls. Each byte is stored first.
    /// Stages 0-3 match the four signature bytes (the ASCII codes of "MSRV", as AddSign writes),
    /// stage 4 reads the 16-bit length, and stage 5 waits until that many bytes are stored. The
    /// complete frame, without its signature, goes to OnReceive.
    /// </summary>
    public override void PutBuf(byte[] buf)
    {
        int count = buf.Length;
        // Restarted on every non-empty chunk, so only a gap longer than m_TimeOutParser between
        // chunks resets a half-read frame.
        if (count > 0) m_hTimerParser.Start(m_TimeOutParser);

        for (int i = 0; i < count; i++)
        {
            byte charIn = buf[i];
            m_BufIn[m_Count++] = charIn;
            switch (m_ParserStage)
            {
                case 0:
                    if (charIn == 77) m_ParserStage = 1;     // TestSign
                    else m_Count = 0;
                    break;
                case 1:
                    if (charIn == 83) m_ParserStage = 2;
                    else { m_ParserStage = 0; m_Count = 0; }
                    break;
                case 2:
                    if (charIn == 82) m_ParserStage = 3;
                    else { m_ParserStage = 0; m_Count = 0; }
                    break;
                case 3:
                    // Matching the last signature byte resets m_Count, which drops the signature
                    // so the stored frame starts at its length field, as CheckPacket expects.
                    if (charIn == 86) { m_ParserStage = 4; m_Count = 0; }
                    else { m_ParserStage = 0; m_Count = 0; }
                    break;
                case 4:
                    // Waits for both length bytes. A length below the 19-byte minimum frame or
                    // above the buffer size is treated as noise, and the search starts again.
                    if (m_Count > 1)
                    {
                        m_Expect = ExtensionBuffer.GetByte16Ex(m_BufIn, 0, Endianess.Little);
                        if ((m_Expect < 19) || (m_Expect > MSRV_BUF_SIZE))
                        {
                            m_hTimerParser.Stop();
                            m_ParserStage = 0;
                            m_Count = 0;
                            m_Expect = 0;
                            break;
                        }
                        m_ParserStage = 5;
                    }
                    break;
                case 5:
                    // After delivery, stage and count are reset, so any bytes after the frame in
                    // the same chunk start a new signature search.
                    if (m_Count >= m_Expect)
                    {
                        m_hTimerParser.Stop();
                        byte[] packet = Mem.Clone(m_BufIn, 0, m_Expect);

                        OnReceive(packet);

                        m_ParserStage = 0;
                        m_Count = 0;
                    }
                    break;
            }
            // Keeps m_Count within m_BufIn. Since m_Expect never exceeds MSRV_BUF_SIZE, a frame of
            // exactly that size is delivered before this check resets the count.
            if (m_Count >= MSRV_BUF_SIZE)
            {
                m_ParserStage = 0;
                m_Count = 0;
                m_Expect = 0;
            }
        }
    }
    #endregion

    /// <summary>
    /// Marks this end as server and enters Listen, a state in which OnReceive accepts an incoming
    /// AUTH request.
    /// </summary>
    public void Listen()
    {
        m_Server = true;

        SetState(EProtoState.Listen, EProtoResult.Ok);
    }

    /// <summary>
    /// Logs one line of the form direction SUBPACKET_TYPE (details); an unknown type or subpacket
    /// sends the line to TraceWarn instead of TraceInfo.
    /// </summary>
    private void TracePacket(bool output, MsrvTyp typ, MsrvSubpacket sp, byte[] data)
    {
        string sks;
        string tks;
        string com;
        string tail = string.Empty;

        bool isuse = false;

        if (output) com = "Передан"; else com = "Принят";

        switch (typ)
        {
            case MsrvTyp.Req:
                tks = "REQ";
                break;
            case MsrvTyp.Ack:
                tks = "ACK";
                break;
            case MsrvTyp.Async:
                tks = "ASYNC";
                break;
            default:
                tks = $"TYP={(byte)typ}";
                isuse = true;
                break;
        }

        switch (sp)
        {
            case MsrvSubpacket.Test:
                sks = "TEST";
                break;
            case MsrvSubpacket.Auth:
                sks = "AUTH";
                break;
            case MsrvSubpacket.Config:
                sks = "CFG";
                break;
            case MsrvSubpacket.Diag:
                sks = "DIAG";
                break;
            case MsrvSubpacket.Service:
                sks = "SERVICE";
                break;
            case MsrvSubpacket.Record:
                sks = "RECORD";
                break;
            case MsrvSubpacket.Gps:
                sks = "GPS";
                break;
            case MsrvSubpacket.Event:
                sks = "EVENT";
                break;
            case MsrvSubpacket.Command:
                sks = "CMD";
                break;
            case MsrvSubpacket.Mftp:
                sks = "MFTP";
                break;
            case MsrvSubpacket.Info:
                sks = "INFO";
                break;
            case MsrvSubpacket.Sync:
                sks = "SYNC";
                break;
            case MsrvSubpacket.Rmi:
                sks = "RMI";
                break;
            case MsrvSubpacket.PostgreSql:
                sks = "POSTGRE";
                break;
            case MsrvSubpacket.Close:
                sks = "CLOSE";
                break;
            default:
                sks = $"SP={(byte)sp}";
                isuse = true;
                break;
        }

        // Details are decoded only for the payload layouts that this class's Send helpers build,
        // such as the 4-byte packed time of SendSyncReq and SendSyncAck.
        switch (sp)
        {
            case MsrvSubpacket.Sync:
                if ((data != null) && (data.Length >= 4))
                {
                    tail = TimePacked.Extract(data, 0).ToDateTime().ToStringEx(TimeStampFormat.DateTime);
                }
                break;
            case MsrvSubpacket.Config:
                if (typ == MsrvTyp.Req)
                {
                    MsrvConfigIdClient id1 = MsrvConfigIdClient.Unknow;
                    MsrvConfigIdNetwork id2 = MsrvConfigIdNetwork.Unknow;

                    // Reads the (command, argument) byte pairs written by SendCfgReq: command 1
                    // carries the client id, command 2 the network id.
                    ByteList list = new ByteList(data);
                    while (list.Offset < list.Count)
                    {
                        byte cmd = list.GetByte8();
                        byte arg1 = list.GetByte8();

                        if (cmd == 1)
                        {
                            id1 = (MsrvConfigIdClient)arg1;
                            tail += "Client=" + id1.ToString();
                        }
                        else if (cmd == 2)
                        {
                            id2 = (MsrvConfigIdNetwork)arg1;
                            tail += ", Network=" + id2.ToString();
                        }
                    }
                }
                break;
            case MsrvSubpacket.Test:
                if ((typ == MsrvTyp.Req) && (data != null) && (data.Length >= 3))
                {
                    // Reverses the packing in SendTestReq: modem=2, net=5 are sent as 0x25 and
                    // shown one-based as modem 3, network 6.
                    int modem = data[1] >> 4;
                    int net = data[1] & 0x0F;
                    int level = data[2];
                    tail = $"Модем={modem + 1}, Сеть={net + 1}, Уровень={level}";
                }
                break;
            case MsrvSubpacket.Command:
                if ((data != null) && (data.Length >= 2))
                {
                    // Same byte order as SendCommandReq builds: address, command code, and in an
                    // ACK a result byte.
                    int ig = data[0];
                    MsrvCommandCode cmd = (MsrvCommandCode)data[1];
                    tail = $"Адрес: {ig}, Команда: {cmd}";
                    if ((typ == MsrvTyp.Ack) && (data.Length >= 3))
                    {
                        MsrvCommandResult result = (MsrvCommandResult)data[2];
                        tail += ", Результат: " + result.ToString();
                    }
                }
                break;
        }
        string s = $"{com} {sks}_{tks}";
        if (tail.IsValid())
        {
            s += $" ({tail})";
        }
        if (isuse)
        {
            TraceWarn(s);
            return;
        }
        TraceInfo(s);
    }

    /// <summary>
    /// Tries the session key first. If that fails, the frame is checked again with the AUTH key
    /// from GetKey2, using id 0 for Ver_11 and m_LocalId otherwise, and only an AUTH subpacket is
    /// accepted that way. Requests are answered per subpacket, acknowledgements drive the
    /// handshake, and any other ACK completes a pending Sending task.
    /// </summary>
    private void OnReceive(byte[] buf)
    {
        MsrvPacket packet = new MsrvPacket();

        // проверка - зашифрован ли пакет ключом m_Key
        UInt32 key;

        if (CheckPacket(buf, m_Key, ref packet) != MsrvError.Ok)
        {
            // проверка - зашифрован ли пакет ключом ключом аутентификации.
            if (packet.Ver == MsrvVersion.Ver_11)
            {
                key = GetKey2(m_Pass, 0);
            }
            else
            {
                key = GetKey2(m_Pass, m_LocalId);
            }

            if ((CheckPacket(buf, key, ref packet) != MsrvError.Ok) || (packet.Sp != MsrvSubpacket.Auth)) return;
        }

        TracePacket(false, packet.Typ, packet.Sp, packet.Data);

        switch (packet.Typ)
        {
            case MsrvTyp.Req:
            case MsrvTyp.Async:
                switch (packet.Sp)
                {
                    case MsrvSubpacket.Test:
                        if (State == EProtoState.Opened) SendTestAck();
                        break;

                    case MsrvSubpacket.Auth:
                        if ((State == EProtoState.Opened) || (State == EProtoState.Listen) || (Task == EProtoTask.Opening))
                        {
                            // m_Key must change before SendAuthAck, so the acknowledgement is
                            // already encrypted with the key the peer just sent.
                            m_Key = ExtractKey(packet);
                            SendAuthAck();
                            SetState(EProtoState.Opened, EProtoResult.Ok);
                            m_SubTask = MsrvAsyncTask.None;
                            return;
                        }
                        break;

                    case MsrvSubpacket.Config:
                        if (State == EProtoState.Opened) SendCfgAck();
                        break;

                    case MsrvSubpacket.Sync:
                        if (State == EProtoState.Opened) SendSyncAck();
                        break;

                    default:
                        // прустой пакет
                        if (State == EProtoState.Opened)
                        {
                            packet.Sender = this; RaiseEventPacket(packet);
                        }
                        break;
                }
                break;

            case MsrvTyp.Ack:
                switch (packet.Sp)
                {
                    case MsrvSubpacket.Auth:
                        if (m_SubTask != MsrvAsyncTask.Auth) return;
                        // Отдельный шаг (не Open): следующий запрос не передается
                        if (Task != EProtoTask.Opening) { m_SubTask = MsrvAsyncTask.None; return; }
                        
                        // AUTH is done; the next step is SYNC with MSRV_MAX_TRY_SYNC tries.
                        // SendSyncReq already starts m_hTimer through SendPacket, and the explicit
                        // Start restarts it with m_TimeOut.
                        SendSyncReq();
                        m_hTimer.Start(m_TimeOut);
                        m_SubTask = MsrvAsyncTask.Sync;
                        m_Try = MSRV_MAX_TRY_SYNC;
                        return;

                    case MsrvSubpacket.Sync:
                        if (m_SubTask != MsrvAsyncTask.Sync) return;
                        if (Task != EProtoTask.Opening) { m_SubTask = MsrvAsyncTask.None; return; }
                        
                        // SYNC is done; the next step is CONFIG, and its single try means one
                        // timeout ends the open.
                        SendCfgReq();
                        m_hTimer.Start(m_TimeOut);
                        m_SubTask = MsrvAsyncTask.Config;
                        m_Try = MSRV_MAX_TRY_CFG;
                        return;

                    case MsrvSubpacket.Config:
                        if (m_SubTask != MsrvAsyncTask.Config) return;
                        // Final step of the client handshake.
                        SetState(EProtoState.Opened, EProtoResult.Ok);
                        m_SubTask = MsrvAsyncTask.None;
                        return;
                }
                // Reached for ACKs other than AUTH, SYNC and CONFIG, such as the TEST, RECORD or
                // SERVICE answers to SendTest, SendRecord or SendService.
                if (Task == EProtoTask.Sending)
                {
                    SetTask(EProtoTask.None, EProtoResult.Ok);
                    RaiseEventSend();
                }
                break;
        }
    }

    #region Send
    /// <summary>
    /// Traces the plain payload, builds and encodes the frame, prepends the signature and hands the
    /// bytes out through RaiseEventWrite. Only requests arm m_hTimer, since acknowledgements expect
    /// no answer. The return value is always true.
    /// </summary>
    public bool SendPacket(MsrvVersion version, MsrvTyp typ, UInt32 destId, UInt32 sourceId, UInt32 key, MsrvSubpacket sp, byte[] buffer)
    {
        TracePacket(true, typ, sp, buffer);

        buffer = PreparePacket(version, typ, destId, sourceId, key, sp, buffer);
        buffer = AddSign(MSRV_SIGN, buffer);
        RaiseEventWrite(buffer);

        if (typ == MsrvTyp.Req)
        {
            m_hTimer.Start(m_TimeOut);
        }
        return true;
    }

    /// <summary>
    /// Takes version and ids from the current fields, with m_RemoteId as destination and m_LocalId
    /// as source.
    /// </summary>
    public bool SendPacket(MsrvTyp typ, UInt32 key, MsrvSubpacket sp, byte[] data)
    {
        return SendPacket(m_Ver, typ, m_RemoteId, m_LocalId, key, sp, data);
    }

    public bool SendPacket(MsrvTyp typ, MsrvSubpacket sp, byte[] data)
    {
        // Uses the session key m_Key for the inner layer.
        return SendPacket(typ, m_Key, sp, data);
    }

    /// <summary>
    /// Encrypts with the key derived from the password and carries a new random session key (4
    /// bytes, little-endian) as data. Ver_11 uses id 0 on both ends; otherwise a server uses
    /// m_RemoteId and a client uses m_LocalId.
    /// </summary>
    public bool SendAuthReq()
    {
        byte[] buf;

        UInt32 key;

        if (IsServer)
        {
            // При аутентификации по COM-порту мы передаем также 4 байта случайного числа в подпакете и эти же 4 байта записываем
            // в ответ на серверную сторону. Далее в обработчике поступления пакета ACK/AUTH для этого интерфейса сервер выделяет из пришедших данных
            // 4 байта соответствующие случайному числу и формирует из него новый ключ 'k3', который затем и применяет при передаче последующих пакетов.
            if (m_Ver == MsrvVersion.Ver_11)
            {
                key = GetKey2(m_Pass, 0);
            }
            else
            {
                key = GetKey2(m_Pass, m_RemoteId);
            }
        }
        else
        {
            if (m_Ver == MsrvVersion.Ver_11)
            {
                key = GetKey2(m_Pass, 0);
            }
            else
            {
                key = GetKey2(m_Pass, m_LocalId);
            }
        }

        // m_Key is replaced before sending, so the peer's ACK, encrypted with this value, passes
        // the first check in OnReceive.
        m_Key = GetKey3();

        buf = ExtensionInteger.ToBufferEx(m_Key, Endianess.Little);
        return SendPacket(MsrvTyp.Req, key, MsrvSubpacket.Auth, buf);
    }

    public void SendAuthAck()
    {
        byte[] key3 = new byte[4];
        // Acknowledges with four random bytes as data, encrypted with the m_Key that OnReceive has
        // just extracted.
        Mem.PutByte32(key3, 0, Rand.Get(), Endianess.Little);
        SendPacket(MsrvTyp.Ack, m_Key, MsrvSubpacket.Auth, key3);
    }

    /// <summary>
    /// Sends the current time as a 4-byte packed value; SendSyncAck answers with its own current
    /// time in the same form.
    /// </summary>
    public void SendSyncReq()
    {
        TimePacked now = TimePacked.Now();

        byte[] buf = new byte[4];
        Mem.PutByte32(buf, 0, now.Data32, Endianess.Little);
        SendPacket(MsrvTyp.Req, m_Key, MsrvSubpacket.Sync, buf);
    }

    public void SendSyncAck()
    {
        TimePacked now = TimePacked.Now();

        byte[] buf = new byte[4];
        Mem.PutByte32(buf, 0, now.Data32, Endianess.Little);
        SendPacket(MsrvTyp.Ack, m_Key, MsrvSubpacket.Sync, buf);
    }

    /// <summary>
    /// The payload is (command, argument) byte pairs. Pair 1 with the client id is always sent, and
    /// pair 2 with the network id only when it is not Unknow, which gives 2 or 4 bytes.
    /// </summary>
    public void SendCfgReq()
    {
        ByteList list = new ByteList();

        list.AddByte8(1);
        list.AddByte8((byte)_configClient);

        if (_configNetwork != MsrvConfigIdNetwork.Unknow)
        {
            list.AddByte8(2);
            list.AddByte8((byte)_configNetwork);
        }

        byte[] buffer = list.ToBuffer();

        SendPacket(MsrvTyp.Req, m_Key, MsrvSubpacket.Config, buffer);
    }

    public void SendCfgAck()
    {
        SendPacket(MsrvTyp.Ack, m_Key, MsrvSubpacket.Config, null);
    }

    /// <summary>
    /// modem = -1 sends a TEST request with no data. Otherwise three bytes are sent, with modem in
    /// the high nibble and net in the low nibble of byte 1; modem is shifted without a mask, so
    /// only 0-15 stays within its nibble.
    /// </summary>
    public void SendTestReq(int modem, int net, int level)
    {
        byte[] buf = null;

        if (modem != -1)
        {
            buf = new byte[3];
            buf[0] = 0x12;
            buf[1] = (byte)((modem << 4) | (net & 0x0F));
            buf[2] = (byte)level;
        }

        SendPacket(MsrvTyp.Req, m_Key, MsrvSubpacket.Test, buf);
    }

    public void SendTestAck()
    {
        SendPacket(MsrvTyp.Ack, m_Key, MsrvSubpacket.Test, null);
    }

    public void SendRecordReq(byte[] data)
    {
        SendPacket(MsrvTyp.Req, m_Key, MsrvSubpacket.Record, data);
    }

    public void SendRecordAck(byte[] data)
    {
        SendPacket(MsrvTyp.Ack, m_Key, MsrvSubpacket.Record, data);
    }

    #region Command
    /// <summary>
    /// The payload is address, command code, then data if any; null data gives a 2-byte payload.
    /// </summary>
    public void SendCommandReq(byte adr, byte cmd, byte[] data)
    {
        byte[] buf = null;
        if (data != null)
        {
            buf = new byte[data.Length + 2];
            buf[0] = adr;
            buf[1] = cmd;
            Mem.Copy(buf, 2, data);
        }
        else
        {
            buf = new byte[2];
            buf[0] = adr;
            buf[1] = cmd;
        }
        SendPacket(MsrvTyp.Req, m_Key, MsrvSubpacket.Command, buf);
    }

    public void SendCommandAck(byte[] data)
    {
        SendPacket(MsrvTyp.Ack, m_Key, MsrvSubpacket.Command, data);
    }
    #endregion

    #region Mftp
    public void SendMftpReq(byte[] data)
    {
        SendPacket(MsrvTyp.Req, m_Key, MsrvSubpacket.Mftp, data);
    }

    public void SendMftpAck(byte[] data)
    {
        SendPacket(MsrvTyp.Ack, m_Key, MsrvSubpacket.Mftp, data);
    }
    #endregion

    #region Service
    /// <summary>
    /// Fixed 32-byte payload: packed time at bytes 0-3, channel at byte 5, info at bytes 6-9, and
    /// zero elsewhere.
    /// </summary>
    public void SendServiceReq(TimePacked time, int ch, UInt32 info)
    {
        byte[] buf = new byte[32];
        ExtensionBuffer.SetByte32Ex(buf, 0, time.Data32, Endianess.Little);
        buf[5] = (byte)ch;
        ExtensionBuffer.SetByte32Ex(buf, 6, info, Endianess.Little);
        SendPacket(MsrvTyp.Req, m_Key, MsrvSubpacket.Service, buf);
    }
    #endregion

    #endregion

    /// <summary>
    /// Each public send entry point sets the Sending task first, so the next non-handshake ACK or a
    /// DoPoll timeout ends it.
    /// </summary>
    public void SendTest(int modem, int net, int level)
    {
        SetTask(EProtoTask.Sending, EProtoResult.Ok);
        SendTestReq(modem, net, level);
    }

    /// <summary>
    /// Sends a TEST request with no data, through the modem = -1 case.
    /// </summary>
    public void SendTest()
    {
        SendTest(-1, -1, -1);
    }

    public void SendService(TimePacked time, int ch, UInt32 info)
    {
        SetTask(EProtoTask.Sending, EProtoResult.Ok);
        SendServiceReq(time, ch, info);
    }

    public void SendRecord(byte[] buf)
    {
        SetTask(EProtoTask.Sending, EProtoResult.Ok);
        SendRecordReq(buf);
    }
    #endregion
    #endregion
    #endregion
}
}
