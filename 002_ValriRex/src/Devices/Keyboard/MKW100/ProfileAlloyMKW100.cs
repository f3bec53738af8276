/*
 * Converts one keyboard profile between its 64-byte device layout and typed properties: ProfileID
 * at byte 0, game mode at 4, a bit field of disabled key combinations at 8 and brightness at 12.
 * LoadBuffer decodes and ToBytes encodes into a fresh zeroed array. Clone copies another profile
 * by encoding it and decoding the result, so only these fields carry over.
 */
namespace ValriRex.Devices.Keyboard.MKW100
{
    /// <summary>
    /// 键盘配置文件信息数据模型
    /// </summary>
    public class ProfileAlloyMKW100
    {
        /// <summary>
        /// 在键盘偏移量为 0 的位置保存配置文件编号
        /// 配置文件编号
        /// </summary>
        public byte ProfileID { get; set; }

        /// <summary>
        /// 在键盘偏移量为 4 的位置保存游戏模式开关状态（0标准，1游戏）
        /// 游戏模式开关
        /// </summary>
        public bool GameMode { get; set; }

        /// <summary>
        /// 在键盘偏移量为 8 的位置保存禁用组合键设置寄存器（bit0=Alt+Tab，bit1=Alt+F4，
        /// bit2=Shift+Tab，bit3=Ctrl+Esc）
        /// 禁用Alt+Tab组合键开关
        /// </summary>
        public bool DisableAltTab { get; set; }

        /// <summary>
        /// 禁用Alt+F4组合键开关
        /// </summary>
        public bool DisableAltF4 { get; set; }

        /// <summary>
        /// 禁用Shift+Tab组合键开关
        /// </summary>
        public bool DisableShiftTab { get; set; }

        /// <summary>
        /// 禁用Ctrl+Esc组合键开关
        /// </summary>
        public bool DisableCtrlEsc { get; set; }

        /// <summary>
        /// 在键盘偏移量为 12 的位置保存“亮度”（取值范围 0-255）
        /// 字符转换0~100 整数
        /// </summary>
        public byte Brightness { get; set; }

        /// <summary>
        /// 转换键盘数据缓冲区里的配置信息
        /// </summary>
        /// <param name="buffer">键盘数据缓冲区（为索引0~63范围键盘配置信息）</param>
        public void LoadBuffer(byte[] buffer)
        {
            // The buffer needs at least 13 bytes. Bytes other than 0, 4, 8 and 12 are ignored.
            this.ProfileID = buffer[0];
            // Only the value 1 means game mode. Zero, 2 or any other value reads as standard.
            this.GameMode = buffer[4] == 1;
            // Flags are cleared first, so a bit that is absent from this buffer does not keep a
            // value from an earlier load.
            this.DisableAltTab = false;
            this.DisableAltF4 = false;
            this.DisableCtrlEsc = false;
            this.DisableShiftTab = false;
            // Each flag tests a single bit, and bits 4 to 7 are ignored. For example, 0x13 sets
            // only Alt+Tab and Alt+F4.
            if ((buffer[8] & 1) == 1)
            {
                this.DisableAltTab = true;
            }
            if ((buffer[8] & 2) == 2)
            {
                this.DisableAltF4 = true;
            }
            if ((buffer[8] & 4) == 4)
            {
                this.DisableShiftTab = true;
            }
            if ((buffer[8] & 8) == 8)
            {
                this.DisableCtrlEsc = true;
            }
            // Scales 0 to 255 down to 0 to 100 with truncation. 255 gives 100, while 128 gives
            // 50.19, which is stored as 50.
            this.Brightness = (byte)((double)(buffer[12] * 100.0) / 255.0);
        }

        /// <summary>
        /// 转换键盘数据缓冲区里信息（将键盘配置信息对象转为字节数组对象）
        /// </summary>
        /// <returns>返回 字符数组对象</returns>
        public byte[] ToBytes()
        {
            // Unwritten bytes stay zero, so anything LoadBuffer ignored is lost on a round trip
            // through ToBytes.
            byte[] buffer = new byte[64];
            buffer[0] = this.ProfileID;
            buffer[4] = (byte)((this.GameMode) ? 1 : 0);
            byte num = 0;
            if (this.DisableAltTab)
            {
                num |= 1;
            }
            if (this.DisableAltF4)
            {
                num |= 2;
            }
            if (this.DisableShiftTab)
            {
                num |= 4;
            }
            if (this.DisableCtrlEsc)
            {
                num |= 8;
            }
            buffer[8] = num;
            // Expects Brightness between 0 and 100. The scaling truncates, so 50 gives 127.5,
            // stored as 127.
            buffer[12] = (byte)((double)(this.Brightness * 255) / 100.0);
            return buffer;
        }

        /// <summary>
        /// 将传入的配置文件信息实例对象复制到当前实例对象
        /// </summary>
        /// <param name="profile">键盘配置文件信息数据模型实例对象</param>
        public void Clone(ProfileAlloyMKW100 profile)
        {
            // Brightness passes through both truncating scalings, so the copy can end up one step
            // below the source.
            this.LoadBuffer(profile.ToBytes());
        }

    }

}
