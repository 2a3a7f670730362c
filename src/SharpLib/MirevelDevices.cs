using System;
using System.Collections.Generic;
using System.Linq;

namespace SharpLib
{
    /// <summary>
    /// Справочник типов приборов. Код - тип прибора в таблице device (1000 + тип).
    /// </summary>
    public static class MirevelDevices
    {
        private const int DEVICE_TYPE_OFFSET = 1000;

        private static readonly List<MirevelDeviceInfo> _devices =
            Enum.GetValues(typeof(MirevelDeviceTyp)).Cast<MirevelDeviceTyp>()
                .Select(typ => new MirevelDeviceInfo(DEVICE_TYPE_OFFSET + (int)typ, typ, typ.ToString()))
                .ToList();

        public static IEnumerable<MirevelDeviceInfo> Devices
        {
            get { return _devices; }
        }

        /// <summary>
        /// Элемент справочника (тот же экземпляр, что в Devices).
        /// </summary>
        public static MirevelDeviceInfo IndexOf(MirevelDeviceTyp typ)
        {
            return _devices.First(x => x.Typ == typ);
        }
    }
}
