/*
 * Parses a battery status reply into typed properties at fixed offsets: byte 2 is the level, byte
 * 3 the charging status, bytes 4 to 5 and 6 to 7 the temperature and voltage as little-endian
 * 16-bit values, and bytes 8 and 9 the gauge and charger chip types. The buffer needs at least 10
 * bytes, or the constructor throws IndexOutOfRangeException.
 */
namespace ValriRex.Devices.Universals.Models
{
    /// <summary>
    /// 电池信息， 指令：AAH + 00H + 01H + 02H
    /// </summary>
    public sealed class BatteryInfoPayload
    {
        /// <summary>
        /// 电池电量，不保证低于1%的精度，默认为10%
        /// </summary>
        public byte BatteryLevel { get; private set; }

        /// <summary>
        /// 充电状态
        /// </summary>
        public ChargingStatus ChargingStatus { get; private set; }

        /// <summary>
        /// 电池温度单位摄氏度，保留小数点后两位
        /// </summary>
        public int Temperature { get; private set; }

        /// <summary>
        /// 电池电压单位mV
        /// </summary>
        public int Votage { get; private set; }

        /// <summary>
        /// 计量芯片型号指令：AAH + 00H + 01H + 02H
        /// </summary>
        public GaugeIC GaugeICType { get; private set; }

        /// <summary>
        /// 充电芯片型号
        /// </summary>
        public ChargerIC ChargerICType { get; private set; }


        /// <summary>
        /// Members number from 0 in declared order, so reordering them changes how byte 8 is read.
        /// </summary>
        public enum GaugeIC
        {
            RichTek = 0,
            Cellwise,
            OnSemiEPW,
            OnSemiAEC,
            TiGauge,
            Maxim
        }
        public enum ChargerIC
        {
            TI = 0,
            ETA
        }
        public BatteryInfoPayload(byte[] buffers)
        {
            Build(buffers);
        }
        private void Build(byte[] buffers)
        {
            BatteryLevel = buffers[2];
            ChargingStatus = ConvertChargingStatus(buffers[3]);
            Temperature = buffers[4] | (buffers[5] << 8);
            // Low byte first: bytes 0x10 then 0x0E give 0x0E10 = 3600.
            Votage = buffers[6] | (buffers[7] << 8);
            // Enum casts are not range-checked, so an unknown byte becomes an unnamed enum value.
            GaugeICType = (GaugeIC)buffers[8];
            ChargerICType = (ChargerIC)buffers[9];

        }
        public static ChargingStatus ConvertChargingStatus(byte byteData)
        {
            switch (byteData)
            {
                case 0x00:
                    return ChargingStatus.NoCharging;
                case 0x01:
                    return ChargingStatus.WireCharging;
                case 0x02:
                    return ChargingStatus.FullCharged;
                case 0x03:
                // 0x03 and any unknown byte both map to ChargeError.
                default:
                    return ChargingStatus.ChargeError;
            }
        }
    }
}
