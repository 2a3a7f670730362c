/*
 * Holds the settings for a socket channel: up to four destination addresses sharing one port, the
 * range of port offsets tried on reconnect, the protocol password and serial, and a test period
 * that defaults to 25. IsEnable combines these into a single go/no-go check.
 */
using System;

namespace SharpLib
{
    public class ChannelSocketConfig
    {
        #region Private fields

        private const int DEST_IP_COUNT = 4;

        private const int TEST_PERIOD_DEFAULT = 25;

        private bool _enable;
        /// <summary>
        /// Largest port offset ChannelSocket adds to DestPort; offsets cycle from 0 through this
        /// value.
        /// </summary>
        private int _deltaPort;

        private ushort _destPort;

        private CoreIpAddr[] _destIp;

        private string _pass;

        private UInt32 _serial;

        private int _testPeriod;

        #endregion


        #region Public properties

        public bool Enable
        {
            get
            {
                return _enable;
            }
            set
            {
                _enable = value;
            }
        }

        public int Delta
        {
            get
            {
                return _deltaPort;
            }
            set
            {
                _deltaPort = value;
            }
        }

        public ushort DestPort
        {
            get
            {
                return _destPort;
            }
            set
            {
                _destPort = value;
            }
        }

        /// <summary>
        /// There is no setter: the array is created once with four entries, and callers change
        /// addresses through the entries themselves.
        /// </summary>
        public CoreIpAddr[] DestIp
        {
            get
            {
                return _destIp;
            }
        }

        public string Pass
        {
            get
            {
                return _pass;
            }
            set
            {
                _pass = value;
            }
        }

        public UInt32 Serial
        {
            get
            {
                return _serial;
            }
            set
            {
                _serial = value;
            }
        }

        public int TestPeriod
        {
            get
            {
                return _testPeriod;
            }
            set
            {
                _testPeriod = value;
            }
        }


        /// <summary>
        /// True only when the channel is enabled, the test period and port are nonzero, and at
        /// least one of the four addresses is nonzero.
        /// </summary>
        public bool IsEnable
        {
            get
            {
                if (Enable == false)
                {
                    return false;
                }

                if (TestPeriod == 0)
                {
                    return false;
                }

                if (_destPort == 0)
                {
                    return false;
                }

                for (int pos = 0; pos < DEST_IP_COUNT; pos++)
                {
                    if (_destIp[pos].Value != 0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        #endregion

        #region Constructors

        public ChannelSocketConfig()
        {
            _testPeriod = TEST_PERIOD_DEFAULT;
            _deltaPort = 0;
            _destPort = 0;
            _destIp = new CoreIpAddr[DEST_IP_COUNT];
            for (int pos = 0; pos < DEST_IP_COUNT; pos++)
            {
                _destIp[pos] = new CoreIpAddr();
            }
        }

        /// <summary>
        /// Positions 4 and above yield 0, which the channel treats as no address; a negative
        /// position throws IndexOutOfRangeException.
        /// </summary>
        public UInt32 GetIp(int pos)
        {
            UInt32 result = 0;

            if (pos < DEST_IP_COUNT)
            {
                result = _destIp[pos].Value;
            }

            return result;
        }

        /// <summary>
        /// All positions share one port, so pos is ignored.
        /// </summary>
        public ushort GetPort(int pos)
        {
            return _destPort;
        }

        #endregion
    }
}
