/*
 * Builds and checks the byte frames of a serial device protocol, and converts the data that read
 * responses carry. Every frame has the same layout: header, identity, a length byte equal to the
 * total size minus 3, a read or write code, a module, an address, an optional payload, and a
 * one-byte checksum. The builder methods fill those fields, call GenCheckSum last, and either
 * return the bytes or wrap them in a CommCmd. The CommCmd also gets an int index that packs the
 * module, the address and sometimes a sub-index. The parsers run incoming frames through the same
 * steps in order: shape and module checks, checksum recomputation, payload extraction by the
 * length byte, and a store into a SystemModuleBase. The only instance state is the read-only
 * identity byte and the system module index, and static helpers cover checksums, little-endian
 * conversion, XOR masking and EQ/DEQ serialization.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using GARDENIA.Core;
using GARDENIA.Misc;
using GARDENIA.Tools;
using GARDENIA.Effectors;
using GARDENIA.Common;
using System.Text;

namespace GARDENIA.Comm
{
	/// <summary>
	/// current support command type for serial port.
	/// </summary>
    public class CommProtocolBase
    {
		///
		/// constance
		/// 
		protected const byte Header = 0xFC;

		/// <summary>
		/// Written at frame byte 3. Every parser requires a response to carry ReadCmd at that
		/// position before it reads a payload.
		/// </summary>
		protected const byte ReadCmd = 0xA0;
		protected const byte WriteCmd = 0xA7;

		// Parameter description
		protected const byte ReadModuleCmdLength = 9;
		/// <summary>
		/// Total frame sizes, counting the header and the checksum. A 7-byte read frame ends right
		/// after the address byte, and a 9-byte frame carries two more bytes at indices 6 and 7.
		/// </summary>
		protected const byte ReadSystemParamCmdLength = 7;
		protected const byte ReadSystemModeNameParamCmdLength = 9;
		protected const byte ReadActivationCodeCmdLength = 9;

		protected const byte ConnectCmdLength = 9;

		/// <summary>
		/// Lower bounds that GetReadCmd and GetWriteCmd assert on. No parser or completeness check
		/// accepts a response shorter than ReadResponseMinLength.
		/// </summary>
		protected const byte ReadCmdMinLength = 7;

		protected const byte WriteCmdMinLength = 9;

		protected const byte ReadResponseMinLength = 9;

		protected const byte DefReadDataCmdLength = 9;
		protected const byte DefWriteDataCmdLength = 9;

		protected const byte BeforeCmdLength = 3;

		protected const byte ReadSysCmdLength = 7;

		protected const byte WriteSysCmdLength = 9;
		protected const byte WriteSysKeyCmdLength = 11;
		
		protected const byte SystemFrontLevelDataTotalLength = 12;
		protected const byte SystemEndLevelDataTotalLength = 16;
		/// <summary>
		/// Size of one 4-byte level slot. Get32Float uses it as the slot stride, and the level
		/// readers use it in their asserts.
		/// </summary>
		protected const byte SystemLevelDataLength = 4;

		protected const byte ModuleValidDataStartIndex = 6;

		/// <summary>
		/// The payload starts after header, identity, length, type, module and address, so at byte
		/// 6.
		/// </summary>
		protected const byte ValidDataStartIndex = 6;
		protected const byte ReadSystemResponseDataIndex = 5;

		protected const byte ModuleIndexLength = 2;

		protected const byte WriteModuleParamCmdLength = 9;
		protected const byte WriteEQCmdLength = 19;
		protected const byte WriteModuleDEQParamCmdLength = 11;

		/// <summary>
		/// Returned by the level conversions for a zero amplitude instead of taking log10(0), which
		/// would give negative infinity.
		/// </summary>
		protected const float ZerodBuLevel = -512;

		/// <summary>
		/// Address byte of the handshake, heartbeat and offline frames, and the low part of the
		/// heartbeat cmdIndex.
		/// </summary>
		protected const byte ConnectionStateAddr = 0x30;

		protected const int SingleDataSize = 2;
		protected const int DualDataSize = 4;

		/// <summary>
		/// HeartbeatInterval works out to 2048 + 64 = 2112 ms.
		/// </summary>
		public const int HeartbeatTimerInterval = 2048;
		public const int TimerError = 64; //ms
		public const int HeartbeatInterval = HeartbeatTimerInterval + TimerError;

		/// <summary>
		/// Passed in GetSaveDeviceModeCmd in the CommCmd argument position where the heartbeat and
		/// status commands pass HeartbeatTimerInterval.
		/// </summary>
		public const int WriteDeviceModeWaitTime = 2048;
		
		/// <summary>
		/// Byte positions shared by built frames and parsed responses. The payload always begins at
		/// ValidDataStartIndex, and the checksum is always the last byte of the frame the length
		/// byte describes.
		/// </summary>
		protected enum DataFrame : uint
		{
			HeaderIndex = 0,
			IdentityIndex = 1,
			LengthIndex = 2,
			CmdTypeIndex = 3,
			ModuleIndex = 4,
			DataAddressIndex = 5,
			ValidDataStartIndex = 6,

		}

		/// <summary>
		/// Resolves the model code read by ParseEffectorModelData. A code missing from this map
		/// makes that method report an unknown-model error.
		/// </summary>
		public static readonly Dictionary<uint, DeviceModel> effectorModelMap
			= new Dictionary<uint, DeviceModel>
		{
			{1, DeviceModel.GARDENIA300_1I8O},
			{2, DeviceModel.GARDENIA300_2I8O},
			{3, DeviceModel.GARDENIA300_2I4O},
			{0x10, DeviceModel.GARDENIA300_2O},
			{0x11, DeviceModel.GARDENIA300_4O},
			{0x20, DeviceModel.GARDENIA300_4I},
			{0x30, DeviceModel.GARDENIA1212},
			{0x31, DeviceModel.GARDENIA1616},
			{0x32, DeviceModel.GARDENIA4040},
			{0x40, DeviceModel.GARDENIA055},
			{0x41, DeviceModel.GARDENIA088},
			{0x42, DeviceModel.GARDENIA1212PCM}
		};

		/// <summary>
		/// Written at byte 1 of every frame built here and XORed into its checksum. CalcCheckSum
		/// reads the identity from the frame itself, so a response is checked against whatever
		/// identity byte it carries.
		/// </summary>
		private const byte DefaultIdentity = 0x31;
		private readonly byte identity = DefaultIdentity;
		/// <summary>
		/// System must as an especial module
		/// </summary>
		public const byte DefaultSystemModuleIndex = 10;

		/// <summary>
		/// Goes into byte 4 of every system-level frame, and into bits 16 and up of the system
		/// commands' cmdIndex.
		/// </summary>
		private readonly byte systemModuleIndex = DefaultSystemModuleIndex;

        #region The public method define
        /// <summary>
        /// Default Constructor
        /// </summary>
        public CommProtocolBase()
        {
        }

		/// <summary>
		/// Yield a CommCmd object that can be used to check the status of the online state
		/// </summary>
		/// <returns></returns>
        public CommCmd GetHeartbeatCmd()
        {
            // The heartbeatCmd getter builds a new array on each call, so each returned CommCmd
            // holds its own bytes.
            byte[] cmdBytes = heartbeatCmd;
            // Puts the module in bits 16 and up and the address in the low byte. For example 0x30
            // + (10 << 16) = 655408, which is 0x000A0030.
            int cmdIndex = ConnectionStateAddr + (systemModuleIndex << 16);
			return new CommCmd(cmdBytes, cmdIndex, CmdType.Normal, 0, HeartbeatTimerInterval);
        }

		/// <summary>
		/// Yield a CommCmd object that can be used to read device status
		/// </summary>
		/// <returns></returns>
        public CommCmd GetReadSystemStatusCmd()
        {
            byte[] cmdBytes = GetReadSystemDataCmd(SystemCommProtocol.SystemParamAddr.systemStatus);
            // Uses the same packing with the status address, so this index differs from the
            // heartbeat index only in its low byte.
            int cmdIndex = (int)SystemCommProtocol.SystemParamAddr.systemStatus + (systemModuleIndex << 16);
			return new CommCmd(cmdBytes, cmdIndex, CmdType.ReadSystemStatus, 0, HeartbeatTimerInterval);
        }

        /// <summary>
        /// Write module parameter Command
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CommCmd GetWriteModuleParamCmd(ShortParam param)
        {
            // Nine bytes: six routing bytes, a two-byte value at 6..7, and the checksum.
            byte[] cmdBytes = GetWriteCmd(WriteModuleParamCmdLength);
            cmdBytes[4] = param.moduleIndex;
            cmdBytes[5] = param.addr;
            // The value goes out little-endian. v = 0x1234 gives 0x34 then 0x12, and v = -1 gives
            // 0xFF 0xFF because the shift keeps the sign and the mask cuts it to one byte.
            cmdBytes[6] = (byte)(param.v & 0xFF);
            cmdBytes[7] = (byte)(param.v >> 8 & 0xFF);
            // The checksum has to be computed after every other byte is set, because it sums bytes
            // 3 through n-2.
            GenCheckSum(cmdBytes);
            // Keyed by the target module and the address, so repeated writes to the same parameter
            // get the same index.
            int cmdIndex = param.addr + (param.moduleIndex << 16);
			return new CommCmd(cmdBytes, cmdIndex, CmdType.Normal);
		}
        
        /// <summary>
        /// Write an EQ parameter Command
        /// </summary>
        /// <param name="moduleIndex"></param>
        /// <param name="eq"></param>
        /// <returns></returns>
        public CommCmd GetWriteEQParamCmd(byte moduleIndex, byte addr, EQ eq)
        {
            // 19 bytes = 6 routing bytes + 12 EQ bytes (the six shorts from EQ2ByteBuffer) + 1
            // checksum.
            byte[] cmdBytes = GetWriteCmd(WriteEQCmdLength);
            cmdBytes[4] = moduleIndex;
            cmdBytes[5] = addr;
            byte[] eqBuffer = EQ2ByteBuffer(eq);
            Array.Copy(eqBuffer, 0, cmdBytes, 6, eqBuffer.Length);
            GenCheckSum(cmdBytes);
            // The band index sits in bits 8–15. For example module 2, address 0x20 and band 3 give
            // 0x020320, so different bands at one address get different indices.
            int cmdIndex = (addr) + (eq.index << 8) + (moduleIndex << 16);
			return new CommCmd(cmdBytes, cmdIndex, CmdType.Normal);
		}

        /// <summary>
        /// Write DEQ configurations
        /// </summary>
        /// <param name="moduleIndex"></param>
        /// <param name="addr"></param>
        /// <param name="index"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public CommCmd GetWriteDEQParamCmd(byte moduleIndex, byte addr, short index, ShortParam param)
        {
            // Eleven bytes: routing, a two-byte band index at 6..7, the value at 8..9, then the
            // checksum.
            byte[] cmdBytes = GetWriteCmd(WriteModuleDEQParamCmdLength);
            cmdBytes[4] = moduleIndex;
            cmdBytes[5] = addr;

            
            
            // Only the low byte of index goes into the frame, and byte 7 is always zero. cmdIndex
            // below still uses the whole index.
            cmdBytes[6] = (byte)(index & 0xFF);
            cmdBytes[7] = 0;
            cmdBytes[8] = (byte)(param.v & 0xFF);
            cmdBytes[9] = (byte)(param.v >> 8 & 0xFF);

            GenCheckSum(cmdBytes);
            int cmdIndex = (addr) + (index << 8) + (moduleIndex << 16);
			return new CommCmd(cmdBytes, cmdIndex, CmdType.Normal);
		}       

		/// <summary>
		/// Write password command
		/// </summary>
		/// <param name="addr"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		public CommCmd GetWritePasswordCmd(byte addr, string password)
		{
			// SystemCommProtocol encodes the password, and the length of its result decides the
			// frame size.
			byte[] data = SystemCommProtocol.PasswordEncode2PasswordData(password);

			// A 4-byte encoded password gives an 11-byte frame with length byte 8.
			int cmdLength = 6 + data.Length + 1; // first 6 with check sum 1

			byte[] cmdBytes = GetWriteCmd((byte)cmdLength);
			// Password writes always go to the system module, whatever addr is.
			cmdBytes[4] = systemModuleIndex;
			cmdBytes[5] = addr;
			Array.Copy(data, 0, cmdBytes, 6, data.Length);

			GenCheckSum(cmdBytes);
			int cmdIndex = addr + (systemModuleIndex << 16);
			return new CommCmd(cmdBytes, cmdIndex, CmdType.Normal);
		}

		/// <summary>
        /// Save current settings to mode_x
        /// </summary>
        /// <param name="modeIndex"></param>
        /// <param name="modeName"></param>
        /// <param name="StartSendCmd"></param>
        /// <param name="SendCmdComplete"></param>
        /// <returns></returns>
        public CommCmd GetSaveDeviceModeCmd(short modeIndex, string modeName, CommCmd.VoidCallback StartSendCmd, CommCmd.VoidCallback SendCmdComplete)
        {
            // The byte[] overload builds the frame with save address 1 in byte 5, so cmdIndex = 1
            // + (10 << 16).
            byte[] cmdBytes = GetSaveDeviceModeCmd(modeIndex, modeName);
            int cmdIndex = cmdBytes[5] + (systemModuleIndex << 16);
			// The two callbacks are passed on to CommCmd unchanged, together with
			// WriteDeviceModeWaitTime.
			return new CommCmd(cmdBytes, cmdIndex, CmdType.Normal, 0, WriteDeviceModeWaitTime, StartSendCmd, SendCmdComplete);
		}

        /// <summary>
        /// write a module data
        /// </summary>
        /// <param name="moduleIndex"></param>
        /// <param name="moduleData"></param>
        /// <returns></returns>
        public CommCmd UpdateNonSystemModuleDataCmd(short moduleIndex, List<short> moduleData)
        {
            // The frame is addressed to the system module at address 0x0F, with the target module
            // carried in the payload.
            byte[] cmdBytes = GetWriteNonSystemModuleCmd(moduleIndex, moduleData);
            // cmdIndex uses the target moduleIndex rather than frame byte 4, so writes to
            // different modules get different indices.
            int cmdIndex = cmdBytes[5] + (moduleIndex << 16);
			return new CommCmd(cmdBytes, cmdIndex, CmdType.Normal);
		}

        /// <summary>
        /// write custom device info enable
        /// </summary>
        /// <param name="enable"></param>
        /// <returns></returns>
        public CommCmd UpdateCustomDeviceInfoEnableCmd(bool enable)
        {
            byte[] cmdBytes = GetWriteCustomDeviceInfoEnableCmd(enable);
            // Module and address are read back from the built frame: system index 10 and address
            // 0x74.
            int cmdIndex = cmdBytes[5] + (cmdBytes[4] << 16);
			return new CommCmd(cmdBytes, cmdIndex, CmdType.Normal);
		}

        /// <summary>
        /// write a selected custom device data to dsp memory
        /// </summary>
        /// <param name="efd"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public CommCmd UpdateCustomDeviceInfoData(SystemCommProtocol.SystemCustomDeviceInfoData efd, object data)
        {
            byte[] cmdBytes = GetWriteCustomDeviceInfoDataCmd(efd, data);
            // The selector efd fills bits 8–15, so each custom info field gets its own index.
            int cmdIndex = cmdBytes[5] + ((short)efd << 8) + (cmdBytes[4] << 16);
			return new CommCmd(cmdBytes, cmdIndex, CmdType.Normal);
		}

		#endregion

		#region Parse Data

        /// <summary>
        /// Parse a single piont data save in system from device
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="validData"></param>
        /// <param name="system"></param>
        /// <returns></returns>
        private bool ParseSystemSingleData(byte addr, byte[] validData, SystemModuleBase system)
        {
            // Read from the first two payload bytes, little-endian, for every address. The
            // multi-byte cases below ignore it and use validData directly. ParseSystemData
            // guarantees at least two bytes before calling.
            short data = GetShortFromDualBytes(validData);

            // A piont data
            switch (addr)
            {
                case (int)SystemCommProtocol.SystemParamAddr.deviceModeSaveIndex:
                    system.deviceModeSaveIndex.initV = data;
                    break;

                case (int)SystemCommProtocol.SystemParamAddr.deviceModeCallIndex:
                    system.deviceModeCallIndex.initV = data;
                    break;

                case (int)SystemCommProtocol.SystemParamAddr.musicInputGain:
                    system.musicInputGain.initV = data;
                    break;

                case (int)SystemCommProtocol.SystemParamAddr.systemPassword:
                    {
                        // Requires an exact payload length: 6 bytes for the system password and 4
                        // for the keyboard lock password. Any other length returns false and
                        // leaves the stored value as it was.
                        if (validData.Length == 6)
                        {
                            system.systemPasswordInit = SystemCommProtocol.PasswordDataDecode2Password(validData);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    break;

                case (int)SystemCommProtocol.SystemParamAddr.keyboardLockPassword:
                    {
                        if (validData.Length == 4)
                        {
                            system.keyboardLockPasswordInit = SystemCommProtocol.PasswordDataDecode2Password(validData);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    break;

                case (int)SystemCommProtocol.SystemParamAddr.musicStartVolume:
                    system.musicStartVolume.initV = data;
                    break;

                case (int)SystemCommProtocol.SystemParamAddr.musicMaxVolume:
                    system.musicMaxVolume.initV = data;
                    break;

                case (int)SystemCommProtocol.SystemParamAddr.micStartVolume:
                    system.micStartVolume.initV = data;
                    break;

                case (int)SystemCommProtocol.SystemParamAddr.micMaxVolume:
                    system.micMaxVolume.initV = data;
                    break;

                case (int)SystemCommProtocol.SystemParamAddr.effectStartVolume:
                    system.effectStartVolume.initV = data;
                    break;

                case (int)SystemCommProtocol.SystemParamAddr.effectMaxVolume:
                    system.effectMaxVolume.initV = data;
                    break;

                case (int)SystemCommProtocol.SystemParamAddr.userLogin:
                    system.user.initV = data;
                    break;

                case (int)SystemCommProtocol.SystemParamAddr.isLockKeyboard:
                    system.isLockKeyboard.initV = data;
                    break;

                case (int)SystemCommProtocol.SystemParamAddr.musicInputPort:
                    system.musicInputPort.initV = data;
                    break;

                case (int)SystemCommProtocol.SystemParamAddr.isEnableRemote:
                    system.isEnableRemote.initV = data;
                    break;

                case (int)SystemCommProtocol.SystemParamAddr.musicVolume:
                    system.musicVolume.initV = data;
                    break;

                case (int)SystemCommProtocol.SystemParamAddr.micVolume:
                    system.micVolume.initV = data;
                    break;

                case (int)SystemCommProtocol.SystemParamAddr.effectVolume:
                    system.effectVolume.initV = data;
                    break;

                case (int)SystemCommProtocol.SystemParamAddr.timbreControl:
                    system.timbreControl.initV = data;
                    break;

                case (int)SystemCommProtocol.SystemParamAddr.musicMute:
                    {
                        // The mute fields may be null on a SystemModuleBase, and then the case
                        // returns false. Only the low byte is kept, so 0x0101 stores 1.
                        if (system.musicMute != null)
                        {
                            data = (short)(data & 0x00FF);
							system.musicMute.initV = data;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    break;

                case (int)SystemCommProtocol.SystemParamAddr.micMute:
                    {
                        if (system.micMute != null)
                        {
                            data = (short)(data & 0x00FF);
							system.micMute.initV = data;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    break;

                case (int)SystemCommProtocol.SystemParamAddr.effectMute:
                    {
                        if (system.effectMute != null)
                        {
                            data = (short)(data & 0x00FF);
							system.effectMute.initV = data;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    break;

                case (int)SystemCommProtocol.SystemParamAddr.printTestValue:
                    {
                        if (validData.Length == 4)
                        {
                            // Copies the four bytes into the existing deviceId array, which
                            // therefore must hold at least four bytes.
                            Array.Copy(validData, system.deviceId, 4);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    break;

                case (int)SystemCommProtocol.SystemParamAddr.devicePrototypeModel:
                    {
                        if (validData.Length == 16)
                        {
                            // Exactly 16 ASCII bytes with trailing NULs trimmed, so "ABC" followed
                            // by 13 zero bytes becomes "ABC".
                            system.devicePrototypeModel = Encoding.ASCII.GetString(validData).TrimEnd('\0');
                        }
                        else
                        {
                            return false;
                        }
                    }
                    break;

				case (int)SystemCommProtocol.SystemParamAddr.deviceFirmwareVersion:
					// Needs exactly four payload bytes, which are assembled little-endian by
					// GetUintFromQuadBytes.
					if (validData.Length == DualDataSize)
					{
						system.deviceFirmwareVersion = GetUintFromQuadBytes(validData);
					}
					else
					{
						return false;
					}
					break;
				case (int)SystemCommProtocol.SystemParamAddr.deviceFirmwareBuildNumber:
					if (validData.Length == DualDataSize)
					{
						system.deviceFirmwareBuildNumber = GetUintFromQuadBytes(validData);
					}
					else
					{
						return false;
					}
					break;
                // An address with no case reports failure so the caller can tell the value was not
                // handled.
                default:
                    return false;
            }

            // Reached only after a case has stored its value.
            return true;
        }

        /// <summary>
        /// Parse an integrated data save in Syetem module form device
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="system"></param>
        /// <returns></returns>
        public bool ParseSystemData(byte[] buffer, SystemModuleBase system)
        {
            // Rejects a frame that is too short, is not a read response, or belongs to a module
            // other than system.moduleIndex. This runs before the checksum is computed.
            if (buffer.Length < ReadResponseMinLength
                || buffer[(int)DataFrame.CmdTypeIndex] != ReadCmd
                || buffer[(int)DataFrame.ModuleIndex] != system.moduleIndex)
            {
                return false;
            }


            // Recomputes the checksum over the frame the length byte describes. A mismatch drops
            // the frame and writes a log line.
            if (!CheckReadResponseIsOk(buffer))
            {
                LogHelper.WriteInfo("Failed to detect response data!");
                return false;
            }

            byte addr = buffer[(int)DataFrame.DataAddressIndex];

            // The payload length comes from the length byte, not from buffer.Length.
            byte[] validData = GetSystemModuleData(buffer);

            // GetShortFromDualBytes needs at least two bytes. A null payload means the length byte
            // gave no data.
            if (validData == null || validData.Length < SingleDataSize)
            {
                return false;
            }

            return ParseSystemSingleData(addr, validData, system);
        }

		/// <summary>
		/// Reads the model code from a system-module response and resolves it through
		/// effectorModelMap. effectorModel is set whenever the code is known, even when the model
		/// turns out unsupported. errorMessage is set only for known-unsupported or unknown codes.
		/// </summary>
		public bool ParseEffectorModelData(byte[] buffer, ref DeviceModel effectorModel, ref string errorMessage)
		{
			Debug.Assert(buffer != null);

			// Compares the module byte with this instance's systemModuleIndex rather than with a
			// module object.
			if (buffer.Length < ReadResponseMinLength
				|| buffer[(int)DataFrame.CmdTypeIndex] != ReadCmd
				|| buffer[(int)DataFrame.ModuleIndex] != systemModuleIndex)
			{
				return false;
			}


			if (!CheckReadResponseIsOk(buffer))
			{
				LogHelper.WriteInfo("Failed to detect response data!");
				return false;
			}

			byte addr = buffer[(int)DataFrame.DataAddressIndex];
			// Only a response for the deviceModel address is accepted.
			if (addr != (byte)SystemCommProtocol.SystemParamAddr.deviceModel)
			{
				return false;
			}

			byte[] validData = GetReadResponsePayload(buffer);

			uint effectorModelCode = 0xFFFFFFFF;
			// A 2-byte payload is read as UInt16 and a 4-byte one as UInt32, in BitConverter's
			// host byte order. On a little-endian host, bytes 0x30 0x00 give code 0x30. Other
			// lengths log and fail.
			if (validData.Length == SingleDataSize)
			{
				effectorModelCode = BitConverter.ToUInt16(validData, 0);
			}
			else if (validData.Length == DualDataSize)
			{
				effectorModelCode = BitConverter.ToUInt32(validData, 0);
			}
			else
			{
				LogHelper.WriteInfo("Response data length error!");
				return false;
			}

			if (effectorModelMap.ContainsKey(effectorModelCode))
			{
				effectorModel = effectorModelMap[effectorModelCode];
				// AppConfig decides whether a known model is supported. The result is returned
				// directly.
				bool isSupported = AppConfig.DeviceModelIsSupported(effectorModel);

				if (!isSupported)
				{
					// The code is cast to short for display, so a four-byte code shows only its
					// low 16 bits.
					errorMessage = string.Format(Config.GetInstance().localization["comm.unsupportedDeviceModelIdentity"],
									 Utils.ShortToHexStr((short)effectorModelCode));
					LogHelper.WriteInfo("Unsupported device model : {0} !", effectorModel);
				}
				return isSupported;
			}
			else
			{
				// Unknown codes get a localized message, and the log line shows the full 32-bit
				// value.
				errorMessage = string.Format(Config.GetInstance().localization["comm.unknownDeviceModelIdentity"],
								 Utils.ShortToHexStr((short)effectorModelCode));
				LogHelper.WriteInfo("The device model code data ( {0} ) is incorrect !", Utils.Uint32ToHexStr(effectorModelCode));
				return false;
			}
		}
		#region Data convert

        /// <summary>
        /// Adds two non-negative amplitudes and converts the sum to a level. If both are zero the
        /// result is ZerodBuLevel. For example 0.5 + 0.5 = 1 gives about 14.
        /// </summary>
        private static float SignalAdd(float amp1, float amp2)
        {
            Debug.Assert((amp1 >= 0 && amp2 >= 0));
            if (amp1 > 0 && amp2 > 0)
            {
                return GetFloatLevelData(amp1 + amp2);
            }
            else if (amp1 > 0 && amp2 == 0)
            {
                return GetFloatLevelData(amp1);
            }
            else if (amp2 > 0 && amp1 == 0)
            {
                return GetFloatLevelData(amp2);
            }
            else
            {
                return ZerodBuLevel;
            }
        }
		#region Level convert

		/// <summary>
		/// Reads four bytes at byte offset startIndex as a float and returns its absolute value.
		/// Unlike Get32Float, startIndex here is a byte offset, not a slot number.
		/// </summary>
		private static float GetFloatAbsData(byte[] levelData, int startIndex)
		{
			Debug.Assert(levelData != null && levelData.Length >= startIndex + SystemLevelDataLength);
			return Math.Abs(BitConverter.ToSingle(levelData, startIndex));
		}

		private static float GetFloatLevelData(float rawData)
		{
			// A zero input is caught before Math.Log10, which would otherwise return negative
			// infinity.
			if (rawData == 0)
			{
				return ZerodBuLevel;
			}
			// Scales by the ratio of the two constants, which is just under 1, then takes
			// 20·log10(|x|) + 14. An input of 1 gives about 14.0, and 0.1 gives about -6.0.
			float data = rawData * 2147483392f / 2147483648f;
			float level = 20 * (float)Math.Log10(Math.Abs(data)) + 14;
			return level;
		}

		/// <summary>
		/// startIndex counts 4-byte slots. Byte 0 of each slot is skipped and bytes 1..3 form a
		/// 24-bit two's-complement value, with the top byte sign-extended through sbyte. Dividing
		/// by 2^23 maps it into 0..1. Slot bytes x,00,00,40 give 4194304 / 8388608 = 0.5, and a top
		/// byte of 0xC0 gives -4194304, whose absolute value is also 0.5.
		/// </summary>
		private static float Get24BitFixedPointAbs(byte[] levelData, int startIndex)
		{
			Debug.Assert(levelData != null && levelData.Length >= startIndex + SystemLevelDataLength);
			
			int lowByte = levelData[4 * startIndex + 1];
			int midByte = levelData[4 * startIndex + 2] << 8;
			int highByte = ((sbyte)levelData[4 * startIndex + 3]) << 16;

			int data = lowByte + midByte + highByte;

			return Math.Abs(data) / (float)8388608;
		}


		/// <summary>
		/// startIndex is a slot number, so startIndex 2 reads bytes 8..11.
		/// </summary>
		protected static float Get32Float(byte[] levelData, int startIndex)
		{
			Debug.Assert(levelData != null && levelData.Length >= startIndex + SystemLevelDataLength);
			return BitConverter.ToSingle(levelData, startIndex * SystemLevelDataLength);
		}

		private static float Get24BitFixedPointIndB(byte[] levelData, int startIndex)
		{
			float data = Get24BitFixedPointAbs(levelData, startIndex);
			if (data == 0)
			{
				return ZerodBuLevel;
			}
			// A value of 0.5 gives about -6.02.
			float level = (float)(20 * Math.Log10(data));
			return level;
		}

		private static float GetFloatIndBu(byte[] levelData, int startIndex)
		{
			// A stored float of 8388608 becomes 1.0 and gives 0. No +14 offset is added here.
			float data = Math.Abs(Get32Float(levelData, startIndex)) / 8388608;// (0x800000 = 2^23 = 8388608)
			if (data == 0)
			{
				return ZerodBuLevel;
			}
			float level = (float)(20 * Math.Log10(data));
			return level;
		}

		private static float Get24BitFixedPointIndBu(byte[] levelData, int startIndex)
		{
			float data = Get24BitFixedPointAbs(levelData, startIndex);
			if (data == 0)
			{
				return ZerodBuLevel;
			}
			// Adds +14 to the 24-bit reading, so 0.5 gives about 7.98.
			float level = (float)(20 * Math.Log10(data) + 14);
			return level;
		}
		#endregion

		/// <summary>
		/// Checks the activation code in a system-module response. It returns false only for bad
		/// frames or a wrong payload size. An inactive device still returns true with
		/// deviceIsActivated set to false.
		/// </summary>
		public bool ParseDeviceActivationCodeData(byte[] buffer, SystemModuleBase system)
		{
			Debug.Assert(buffer != null);

			if (buffer.Length < ReadResponseMinLength
				|| buffer[(int)DataFrame.CmdTypeIndex] != ReadCmd
				|| buffer[(int)DataFrame.ModuleIndex] != system.moduleIndex)
			{
				return false;
			}

			if (!CheckReadResponseIsOk(buffer))
			{
				LogHelper.WriteInfo("Failed to detect response data!");
				return false;
			}

			byte addr = buffer[(int)DataFrame.DataAddressIndex];

			// Only a response for the deviceActivationCode address is parsed.
			if (addr != (byte)SystemCommProtocol.SystemParamAddr.deviceActivationCode)
			{
				return false;
			}

			byte[] validData = GetSystemModuleData(buffer);

			// Requires exactly eight bytes, read as four little-endian ushorts: two inputs
			// followed by their two expected check codes.
			if (validData == null || validData.Length != 8)
			{
				return false;
			}

			// calc the the correct data

			ushort data1 = (ushort)(validData[0] + (validData[1] << 8));
			ushort data2 = (ushort)(validData[2] + (validData[3] << 8));

			// Both constants are used for each check code, but the second call passes them in
			// swapped order.
			ushort c1 = 0x1A56;
			ushort c2 = 0x2157;

			// The first code is derived from (data1, data2, c1, c2) and the second from the
			// mirrored arguments (data2, data1, c2, c1).
			ushort c1Check = CalcCheckCode(data1, data2, c1, c2);
			ushort c2Check = CalcCheckCode(data2, data1, c2, c1);

			ushort data3 = (ushort)(validData[4] + (validData[5] << 8));
			ushort data4 = (ushort)(validData[6] + (validData[7] << 8));

			// The device counts as activated only if both recomputed codes match the stored ones.
			system.deviceIsActivated = (c1Check == data3) && (c2Check == data4);

			return true;
		}

		/// <summary>
		/// Parse the custom device info enable flag
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="system"></param>
		/// <returns></returns>
		public bool ParseCustomDeviceInfoEnable(byte[] buffer, SystemModuleBase system)
		{
			// No module or checksum check is made here. GetSystemModuleData only checks the length
			// and the read code, and returns null for a null buffer, which then gives false.
			byte[] validData = GetSystemModuleData(buffer);

			if (validData == null || validData.Length < SingleDataSize)
			{
				return false;
			}

			// Any nonzero short counts as enabled.
			system.extendedFunctionState.isEnableCustomModel = GetShortFromDualBytes(validData) != 0;
			return true;
		}

		/// <summary>
		/// Parse a custom device info text selected by index
		/// </summary>
		/// <param name="index"></param>
		/// <param name="buffer"></param>
		/// <param name="system"></param>
		/// <returns></returns>
		public bool ParseSystemExtendedFunctionData(short index, byte[] buffer, SystemModuleBase system)
		{
			byte[] validData = GetSystemModuleData(buffer);

			if (validData == null || validData.Length < SingleDataSize)
			{
				return false;
			}

			// Indices 0 to 3 pick one text field each, and the payload must be exactly
			// TextDataLength bytes. Any other index stores nothing but still returns true.
			switch (index)
			{
				case 0:
					if (validData.Length == SystemCommProtocol.TextDataLength)
					{
						system.extendedFunctionData.custom_manufacturer = Encoding.ASCII.GetString(validData).TrimEnd('\0');
					}
					else
					{
						return false;
					}
					break;
				case 1:
					if (validData.Length == SystemCommProtocol.TextDataLength)
					{
						system.extendedFunctionData.custom_device_model = Encoding.ASCII.GetString(validData).TrimEnd('\0');
					}
					else
					{
						return false;
					}
					break;
				case 2:
					if (validData.Length == SystemCommProtocol.TextDataLength)
					{
						system.extendedFunctionData.custom_device_version = Encoding.ASCII.GetString(validData).TrimEnd('\0');
					}
					else
					{
						return false;
					}
					break;
				case 3:
					if (validData.Length == SystemCommProtocol.TextDataLength)
					{
						system.extendedFunctionData.custom_device_description = Encoding.ASCII.GetString(validData).TrimEnd('\0');
					}
					else
					{
						return false;
					}
					break;
			}

			return true;
		}

		/// <summary>
		/// Parse a device mode name
		/// </summary>
		/// <param name="index"></param>
		/// <param name="buffer"></param>
		/// <param name="system"></param>
		/// <returns></returns>
		public bool ParseSystemModeNameData(short index, byte[] buffer, SystemModuleBase system)
		{
			// Checked only in debug builds. index is also used to write into deviceModeList.
			Debug.Assert(index < system.deviceModeCount);

			if (buffer.Length < ReadResponseMinLength
				|| buffer[(int)DataFrame.CmdTypeIndex] != ReadCmd
				|| buffer[(int)DataFrame.ModuleIndex] != system.moduleIndex)
			{
				return false;
			}

			if (!CheckReadResponseIsOk(buffer))
			{
				LogHelper.WriteInfo("Failed to detect response data!");
				return false;
			}

			byte[] validData = GetSystemModuleData(buffer);

			if (validData.Length != SystemCommProtocol.TextDataLength)
			{
				return false;
			}

			// Decoded by SystemCommProtocol, then leading and trailing whitespace is trimmed.
			system.deviceModeList[index] = SystemCommProtocol.StringDataDecode2String(validData).Trim();
			return true;
		}

		#endregion
		#endregion

        #region non static public

        #region Get bytes buffer

        /// <summary>
        /// A 9-byte read sent to the system module at address 0x10, with the target module's index
        /// in byte 6.
        /// </summary>
        public byte[] GetReadModuleCmd(short moduleIndex)
        {
            byte[] cmdBytes = GetReadCmd(ReadModuleCmdLength);
            cmdBytes[4] = systemModuleIndex;
            cmdBytes[5] = 0x10;
            cmdBytes[6] = (byte)(moduleIndex & 0xFF);
            cmdBytes[7] = 0;// index value only 1 byte
            GenCheckSum(cmdBytes);
            return cmdBytes;
        }

        /// <summary>
        /// Yield a command that can write a specified module's data
        /// </summary>
        /// <param name="moduleIndex"></param>
        /// <param name="moduleData"></param>
        /// <returns></returns>
        public byte[] GetWriteNonSystemModuleCmd(short moduleIndex, List<short> moduleData)
        {
            // Each short becomes two bytes, little-endian.
            byte[] dataBytes = DataList2ByteList(moduleData);
            // For example three shorts give 6 + 2 + 6 + 1 = 15 bytes with length byte 12. An empty
            // list gives the minimum of 9.
            int cmdLength = (int)DataFrame.ValidDataStartIndex + ModuleIndexLength + dataBytes.Length + 1;
            byte[] cmdBytes = GetWriteCmd(cmdLength);
            cmdBytes[4] = systemModuleIndex;
            // Address 0x0F of the system module, with the target module in byte 6 and a zero high
            // byte in byte 7.
            cmdBytes[5] = 0x0F;
            cmdBytes[6] = (byte)(moduleIndex & 0xFF);
            cmdBytes[7] = 0;

            // Copy data to commandList
            Array.Copy(dataBytes, 0, cmdBytes, (int)DataFrame.ValidDataStartIndex + ModuleIndexLength, dataBytes.Length);
            GenCheckSum(cmdBytes);
            return cmdBytes;
        }

        public byte[] GetWriteCustomDeviceInfoEnableCmd(bool enable)
        {
            // 11 bytes: the flag at 6..7, zero padding at 8..9, then the checksum.
            short enableValue = DataConverter.Bool2Short(enable);
            int length = (int)DataFrame.ValidDataStartIndex + SingleDataSize * 2 + 1;
            byte[] cmdBytes = GetWriteCmd(length);
            cmdBytes[4] = systemModuleIndex;
            cmdBytes[5] = 0x74;
            cmdBytes[6] = (byte)(enableValue & 0xFF);
            cmdBytes[7] = (byte)(enableValue >> 8 & 0xFF);
            cmdBytes[8] = 0;
            cmdBytes[9] = 0;

            GenCheckSum(cmdBytes);
            return cmdBytes;
        }

		/// <summary>
        /// write custom device info command
        /// </summary>
        /// <param name="efd"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public byte[] GetWriteCustomDeviceInfoDataCmd(SystemCommProtocol.SystemCustomDeviceInfoData efd, object data)
        {
            // If SystemCommProtocol cannot convert the data, the method returns null without
            // building a frame.
            byte[] dataBytes = SystemCommProtocol.CustomDeviceInfoDataConvertToBytes(efd, data);
            if (dataBytes == null)
            {
                return null;
            }
            // Frame size = 6 routing bytes + a 2-byte selector + the converted payload + 1
            // checksum.
            int cmdLength = (int)DataFrame.ValidDataStartIndex + SingleDataSize + dataBytes.Length + 1;
            byte[] cmdBytes = GetWriteCmd(cmdLength);
            cmdBytes[4] = systemModuleIndex;
            cmdBytes[5] = 0x75;
            // efd is sent as a little-endian two-byte selector, and the payload starts at byte 8.
            cmdBytes[6] = (byte)(((short)efd) & 0xFF);
            cmdBytes[7] = (byte)(((short)efd) >> 8 & 0xFF);

            // Copy data to commandList
            Array.Copy(dataBytes, 0, cmdBytes, (int)DataFrame.ValidDataStartIndex + SingleDataSize, dataBytes.Length);

            GenCheckSum(cmdBytes);
            return cmdBytes;
        }

#endregion

        #region Read System Data
        /// <summary>
        /// A 7-byte read with no payload. Address 0x30 gives FC 31 04 A0 0A 30 E7.
        /// </summary>
        public byte[] GetReadSystemDataCmd(SystemCommProtocol.SystemParamAddr addr)
        {
            byte[] cmdBytes = GetReadCmd(ReadSysCmdLength);
            cmdBytes[4] = systemModuleIndex;
            cmdBytes[5] = (byte)addr;
            GenCheckSum(cmdBytes);
            return cmdBytes;
        }

        #endregion

        #region Save Device Mode
        public byte[] GetSaveDeviceModeCmd(short modeIndex, string modeName)
        {
            // Frame size = 6 routing bytes + a 2-byte mode index + TextDataLength name bytes + 1
            // checksum.
            int cmdLength = (int)DataFrame.ValidDataStartIndex + SingleDataSize + SystemCommProtocol.TextDataLength + 1;
            byte[] cmdBytes = GetWriteCmd(cmdLength);
            cmdBytes[4] = systemModuleIndex;
            cmdBytes[5] = 1;
            cmdBytes[6] = (byte)(modeIndex & 0xFF);
            cmdBytes[7] = (byte)(modeIndex >> 8 & 0xFF);
            // The encoded name is copied from byte 8. Any bytes past its length stay zero.
            byte[] modeNameBytes = SystemCommProtocol.StringEncode2BinaryData(modeName);
            Array.Copy(modeNameBytes, 0, cmdBytes, 8, modeNameBytes.Length);

            GenCheckSum(cmdBytes);
            return cmdBytes;
        }

        #endregion

        #region Write System Data

        /// <summary>
        /// Yield a command that can write system params(single data) in addr.
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public byte[] GetWriteSystemDataCmd(SystemCommProtocol.SystemParamAddr addr, short value)
        {
            // Nine bytes with the value little-endian at 6..7.
            byte[] cmdBytes = GetWriteCmd(WriteSysCmdLength);
            cmdBytes[4] = systemModuleIndex;
            cmdBytes[5] = (byte)addr;
            cmdBytes[6] = (byte)(value & 0xFF);
            cmdBytes[7] = (byte)(value >> 8 & 0xFF);
            GenCheckSum(cmdBytes);
            return cmdBytes;
        }

        #endregion

        #region Read Custom Device Info

        /// <summary>
        /// all custer device info is save in system module
        /// </summary>
        /// <returns></returns>
        public byte[] GetReadCustomDeviceInfoEnable()
        {
            // ParseCustomDeviceInfoEnable parses the reply to this request.
            byte[] cmdBytes = GetReadCmd(DefReadDataCmdLength);
            cmdBytes[4] = systemModuleIndex;
            cmdBytes[5] = 0x74; // 116
            cmdBytes[6] = 0; // don't care this value
            cmdBytes[7] = 0; // don't care this value
            GenCheckSum(cmdBytes);
            return cmdBytes;
        }

        public byte[] GetReadDeviceExtendedFunctionData(short data_index)
        {
            // data_index picks the text field, and ParseSystemExtendedFunctionData expects the
            // same index, 0 to 3.
            byte[] cmdBytes = GetReadCmd(DefReadDataCmdLength);
            cmdBytes[4] = systemModuleIndex;
            cmdBytes[5] = 0x75; // 117
            cmdBytes[6] = (byte)(data_index & 0xFF);
            cmdBytes[7] = 0; // don't care this value
            GenCheckSum(cmdBytes);
            return cmdBytes;
        }

		/// <summary>
		/// parsed by ParseSystemModeNameData
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public byte[] GetReadDeviceModeName(short index)
		{
			// Address 0 with the mode index in byte 6 and a zero high byte.
			byte[] cmdBytes = GetReadCmd(ReadSystemModeNameParamCmdLength);
			cmdBytes[4] = systemModuleIndex;
			cmdBytes[5] = 0x00;
			cmdBytes[6] = (byte)(index & 0xFF);
			cmdBytes[7] = 0;
			GenCheckSum(cmdBytes);
			return cmdBytes;
		}

		/// <summary>
		/// Read device has activation or evaluation count
		/// </summary>
		/// <returns></returns>
		public byte[] GetReadDeviceActivationCode()
		{
			// Bytes 6 and 7 are fixed values sent with every request. The reply is checked by
			// ParseDeviceActivationCodeData.
			byte[] cmdBytes = GetReadCmd(ReadActivationCodeCmdLength);
			cmdBytes[4] = systemModuleIndex;
			cmdBytes[5] = (byte)SystemCommProtocol.SystemParamAddr.deviceActivationCode;
			cmdBytes[6] = 0x34;
			cmdBytes[7] = 0x12;
			GenCheckSum(cmdBytes);
			return cmdBytes;
		}
		#endregion

		#endregion

		#region some protocol commands

		/// <summary>
		/// Each get builds a new array, so a caller may change or encrypt it without affecting
		/// later calls.
		/// </summary>
		public byte[] handshakeCmd
		{
			get
			{
				return GetControlConnectionCmd(SystemCommProtocol.ConnectionFlag.Connect);
			}
		}

		private byte[] heartbeatCmd
		{
			get
			{
				return GetControlConnectionCmd(SystemCommProtocol.ConnectionFlag.Online);
			}
		}
		
		public byte[] OfflineCmd
		{
			get
			{
				return GetControlConnectionCmd(SystemCommProtocol.ConnectionFlag.Disconnect);
			}
		}

		/// <summary>
		/// A 9-byte write to the system module at ConnectionStateAddr, carrying the flag in byte 6.
		/// </summary>
		private byte[] GetControlConnectionCmd(SystemCommProtocol.ConnectionFlag flag)
		{
			byte[] connectionCmd = GetWriteCmd(ConnectCmdLength);
			connectionCmd[4] = systemModuleIndex;
			connectionCmd[5] = ConnectionStateAddr;
			connectionCmd[6] = (byte)flag;
			connectionCmd[7] = 0;
			GenCheckSum(connectionCmd);

			return connectionCmd;
		}

		#endregion
		#region data parse relate
		

		

		/// <summary>
		/// Get valid data from response buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <returns></returns>
		protected static byte[] GetSystemModuleData(byte[] buffer)
		{
			// Returns null for a null buffer, a frame that is too short, or a frame that is not a
			// read response. Neither the module nor the checksum is checked here, so callers that
			// need those call CheckReadResponseIsOk first.
			if (buffer == null || buffer.Length < ReadResponseMinLength || buffer[(int)DataFrame.CmdTypeIndex] != ReadCmd)
			{
				return null;
			}
			// valid data(not checksum data) length
			int cmdLength = buffer[(int)DataFrame.LengthIndex] + 3;
			// The payload length equals the length byte minus 4. A length byte of 6 gives a 9-byte
			// frame with two payload bytes at 6..7.
			int validDataLength = cmdLength - 1 - ValidDataStartIndex;

			// A length byte of 4 or less means the frame has no payload.
			if (validDataLength <= 0)
			{
				return null;
			}

			byte[] validData = new byte[validDataLength];
			Array.Copy(buffer, ValidDataStartIndex, validData, 0, validDataLength);
			return validData;

		}

		/// <summary>
		/// Extracts the payload with the same checks and arithmetic as GetSystemModuleData.
		/// </summary>
		protected static byte[] GetReadResponsePayload(byte[] buffer)
		{
			if (buffer == null || buffer.Length < ReadResponseMinLength || buffer[(int)DataFrame.CmdTypeIndex] != ReadCmd)
			{
				return null;
			}
			// valid data(not checksum data) length
			int cmdLength = buffer[(int)DataFrame.LengthIndex] + 3;
			// For example a length byte of 8 gives four payload bytes.
			int validDataLength = cmdLength - 1 - ValidDataStartIndex;

			if (validDataLength <= 0)
			{
				return null;
			}

			byte[] validData = new byte[validDataLength];
			Array.Copy(buffer, ValidDataStartIndex, validData, 0, validDataLength);
			return validData;

		}

		/// <summary>
		/// Generate a standard read command, at least 7 bytes, the last byte is check value(CS)
		/// { 0xFC, 0x31, 0x04, 0xA0, [Module], [Enum  value] , [ Check Byte ] }
		/// </summary>
		/// <param name="cmdLength"></param>
		/// <returns></returns>
		private byte[] GetReadCmd(int cmdLength)
		{
			// The caller fills bytes 4 and up and then calls GenCheckSum.
			Debug.Assert(cmdLength >= ReadCmdMinLength);
			byte[] data = new byte[cmdLength];
			FillThe1st4ReadCmd(data);
			return data;
		}

		/// <summary>
		/// Generate a standard write command, 
		/// the last byte is check value(CS)
		/// { 0xFC, 0x31, 0x06, 0xA7, 0x0A, [Addr], [ Lo ] , [ Hi ], [ Check Byte ] }
		/// </summary>
		/// <param name="cmdLength"></param>
		/// <returns></returns>
		private byte[] GetWriteCmd(int cmdLength)
		{
			// Has the same contract as GetReadCmd, with the write code in byte 3.
			Debug.Assert(cmdLength >= WriteCmdMinLength);
			byte[] data = new byte[cmdLength];
			FillThe1st4WriteCmd(data);
			return data;
		}

		/// <summary>
		/// Fill a read cmd buffer the first 4 byte except data
		/// </summary>
		/// <param name="data"></param>
		private void FillThe1st4ReadCmd(byte[] data)
		{
			// The three common bytes come first and the type code after them.
			FillThe1st3Byte(data);
			data[(int)DataFrame.CmdTypeIndex] = ReadCmd;
		}

		/// <summary>
		/// Fill a write cmd buffer the first 4 byte except data
		/// </summary>
		/// <param name="data"></param>
		private void FillThe1st4WriteCmd(byte[] data)
		{
			FillThe1st3Byte(data);
			data[(int)DataFrame.CmdTypeIndex] = WriteCmd;
		}

		/// <summary>
		/// Fill the first 3 bytes
		/// </summary>
		/// <param name="data"></param>
		private void FillThe1st3Byte(byte[] data)
		{
			data[(int)DataFrame.HeaderIndex] = Header;
			data[(int)DataFrame.IdentityIndex] = identity;
			// The length byte counts everything after byte 2, and readers add 3 back to get the
			// total. The buffer must already have its final size, and a byte only holds totals up
			// to 258.
			data[(int)DataFrame.LengthIndex] = (byte)(data.Length - 3);
		}
        
        /// <summary>
        /// Encrypt a cmd.
		/// 
		/// This function assumes that data has not been encrypted
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="keyPair"></param>
        /// <param name="startIndex"></param>
        public static void EncryptCmd(byte[] cmd, CommKeyPair keyPair, int startIndex = 6)
        {
            // Masks each byte with a single key k = key1 XOR key2, starting at startIndex (by
            // default the payload at 6). The last byte is left alone, so the checksum position
            // keeps its value. With key1 0x12 and key2 0x34, k is 0x26 and a byte 0x10 becomes
            // 0x36.
            Debug.Assert(cmd != null && keyPair != null);
            byte k = (byte)(keyPair.key1 ^ keyPair.key2);
            for (int i = startIndex; i < cmd.Length - 1; ++i)
            {
                cmd[i] = (byte)(cmd[i] ^ k);
            }
        }

        /// <summary>
        /// Decrypt the encrypted data.
		/// 
		/// This function assumes that data has been encrypted
        /// </summary>
        /// <param name="data"></param>
        /// <param name="keyPair"></param>
        /// <param name="startIndex"></param>
        public static void DecryptData(byte[] data, CommKeyPair keyPair, int startIndex = 6)
        {
            Debug.Assert(data != null && keyPair != null);
            byte k = (byte)(keyPair.key1 ^ keyPair.key2);
            // XOR undoes itself, so the same key pair and startIndex turn 0x36 back into 0x10.
            for (int i = startIndex; i < data.Length - 1; ++i)
            {
                data[i] = (byte)(data[i] ^ k);
            }
        }

        /// <summary>
        /// Parse a integrated data list to EQGroup object
        /// </summary>
        /// <param name="data"></param>
        /// <param name="pointer"></param>
        /// <param name="eqGroup"></param>
        protected static void ParseDataList2EQGroup(short[] data, ref int pointer, EQGroup eqGroup)
        {
            // Reads currEQIndex and eqPassIndex, then five shorts per band, advancing pointer by 2
            // + 5 × eqBandCount. Ten bands move it by 52. pointer is passed by ref so that
            // consecutive groups read one after another, and the field order has to match
            // AppendEQGroup2DataBuffer.
            Debug.Assert(data != null && eqGroup != null);
            eqGroup.currEQIndex = data[pointer++];
            eqGroup.eqPassIndex = data[pointer++];
            for (int i = 0; i < eqGroup.eqBandCount; ++i)
            {
                eqGroup.eqList[i].typeIndex = data[pointer++];
                eqGroup.eqList[i].freqIndex = data[pointer++];
                eqGroup.eqList[i].gainIndex = data[pointer++];
                eqGroup.eqList[i].qIndex_ = data[pointer++];
                eqGroup.eqList[i].sIndex_ = data[pointer++];
            }
        }

        /// <summary>
        /// Parse a integrated data list to DEQGroup object
        /// </summary>
        /// <param name="data"></param>
        /// <param name="pointer"></param>
        /// <param name="deqGroup"></param>
		protected static void ParseDataList2DEQGroup(short[] data, ref int pointer, DEQGroup deqGroup)
		{
			// Reads one short and then twelve per band, so pointer moves by 1 + 12 × eqBandCount.
			// The scalar fields go into initV.
			Debug.Assert(data != null && deqGroup != null);
			deqGroup.currEQIndex = data[pointer++];
			for (int i = 0; i < deqGroup.eqBandCount; ++i)
			{
				deqGroup.deqList[i].deqIsPass.initV = data[pointer++];
				deqGroup.deqList[i].typeIndex = data[pointer++];
				deqGroup.deqList[i].freqIndex = data[pointer++];
				deqGroup.deqList[i].gainIndex = data[pointer++];
				deqGroup.deqList[i].qIndex_ = data[pointer++];
				deqGroup.deqList[i].sIndex_ = data[pointer++];
				deqGroup.deqList[i].deqCM.initV = data[pointer++];
				deqGroup.deqList[i].attack.initV = data[pointer++];
				deqGroup.deqList[i].release.initV = data[pointer++];
				deqGroup.deqList[i].threshold.initV = data[pointer++];
				deqGroup.deqList[i].ratio.initV = data[pointer++];
				deqGroup.deqList[i].deqDM.initV = data[pointer++];
			}
		}

        private static byte[] DataList2ByteList(List<short> dataList)
        {
            // Produces the same little-endian pairs as ShortList2ByteList but returns an array.
            List<byte> data = new List<byte>();
            foreach (var item in dataList)
            {
                data.Add(GetLowByte(item));
                data.Add(GetHighByte(item));
            }
            return data.ToArray();
        }

        /// <summary>
        /// Yield a short list by read response buffer
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        protected static short[] GetModuleData2ShortList(byte[] buffer)
        {
            List<short> list = new List<short>();

            // The bound Length - 2 keeps the trailing checksum out. An 11-byte buffer yields two
            // shorts, from bytes 6..9.
            for (int i = (int)DataFrame.ValidDataStartIndex; i < buffer.Length - 2; i += 2)
            {
                list.Add(GetShortFromDualBytes(buffer, i));
            }
            return list.ToArray();
        }

        /// <summary>
        /// Append a EQGroup data to a data list
        /// </summary>
        /// <param name="data"></param>
        /// <param name="eqGroup"></param>
        protected static void AppendEQGroup2DataBuffer(List<short> data, EQGroup eqGroup)
        {
            Debug.Assert(data != null && eqGroup != null);

            // Writes the fields in the same order ParseDataList2EQGroup reads them, for every
            // entry in eqList.
            data.Add(eqGroup.currEQIndex);
            data.Add(eqGroup.eqPassIndex);
            foreach (var eq in eqGroup.eqList)
            {
                data.Add(eq.typeIndex);
                data.Add(eq.freqIndex);
                data.Add(eq.gainIndex);
                data.Add(eq.qIndex_);
                data.Add(eq.sIndex_);
            }
        }

        protected static void AppendDEQGroup2DataBuffer(List<short> data, DEQGroup deqGroup)
        {
            Debug.Assert(data != null && deqGroup != null);

            data.Add(deqGroup.currEQIndex);
            foreach (EQ eq in deqGroup.eqList)
            {
                // Every entry must be a DEQ, or the cast throws InvalidCastException. This method
                // writes the current .v values, while the parser fills initV.
                DEQ deq = (DEQ)eq;
                data.Add(deq.deqIsPass.v);
                data.Add(deq.typeIndex);
                data.Add(deq.freqIndex);
                data.Add(deq.gainIndex);
                data.Add(deq.qIndex_);
                data.Add(deq.sIndex_);
                data.Add(deq.deqCM.v);
                data.Add(deq.attack.v);
                data.Add(deq.release.v);
                data.Add(deq.threshold.v);
                data.Add(deq.ratio.v);
                data.Add(deq.deqDM.v);
            }
        }

        private static byte[] EQ2ByteBuffer(EQ eq)
        {
            // Six shorts, with eq.index first, make 12 bytes. That fills the 19-byte frame of
            // GetWriteEQParamCmd exactly.
            return ShortList2ByteList(new List<short> { eq.index,
                eq.typeIndex, eq.freqIndex, eq.gainIndex, eq.qIndex_, eq.sIndex_}).ToArray();

        }

        protected static void AppendZeros2DataBuffer(List<short> data, int length)
        {
            // Appends length zero shorts. A length of 0 adds nothing.
            short[] zeros = new short[length];
            data.AddRange(zeros);
        }

        /// <summary>
        /// Check current command type
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static CommCmdType CheckCommCmdType(byte[] data)
        {
            Debug.Assert(data != null);
            // Byte 3 is read only if the frame has at least five bytes. Shorter frames are
            // Unknown.
            if (data.Length > (int)DataFrame.ModuleIndex)
            {
                if (data[(int)DataFrame.CmdTypeIndex] == ReadCmd)
                {
                    return CommCmdType.Read;
                }
                else if (data[(int)DataFrame.CmdTypeIndex] == WriteCmd)
                {
                    return CommCmdType.Write;
                }
            }
            return CommCmdType.Unknown;
        }
#region check receive data with CS

        public static bool CheckWriteResponseIsOk(List<byte> bytes)
        {
            byte[] data = bytes.ToArray();
            // A write is acknowledged only by exactly the two bytes FE BB. Extra or missing bytes
            // give false.
            if (data.Length == 2
                   && data[0] == 0xFE
                   && data[1] == 0xBB)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// check the read data if it is correct with CS
        /// </summary>
        /// <param name="byteArray"></param>
        /// <returns></returns>
        protected static bool CheckReadResponseIsOk(byte[] byteArray)
        {
            Debug.Assert(byteArray != null);
            int length = byteArray.Length;
            // Requires the header byte and enough bytes for the length the frame declares, then
            // compares the checksums. Bytes past the declared length are ignored.
            if (length >= ReadResponseMinLength
                && byteArray[(int)DataFrame.HeaderIndex] == Header)
            {
                int cmdLength = byteArray[(int)DataFrame.LengthIndex] + 3;
                if (cmdLength <= length)
                {
                    int checkByteIndex = cmdLength - 1;
                    byte originalCs = byteArray[checkByteIndex];
                    // Copying to exactly cmdLength bytes makes CalcCheckSum, which treats the last
                    // index as the checksum slot, line up with the frame's own checksum byte.
                    byte[] cmdDataBytes = new byte[cmdLength];
                    Array.Copy(byteArray, 0, cmdDataBytes, 0, cmdLength);
                    byte checkedCs = CalcCheckSum(cmdDataBytes);
                    if (checkedCs == originalCs)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// check a complete pack is arriving
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static bool CheckReadResponseIsCompleted(List<byte> bytes)
        {
            byte[] dataArray = bytes.ToArray();
            int length = dataArray.Length;
            if (length >= ReadResponseMinLength
                && dataArray[(int)DataFrame.HeaderIndex] == Header)
            {
                // Only checks that a whole frame has arrived. It does not check the checksum,
                // which is left to the parser.
                int cmdLength = dataArray[(int)DataFrame.LengthIndex] + 3;
                if (cmdLength <= length)
                {
                    return true;
                }
            }
            return false;
        }

        private static void GenCheckSum(byte[] data)
        {
            // Overwrites the last byte, so it must be called after every other byte is final.
            data[data.Length - 1] = CalcCheckSum(data);
        }

        // CS(Check Byte) = LOW BYTE OF (header + bytes [3] .. [n-2]) XOR identity byte
        private static byte CalcCheckSum(byte[] data)
        {
            // The header plus bytes 3..n-2 are summed. The identity and length bytes are not
            // added, and the identity is XORed in at the end. For FC 31 04 A0 0A 30 the sum is
            // 0x1D6, the low byte 0xD6, and 0xD6 XOR 0x31 = 0xE7.
            int sum = data[0];
            for (int i = 3; i <= data.Length - 2; i++)
            {
                sum += data[i];
            }
            byte sumByByte = (byte)(sum & 0xFF);
            return (byte)(sumByByte ^ data[1]);
        }
#endregion

        #region bytes convert
        private static List<byte> ShortList2ByteList(List<short> datas)
        {
            List<byte> list = new List<byte>();
            foreach (var data in datas)
            {
                list.Add(GetLowByte(data));
                list.Add(GetHighByte(data));
            }
            return list;
        }


        /// <summary>
        /// Get a short value from 2 bytes
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        protected static short GetShortFromDualBytes(byte[] bytes, int index = 0)
        {
            // Needs two bytes starting at index and otherwise returns -1. Bytes 34 12 give 0x1234
            // = 4660.
            if (index < bytes.Length - 2 + 1) // [index ~ index + SingleDataSize - 1]
            {
                short lowByte = bytes[index];
                short highByte = bytes[index + 1];
                // The cast to short gives the sign, so bytes 00 80 give 32768, which becomes
                // -32768.
                return (short)(lowByte + (highByte << 8));
            }
            else
            {
                return -1;
            }
        }



		protected static uint GetUintFromQuadBytes(byte[] bytes, int index = 0)
		{
			// Needs four bytes starting at index and otherwise returns 0xFFFFFFFF.
			if (index < bytes.Length - DualDataSize + 1) // [index ~ index + DualDataSize - 1]
			{
				// Shifting a byte of 0x80 or more by 24 gives a negative int, and the uint cast
				// brings the bit pattern back. Bytes 01 00 00 80 give 0x80000001.
				return (uint)(bytes[index + 0] + (bytes[index + 1] << 8) + (bytes[index + 2] << 16) + (bytes[index + 3] << 24));
			}
			else
			{
				return 0xFFFFFFFF;
			}
		}

		// Calculate the check code while request activation code
		private static ushort CalcCheckCode(ushort c1, ushort c2, ushort c3, ushort c4)
		{
			// Each step wraps at 16 bits. Inputs (1, 2, 3, 4) give t1 = 2, t2 = 3, t3 = 7 and a
			// result of 9.
			ushort t1 = (ushort)(c1 ^ c3);
			ushort t2 = (ushort)(c1 + t1);
			ushort t3 = (ushort)(t2 ^ c4);
			return (ushort)(t3 + c2);
		}

		#endregion
		#region bytes buffer relate
		/// <summary>
		/// Get the unsigned low byte of an short data
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static byte GetLowByte(short value)
		{
			// For -2 (0xFFFE) this gives 0xFE.
			return (byte)(value & 0xFF);
		}
		/// <summary>
		/// Get the unsigned height byte of an short data
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static byte GetHighByte(short value)
		{
			// The shift keeps the sign, and the mask still gives a single byte, so -2 gives 0xFF.
			return (byte)(value >> 8 & 0xFF);
		}
		#endregion
		#endregion
	}
}
