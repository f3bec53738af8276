/*
 * Handles two parts of a microphone-model device over HID. CheckVersion reads 256 bytes through a
 * command-and-response exchange and takes a version string from after a byte marker.
 * UpdateCMediaCodecFirmware writes a 256-byte image one byte at a time. UpdateWBControllerFirmware
 * switches a controller into DFU mode if needed, then streams a binary image in 60-byte packets.
 * Fixed sleeps separate the report transfers. Progress and final states go to
 * SelviTecCenter.Center.Updater under Microphone_QuadcastS, and every failed DFU write goes
 * through FailDfuWrite.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;
using ValriRex.Common.Native;
using ValriRex.Devices;
using static ValriRex.Devices.SelviTecCenter;
using Sentry;

namespace ValriRex.Updaters
{
	public class QuadcastUpdater
	{
		/// <summary>
		/// ID fragments matched by FindHidDevice for the device that both CheckVersion and
		/// UpdateCMediaCodecFirmware open; only the first match is used.
		/// </summary>
		private static readonly string[] QUADCAST_CMEDIA_DEVICE_IDS = {
			"VID_0951&PID_171D&mi_03&col01",
			"VID_03F0&PID_0D8B&mi_03&col01",
		};
		private static readonly string[] QUADCAST_S_WB_CONTROLLER_DEVICE_IDS = {
			// Normal Mode.
			"HID#VID_03F0&PID_028C&MI_00",

			// Mute Mode. (This mode requires an additional reboot after firmware update complete)
			"HID#VID_03F0&PID_068C&MI_00",
		};
		private const string QUADCAST_S_WB_CONTROLLER_DFU_PATTERN = "vid_0951&pid_1774";

		/// ***************************************************************************
		/// <summary>
		///     Finds a sequence of bytes within the given data buffer.
		/// </summary>
		/// <param name="buffer">Data buffer.</param>
		/// <param name="pattern">Sequence of bytes to find.</param>
		/// <returns>The position of the sequence of bytes or (-1) if no sequence found.</returns>
		/// ***************************************************************************
		private int FindBytes(byte[] buffer, byte[] pattern)
		{
			// Tries the pattern at each start index in turn. It returns -1 as soon as fewer bytes
			// remain than the pattern holds, so an empty buffer or a pattern longer than the
			// buffer gives -1. Example: a 3-byte pattern in a 5-byte buffer is tried at 0, 1 and
			// 2, and i = 3 returns -1.
			for (int i = 0; i < buffer.Length; i++)
			{
				if (i + pattern.Length > buffer.Length)
				{
					return -1;
				}

				var isMatch = true;
				for (var j = 0; j < pattern.Length; j++)
				{
					if (pattern[j] == buffer[i + j])
					{
						continue;
					}

					isMatch = false;
					break;
				}

				if (isMatch)
				{
					return i;
				}
			}

			return -1;
		}

		public string CheckVersion()
		{
			List<string> devices = HidDevice.FindHidDevice(QUADCAST_CMEDIA_DEVICE_IDS);
			string version = string.Empty;
			// Error codes shared by both routines: 3 means not started or no device, 1 an invalid
			// device, 4 a bad image size, 5 a failed report transfer, 0 success, and 255 any other
			// exception. CheckVersion only records the code; its caller sees the returned string,
			// which stays empty on every failure.
			int errorCode = 3;

			try
			{
				if (devices.Count > 0)
				{
					using (var device = new HidDevice(devices[0], Win32API.GENERIC_READ | Win32API.GENERIC_WRITE, Win32API.FILE_SHARE_WRITE))
					{
						if (device.IsValid)
						{
							device.SetOutputReport(new byte[] { 1, 0x00, 0x00, 0x00, 0x00, 0x48, 0x01, 0x04 });

							byte[] firmware = new byte[256];
							byte[] resetCommand = { 1, 0x00, 0x00, 0x00, 0x00, 0xff, 0x01, 0x83 };
							byte[] readCommand = { 1, 0x00, 0x00, 0x00, 0x00, 0x80, 0x09, 0xa1, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
							byte[] flushCommand = { 1, 0x00, 0x00, 0x00, 0x00, 0x93, 0x03, 0x08, 0x82, 0x01 };
							byte[] applyCommand = { 1, 0x00, 0x00, 0x00, 0x00, 0x96, 0x01, 0x01 };
							byte[] checkCommand = { 1, 0x00, 0x00, 0x00, 0x00, 0xff, 0x01, 0x93 };
							byte[] response = new byte[16];

							// 32 rounds of 8 bytes cover offsets 0x00 to 0xF8 and fill the
							// 256-byte buffer. Each round sends four commands with 10 ms gaps,
							// then waits for two replies.
							for (int offset = 0x00; offset < 0x100; offset += 0x08)
							{
								/* Enable EEPROM */
								if (!device.SetOutputReport(resetCommand))
								{
									errorCode = 5;
									throw new Exception();
								}
								System.Threading.Thread.Sleep(10);

								/* Read operation */
								readCommand[8] = (byte)offset;
								// The round's offset goes into byte 8 of the read command before
								// it is sent.
								if (!device.SetOutputReport(readCommand))
								{
									errorCode = 5;
									throw new Exception();
								}
								System.Threading.Thread.Sleep(10);

								/* Apply*/
								if (!device.SetOutputReport(flushCommand))
								{
									errorCode = 5;
									throw new Exception();
								}
								System.Threading.Thread.Sleep(10);

								/* Apply */
								if (!device.SetOutputReport(applyCommand))
								{
									errorCode = 5;
									throw new Exception();
								}
								System.Threading.Thread.Sleep(10);

								/* Wait result */
								while (true)
								{
									// Input reports are polled with no retry limit until byte 5
									// equals 0x83. The 8 data bytes at positions 7 to 14 are
									// copied to firmware[offset], and a null report aborts with
									// code 5.
									Utils.ZeroBuffer(response);
									response = device.GetInputReport(1);
									if (response == null)
									{
										errorCode = 5;
										throw new Exception();
									}
									if (response[5] == 0x83)
									{
										Array.Copy(response, 7, firmware, offset, 8);
										break;
									}
									System.Threading.Thread.Sleep(10);
								}

								/* Write apply command */
								if (!device.SetOutputReport(checkCommand))
								{
									errorCode = 5;
									throw new Exception();
								}
								System.Threading.Thread.Sleep(10);
								/* Wait result */
								while (true)
								{
									Utils.ZeroBuffer(response);
									// Second wait, for byte 5 to equal 0x93, before the next
									// offset starts.
									response = device.GetInputReport(1);
									if (response == null)
									{
										errorCode = 5;
										throw new Exception();
									}
									if (response[5] == 0x93)
									{
										break;
									}
									System.Threading.Thread.Sleep(10);
								}
							}

							int index = FindBytes(firmware, new byte[] { 0x51, 0x75, 0x61, 0x64, 0x43, 0x61, 0x73, 0x74, 0x20, 0x53, 0x0a });
							if (index > -1)
							{
								version = string.Format("{0}.{1}.{2}.{3}", (char)firmware[index + 11], (char)firmware[index + 12], (char)firmware[index + 13], (char)firmware[index + 14]);
							}
							else
							{
								version = "0.0.0.0";
							}

							errorCode = 0;
						}
						else
						{
							errorCode = 1;
						}
					}
				}
			}
			catch (Exception)
			{
				if (errorCode == 3)
				{
					errorCode = 255;
				}
			}

			return version;
		}
		public bool UpdateCMediaCodecFirmware(string fwPath)
		{
			int errorCode = 3;
			List<string> devices = HidDevice.FindHidDevice(QUADCAST_CMEDIA_DEVICE_IDS);

			try
			{
				if (devices.Count > 0)
				{
					// The image must be exactly 256 bytes, one per offset; any other length sets
					// code 4 and ends in the catch.
					byte[] buffer = File.ReadAllBytes(fwPath);
					if (buffer == null || buffer.Length != 256)
					{
						errorCode = 4;
						throw new Exception();
					}

					using (var device = new HidDevice(devices[0], Win32API.GENERIC_READ | Win32API.GENERIC_WRITE, Win32API.FILE_SHARE_WRITE))
					{
						if (device.IsValid)
						{
							byte[] writeCommand = { 1, 0x00, 0x00, 0x00, 0x00, 0x80, 0x09, 0xa0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
							byte[] applyCommand = { 1, 0x00, 0x00, 0x00, 0x00, 0x93, 0x03, 0x01, 0x80, 0x01 };

							// Each byte takes a write report, with the offset in byte 8 and the
							// value in byte 10, followed by an apply report. There are 10 ms after
							// each, so the 256 bytes take at least about 5 s.
							for (int offset = 0; offset < buffer.Length; ++offset)
							{
								writeCommand[8] = (byte) offset;
								writeCommand[10] = buffer[offset];

								if (!device.SetOutputReport(writeCommand))
								{
									errorCode = 5;
									throw new Exception();
								}
								System.Threading.Thread.Sleep(10);

								if (!device.SetOutputReport(applyCommand))
								{
									errorCode = 5;
									throw new Exception();
								}
								// Progress is computed before the byte counts as done, so the last
								// value sent is 996, for offset 255. No Success or Failure state
								// is reported here, only the return value.
								SelviTecCenter.Center.Updater.OnUpdating(SelviTecDeviceModel.Microphone_QuadcastS, UpdateFirmwareState.Updating, (int)(offset / (float)buffer.Length * 1000));
								System.Threading.Thread.Sleep(10);
							}

							errorCode = 0;
						}
						else
						{
							errorCode = 1;
						}
					}
				}
			}
			catch (Exception exception)
			{
				if (errorCode == 3)
				{
					errorCode = 255;
				}

				// Every exception, including a failed file read, is sent to Sentry. The method
				// returns true only when errorCode reached 0, so no device or any failure gives
				// false.
				SentrySdk.CaptureException(exception);
			}

			return errorCode == 0;
		}

		public bool UpdateWBControllerFirmware(string fwPath, string originalDeviceId)
		{
			// The UpdatingAdapter state is reported first, with the fixed value 110000.
			SelviTecCenter.Center.Updater.OnUpdating(SelviTecDeviceModel.Microphone_QuadcastS, UpdateFirmwareState.UpdatingAdapter, 110000);

			List<string> paths = FindQuadcastSWBControllerDfuPathes();
			// If a DFU-mode device is already attached, the mode switch is skipped and that device
			// is used directly.
			if (paths.Count == 0)
			{
				// Not in "DFU" mode.

				List<string> devices = HidDevice.FindHidDevice(QUADCAST_S_WB_CONTROLLER_DEVICE_IDS);
				if (devices.Count == 0)
				{
					Logger.WriteLine("Device not found.");

					SelviTecCenter.Center.Updater.OnUpdating(SelviTecDeviceModel.Microphone_QuadcastS, UpdateFirmwareState.Failure, 0);
					return false;
				}

				// Only the first normal-mode match is used, and it is disposed before the polling
				// below waits for the DFU pattern.
				using (var device = new HidDevice(devices[0], Win32API.GENERIC_READ | Win32API.GENERIC_WRITE, Win32API.FILE_SHARE_WRITE))
				{
					//Command "Enter DFU Mode".
					if (!device.IsValid || !device.SetFeatureReport(new byte[] {0x00, 0xea}))
					{
						Logger.WriteLine("Failed to enter DFU mode.");

						SelviTecCenter.Center.Updater.OnUpdating(SelviTecDeviceModel.Microphone_QuadcastS, UpdateFirmwareState.Failure, 0);
						return false;
					}
				}

				// Polls every 500 ms with no limit until the DFU pattern matches.
				while (paths.Count == 0)
				{
					System.Threading.Thread.Sleep(500);
					paths = FindQuadcastSWBControllerDfuPathes();
				}
			}

			HidDevice dfuDevice = new HidDevice(paths[0], Win32API.GENERIC_READ | Win32API.GENERIC_WRITE, Win32API.FILE_SHARE_WRITE);
			if (!dfuDevice.IsValid)
			{
				Logger.WriteLine("Failed to initialize DFU device. Path: " + paths[0]);

				SelviTecCenter.Center.Updater.OnUpdating(SelviTecDeviceModel.Microphone_QuadcastS, UpdateFirmwareState.Failure, 0);
				return false;
			}

			string firmwarePath = string.Empty;
			// The image is chosen from the caller's original device ID. The normal-mode ID and the
			// DFU ID both use 03F0028C.bin, and an ID that matches none of the three fails.
			if (Utils.IsCultureInvariantMatch(originalDeviceId, "HID#VID_03F0&PID_028C&MI_00"))
			{
				firmwarePath = Path.Combine(fwPath, "03F0028C.bin");
			}
			else if (Utils.IsCultureInvariantMatch(originalDeviceId, "HID#VID_03F0&PID_068C&MI_00"))
			{
				firmwarePath = Path.Combine(fwPath, "03F0068C.bin");
			}
			else if (Utils.IsCultureInvariantMatch(originalDeviceId, "HID#VID_0951&PID_1774"))
			{
				firmwarePath = Path.Combine(fwPath, "03F0028C.bin");
			}

			if (string.IsNullOrEmpty(firmwarePath))
			{
				Logger.WriteLine("No firmware file found for this device, DeviceID: " + originalDeviceId);

				SelviTecCenter.Center.Updater.OnUpdating(SelviTecDeviceModel.Microphone_QuadcastS, UpdateFirmwareState.Failure, 0);
				return false;
			}

			var buffer = File.ReadAllBytes(firmwarePath);
			// Packets are 0x3c = 60 bytes and blocks are 0x100 = 256 bytes, both rounded up. A
			// 1000-byte image gives 17 packets (16 of 60 and one of 40) and 4 blocks. totalCount
			// adds the two header commands and the two trailing commands, so 21.
			uint address = 0x08004000;
			int packetCount = (buffer.Length + 0x3b) / 0x3c;
			int blockCount = (buffer.Length + 0xff) / 0x100;
			int progressCount = 0;
			int totalCount = packetCount + 4;

			byte[] writeBuffer = dfuDevice.CreateOutputReportBuffer();
			// Command 0xc2 carries the fixed start address in bytes 5 to 8 and the block count in
			// bytes 9 to 12, both little-endian.
			writeBuffer[0x01] = 0xc2;
			writeBuffer[0x05] = (byte) address;
			writeBuffer[0x06] = (byte) (address >> 8);
			writeBuffer[0x07] = (byte) (address >> 16);
			writeBuffer[0x08] = (byte) (address >> 24);
			writeBuffer[0x09] = (byte) blockCount;
			writeBuffer[0x0a] = (byte) (blockCount >> 8);
			writeBuffer[0x0b] = (byte) (blockCount >> 16);
			writeBuffer[0x0c] = (byte) (blockCount >> 24);
			if (!dfuDevice.SetOutputReport(writeBuffer))
			{
				return FailDfuWrite(dfuDevice);
			}
			++progressCount;
			SelviTecCenter.Center.Updater.OnUpdating(SelviTecDeviceModel.Microphone_QuadcastS, UpdateFirmwareState.Updating, (int) ((double) progressCount / (double) totalCount * 1000));

			Utils.ZeroBuffer(writeBuffer);
			// Command 0xc3 repeats the address but carries the image length in bytes instead of
			// blocks.
			writeBuffer[0x01] = 0xc3;
			writeBuffer[0x05] = (byte) address;
			writeBuffer[0x06] = (byte) (address >> 8);
			writeBuffer[0x07] = (byte) (address >> 16);
			writeBuffer[0x08] = (byte) (address >> 24);
			writeBuffer[0x09] = (byte) (buffer.Length);
			writeBuffer[0x0a] = (byte) (buffer.Length >> 8);
			writeBuffer[0x0b] = (byte) (buffer.Length >> 16);
			writeBuffer[0x0c] = (byte) (buffer.Length >> 24);
			if (!dfuDevice.SetOutputReport(writeBuffer))
			{
				return FailDfuWrite(dfuDevice);
			}
			System.Threading.Thread.Sleep(100);
			// An input report is read after each later step, but its content is never checked.
			dfuDevice.GetInputReport();
			++progressCount;
			SelviTecCenter.Center.Updater.OnUpdating(SelviTecDeviceModel.Microphone_QuadcastS, UpdateFirmwareState.Updating, (int) ((double) progressCount / (double) totalCount * 1000));

			int length = 0;
			for (int i = 0; i < packetCount; ++i)
			{
				length = buffer.Length - 0x3c * i;
				if (length > 0x3c)
				{
					length = 0x3c;
				}

				Utils.ZeroBuffer(writeBuffer);
				// Each packet carries command 0xc4, the 16-bit length in bytes 3 and 4, and the
				// data from byte 5; zeroing pads the last short packet.
				writeBuffer[0x01] = 0xc4;
				writeBuffer[0x03] = (byte) length;
				writeBuffer[0x04] = (byte) (length >> 8);
				Array.Copy(buffer, 0x3c * i, writeBuffer, 0x05, length);
				if (!dfuDevice.SetOutputReport(writeBuffer))
				{
					return FailDfuWrite(dfuDevice);
				}
				System.Threading.Thread.Sleep(50);
				dfuDevice.GetInputReport();
				++progressCount;
				SelviTecCenter.Center.Updater.OnUpdating(SelviTecDeviceModel.Microphone_QuadcastS, UpdateFirmwareState.Updating, (int) ((double) progressCount / (double) totalCount * 1000));
			}

			Utils.ZeroBuffer(writeBuffer);
			// The two trailing commands, 0xcc and then 0xc8, are each followed by a reply read.
			writeBuffer[0x01] = 0xcc;
			if (!dfuDevice.SetOutputReport(writeBuffer))
			{
				return FailDfuWrite(dfuDevice);
			}
			System.Threading.Thread.Sleep(50);
			dfuDevice.GetInputReport();
			++progressCount;
			SelviTecCenter.Center.Updater.OnUpdating(SelviTecDeviceModel.Microphone_QuadcastS, UpdateFirmwareState.Updating, (int) ((double) progressCount / (double) totalCount * 1000));

			Utils.ZeroBuffer(writeBuffer);
			writeBuffer[0x01] = 0xc8;
			if (!dfuDevice.SetOutputReport(writeBuffer))
			{
				return FailDfuWrite(dfuDevice);
			}
			System.Threading.Thread.Sleep(50);
			dfuDevice.GetInputReport();
			++progressCount;
			SelviTecCenter.Center.Updater.OnUpdating(SelviTecDeviceModel.Microphone_QuadcastS, UpdateFirmwareState.Updating, (int) ((double) progressCount / (double) totalCount * 1000));

			dfuDevice.Dispose();

			// Normal is reported before Success, both at 1000.
			SelviTecCenter.Center.Updater.OnUpdating(SelviTecDeviceModel.Microphone_QuadcastS, UpdateFirmwareState.Normal, 1000);
			SelviTecCenter.Center.Updater.OnUpdating(SelviTecDeviceModel.Microphone_QuadcastS, UpdateFirmwareState.Success, 1000);
			return true;
		}

		/// <summary>
		/// Shared exit for failed DFU writes: it disposes the device, reports Failure and returns
		/// false, so callers can return its result directly.
		/// </summary>
		private bool FailDfuWrite(HidDevice dfuDevice)
		{
			Logger.WriteLine("Failed to write DFU report.");
			dfuDevice.Dispose();

			SelviTecCenter.Center.Updater.OnUpdating(SelviTecDeviceModel.Microphone_QuadcastS, UpdateFirmwareState.Failure, 0);
			return false;
		}

		private List<string> FindQuadcastSWBControllerDfuPathes()
		{
			// Wraps the DFU pattern in a group before matching.
			return HidDevice.FindHidDevice("(" + QUADCAST_S_WB_CONTROLLER_DFU_PATTERN + ")");
		}
	}
}
