/*
 * Writes macros for the chosen profiles. It first emits a ResetMacroAssignmentCMD report with MCU
 * erase off, then a header (sub-ID 0x01) with the group count and layer. For each group, in order,
 * it emits a group report (sub-ID 0x02) followed straight away by that group's action packets
 * (sub-ID 0x03). Each action packet holds up to 15 actions of 4 bytes. Action packets are numbered
 * from 0 inside each group, so the device has to tie them to the group report just before them.
 */
using System.Collections.Generic;
using ValriRex.Devices.Universals.Commoms;
using ValriRex.Devices.Universals.Models;

namespace ValriRex.Devices.Universals.Commands
{
    internal class MacroAssignmentCMD : UniversalCMDBase
    {
        private readonly MacroPayload _payload;

        public MacroAssignmentCMD(MacroPayload payload)
        {
            _payload = payload;
        }

        public override List<byte[]> CreateBuffers()
        {
            var buffers = new List<byte[]>();

            // reset eeid & mcu
            var subCmd = new ResetMacroAssignmentCMD(_payload.ApplyProfiles, false);
            // The reset buffer comes first, so old macros are cleared before the new header
            // arrives.
            buffers.AddRange(subCmd.CreateBuffers());

            int profiles = UniversalCommon.ConvertToHigtLowByte(_payload.ApplyProfiles);
            byte[] buffer;

            buffer = new byte[64];
            buffer[0x00] = RequestReports.MacroAssignment.ToByte();
            buffer[0x01] = 0x01;
            buffer[0x02] = (byte)(profiles & 0xFF);
            buffer[0x03] = (byte)(profiles >> 8);
            // The group count is one byte, so more than 255 groups would not be represented.
            buffer[0x04] = (byte)_payload.AllMacroGroups.Count;
            buffer[0x05] = _payload.SwitchLayer;
            buffers.Add(buffer);

            for (byte j = 0; j < _payload.AllMacroGroups.Count; j++)
            {
                MacroGroup macroGroup = _payload.AllMacroGroups[j];
                // This is a ceiling division, so 31 actions give 2 + 1 = 3 packages. A group with
                // no actions gets 0 packages, and only its group report is sent.
                int actionpackageNumber = (macroGroup.AllMacroActions.Count / 15);
                if (macroGroup.AllMacroActions.Count % 15 != 0)
                {
                    actionpackageNumber++;
                }

                buffer = new byte[64];
                buffer[0x00] = RequestReports.MacroAssignment.ToByte();
                buffer[0x01] = 0x02;
                // Byte 2 is the group's position in the list, and GroupID in byte 5 is sent
                // separately.
                buffer[0x02] = j;
                buffer[0x03] = (byte)actionpackageNumber;
                buffer[0x04] = (byte)macroGroup.AllMacroActions.Count;
                buffer[0x05] = macroGroup.GroupID;
                buffer[0x06] = macroGroup.SourceKeyCode.GetSourceKeyByte();
                buffer[0x07] = (byte)macroGroup.PlayAction;
                buffer[0x08] = macroGroup.RepeatTimes;
                buffers.Add(buffer);

                for (byte count = 0; count < actionpackageNumber; count++)
                {
                    buffer = new byte[64];
                    buffer[0x00] = RequestReports.MacroAssignment.ToByte();
                    buffer[0x01] = 0x03;
                    buffer[0x02] = count;

                    int index1 = 4;
                    // Package n covers actions n × 15 to n × 15 + 14 at offsets 4–63, and a short
                    // final package leaves zeros.
                    int start = count * 15;
                    int end = start + 15;
                    for (int l = start; l < end; l++)
                    {
                        if (macroGroup.AllMacroActions.Count <= l)
                        {
                            break;
                        }

                        MacroAction temp = macroGroup.AllMacroActions[l];
                        // Each action is the destination key byte, a trigger byte derived from
                        // PressAction, and the delay written low byte first. Only bits 0–15 of
                        // DelayTime are sent.
                        buffer[index1] = temp.DestinationKeyCode.GetSourceKeyByte();
                        buffer[index1 + 1] = temp.DestinationKeyCode.GetTriggerActionByte(temp.PressAction);
                        buffer[index1 + 2] = (byte)(temp.DelayTime & 0xFF);
                        buffer[index1 + 3] = (byte)(temp.DelayTime >> 8);

                        index1 += 4;
                    }

                    buffers.Add(buffer);
                }
            }

            return buffers;
        }
    }
}
