/*
 * Reads a reader's settings blocks through an Mx5SrlMaster and keeps them split into per-block
 * lists of setting parts. It also keeps values derived from them: channel outputs, interface
 * status, installed modules from the hardware ID, and the active channel PID. Construction and
 * BindMaster first ask the master to fetch current settings, then parse only if at least one of
 * the four blocks came back. changeChannel and SaveSettings write changes back through the master,
 * and Settings2FilePrep reassembles the lists into whole blocks. SrlChannel maps a PID string to a
 * channel name and number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraveDor.Mx5Protocol;


namespace DraveDor.Mx5Profile
{
    public struct SrlChannel
    {
        string pid;
        int channelNum;
        string channelName;

        /// <summary>
        /// Every field is assigned before getChannel because a struct constructor cannot call an
        /// instance method until all fields are set. An unknown PID keeps the name null and the
        /// number -1, and ToString then gives " (pid)".
        /// </summary>
        public SrlChannel(string pid)
        {
            this.pid = pid;
            channelName = null;
            channelNum = -1;
            getChannel();
        }

        public string PID
        {
            get
            {
                return pid;
            }
        }

        public int CHANNEL_NUM
        {
            get
            {
                return channelNum;
            }
        }

        void getChannel()
        {
            if (pid == "9117")
            {
                channelName = "VRS1";
                channelNum = 0;
            }
            if (pid == "8117")
            {
                channelName = "BT_COM";
                channelNum = 1;
            }
            // Three PIDs share the BT_KB channel, number 2.
            if (pid == "8101" || pid == "9051" || pid == "9050")
            {
                channelName = "BT_KB";
                channelNum = 2;
            }
            if (pid == "810E")
            {
                channelName = "VRS1-BT_COM";
                channelNum = 3;
            }
        }

        public override string ToString()
        {
            return channelName + " (" + pid + ")";
        }
    }

    public class Mx5SRLProfile
    {
        Mx5SrlMaster master;
        List<byte[]> genSettings;
        List<byte[]> msrSettings;
        List<byte[]> camSettings;
        List<byte[]> rfidSettings;
        /// <summary>
        /// Filled only by Settings2FilePrep, and it holds whole blocks rather than the separate
        /// parts kept in the lists above.
        /// </summary>
        List<byte[]> currentSettings;
        List<string> channelPidList;

        byte[] channelOutputs;
        int channelNum;
        string channelPID;
        bool willDeviceReboot;
        int[] modules;
        int[] devicesStatus;
        byte[] hwId;

        public Mx5SRLProfile(Mx5SrlMaster in_master)
        {
            genSettings = new List<byte[]>();
            msrSettings = new List<byte[]>();
            camSettings = new List<byte[]>();
            rfidSettings = new List<byte[]>();
            currentSettings = new List<byte[]>();
            channelPidList = new List<string>();
            channelOutputs = null;
            hwId = null;
            modules = null;
            channelPID = null;
            devicesStatus = null;
            master = in_master;

            retrieveSettings();

            if (master.GENBLOCK != null || master.CAMBLOCK != null || master.MSRBLOCK != null || master.RFIDBLOCK != null)
            {
                initProfile();
            }
            else
                Console.WriteLine("No blocks found");
        }

        /// <summary>
        /// Order matters. setGeneral fills genSettings[1] and channelNum, which getChannelOutputs,
        /// getDeviceStatus and initChannelPid read. hwId must be parsed before getDeviceModules,
        /// which returns null without it.
        /// </summary>
        void initProfile()
        {
            setGeneral();
            setMSR();
            setBarcode();
            setRfid();
            getChannelOutputs();
            hwId = master.parseHwID();
            modules = getDeviceModules();
            devicesStatus = getDeviceStatus();
            initChannelPid();
        }

        /// <summary>
        /// currentSettings is left alone here; Settings2FilePrep clears and rebuilds it.
        /// </summary>
        void clearProfile()
        {
            genSettings.Clear();
            msrSettings.Clear();
            camSettings.Clear();
            rfidSettings.Clear();
            channelPidList.Clear();
        }

        /// <summary>
        /// Switches to another master and reparses from scratch. The clear is needed because the
        /// set methods append to the lists rather than replace them.
        /// </summary>
        public void BindMaster(Mx5SrlMaster master)
        {
            this.master = master;
            clearProfile();
            retrieveSettings();
            if (master.GENBLOCK != null || master.CAMBLOCK != null || master.MSRBLOCK != null || master.RFIDBLOCK != null)
                initProfile();
            else
                Console.WriteLine("No blocks found");
        }

        /// <summary>
        /// The list always offers 9117 and 8101. Example: a channelNum equal to
        /// SecurityChannel.BT_KB selects 8101; any value other than VRS1 or BT_KB falls back to
        /// 9117.
        /// </summary>
        void initChannelPid()
        {
            channelPidList.Clear();
            channelPidList.Add("9117");
            channelPidList.Add("8101");

            if (channelNum == (int)SecurityChannel.VRS1)
            {
                channelPID = "9117";
                return;
            }
            else if (channelNum == (int)SecurityChannel.BT_KB)
            {
                channelPID = "8101";
                return;
            }
            else
                channelPID = "9117";
        }

        public void RebootDevice()
        {
            if (willDeviceReboot)
                master.reboot();
        }

        public K9JSrlMaster SRLMASTER
        {
            get
            {
                // Null when the bound master is any other kind.
                if (master is K9JSrlMaster)
                    return (K9JSrlMaster)master;
                else
                    return null;
            }
        }

        public byte[] HWID
        {
            get
            {
                return hwId;
            }
        }

        public int[] MODULES
        {
            get
            {
                return modules;
            }
        }

        public int[] DEVICE_STATUS
        {
            get
            {
                return devicesStatus;
            }
        }

        public List<byte[]> GEN_SETTINGS
        {
            get
            {
                return genSettings;
            }
        }

        public List<byte[]> MSR_SETTINGS
        {
            get
            {
                return msrSettings;
            }
        }

        public List<byte[]> CAM_SETTINGS
        {
            get
            {
                return camSettings;
            }
        }

        public List<byte[]> RFID_SETTINGS
        {
            get
            {
                return rfidSettings;
            }
        }

        public List<byte[]> CURRENT_SETTINGS
        {
            get
            {
                return currentSettings;
            }
        }

        public List<string> CHANNEL_PIDLIST
        {
            get
            {
                return channelPidList;
            }
        }

        public byte[] CHANNEL_OUTPUTS
        {
            get
            {
                return channelOutputs;
            }
        }

        public int CHANNEL_NUM
        {
            get
            {
                return channelNum;
            }
        }

        public string CHANNEL_PID
        {
            get
            {
                return channelPID;
            }
        }

       

        /// <summary>
        /// Saves the channel output into channelOutputs variable.
        /// </summary>
        void getChannelOutputs()
        {
            List<byte> temp = new List<byte>();
            // Index 1 is the com interface part added by setGeneral. Its odd bytes 3, 5, 7 and 9
            // hold the channel of each output, the same positions changeChannel writes.
            // channelOutputs stays null when that part is missing.
            byte[] setting = genSettings.ElementAt(1);
            if (setting == null)
            {
                return;
            }

            temp.Add(setting[3]);//channel output for usb hid
            temp.Add(setting[5]);//channel output for usb com
            temp.Add(setting[7]);//channel output for ps2
            temp.Add(setting[9]);//channel output for rs232
            channelOutputs = temp.ToArray();
        }


        void setGeneral()
        {
            // Parts are added even when null, so the list positions stay fixed at general 0, com
            // interface 1 and LED 2. channelNum keeps its prior value when the com interface is
            // missing.
            byte[] general_setting = master.parseGenSettings(0, 1);
            byte[] comInterface = master.parseGenSettings(1, 1);
            byte[] ledControl = master.parseGenSettings(2, 1);
            if (comInterface != null)
            {
                channelNum = comInterface[3];//we're assuming that USB_HID,COM,PS2 has also the same setting
            }
            //we add in the order of General, comInterface, ledControl
            genSettings.Add(general_setting);
            genSettings.Add(comInterface);
            genSettings.Add(ledControl);
        }

        void setMSR()
        {
            // Part 0 is not requested. The list holds parts 1 to 5 at positions 0 to 4, and null
            // parts are kept so the positions stay fixed.
            byte[] isoSetting = master.parseMsrSettings(1);
            byte[] tkaSetting = master.parseMsrSettings(2);
            byte[] tkbSetting = master.parseMsrSettings(3);
            byte[] tkcSetting = master.parseMsrSettings(4);
            byte[] formattingSetting = master.parseMsrSettings(5);

            msrSettings.Add(isoSetting);
            msrSettings.Add(tkaSetting);
            msrSettings.Add(tkbSetting);
            msrSettings.Add(tkcSetting);
            msrSettings.Add(formattingSetting);
        }

        void setBarcode()
        {
            // Each part is added even if null; Settings2FilePrep then leaves out the whole camera
            // block.
            byte[] decodingTime = master.parseCamSettings(0);
            byte[] barcodeType = master.parseCamSettings(1);
            byte[] formattingSetting = master.parseCamSettings(2);
            camSettings.Add(decodingTime);
            camSettings.Add(barcodeType);
            camSettings.Add(formattingSetting);
        }

        void setRfid()
        {
            // Same pattern as the camera block: four parts at fixed positions 0 to 3, with nulls
            // kept.
            byte[] rfidType = master.parseRfidSettings(0);
            byte[] operatingFrequency = master.parseRfidSettings(1);
            byte[] suppressDataOutput = master.parseRfidSettings(2);
            byte[] formatting = master.parseRfidSettings(3);
            rfidSettings.Add(rfidType);
            rfidSettings.Add(operatingFrequency);
            rfidSettings.Add(suppressDataOutput);
            rfidSettings.Add(formatting);
        }

        public byte getCmdAdjust(byte cmdByte)
        {
            // Example: 0x5A gives 0x0A here and 0x05 from getCmd.
            return (byte)(cmdByte & 0x0f);//get the lsb
        }

        public byte getCmd(byte cmdByte)
        {
            return (byte)((cmdByte & 0xf0) >> 4);//get the msb
        }

        void retrieveSettings()
        {
            // Runs before the block checks in the constructor and BindMaster, which test the
            // master's blocks after this fetch.
            master.getCurrentSettings();
        }

        #region device checkers
        int[] getDeviceModules()
        {
            int msrInstalled = 0;
            int rfidInstalled = 0;
            int ledInstalled = 0;
            int btInstalled = 0;
            int usbInstalled = 0;
            int ps2Installed = 0;
            int camInstalled = 0;
            int[] temp;

            // Without a hardware ID there is nothing to decode; modules then stays null, and
            // isModuleInstalled cannot be used.
            if (hwId == null)
            {
                return null;
            }

            if (master is K9JSrlMaster)
            {
                int[] mods = new int[System.Enum.GetValues(typeof(MODS)).Length];
                int hwidValue = 0;

                // Packs the ID bytes big-endian into one int. Example: {0x00, 0x01, 0x70, 0x00}
                // gives 0x00017000, whose bits 12 to 14 read 7 in the next step.
                for (int i = 0; i < hwId.Length; i++)
                {
                    hwidValue <<= 8;
                    hwidValue += hwId[i];
                }

                int result = (hwidValue & 0x00007000) >> 12;
                switch (result)
                {
                    case (int)HWID_PROCESSORS.ARM1176:
                        mods[(int)MODS.BT_HID] = 2;//BT_KB(HID)+BT_COM
                        break;
                    case (int)HWID_PROCESSORS.ARM922:
                        mods[(int)MODS.BT_HID] = 1;//BT_KB(HID)
                        break;
                    case (int)HWID_PROCESSORS.ZENRATOR08:
                        mods[(int)MODS.VRS1] = 1;
                        break;
                    case (int)HWID_PROCESSORS.ZENRATOR15:
                        mods[(int)MODS.WIFI_MODS] = 1;
                        break;
                }

                // Bits 18 to 20. MSR and MSR_EMV both count as one BT_COM module; any other value
                // is stored as it is.
                result = (hwidValue & 0x001C0000) >> 18;
                switch (result)
                {
                    case (int)HWID_BT_SECURITY.MSR://intentional fall through
                    case (int)HWID_BT_SECURITY.MSR_EMV:
                        mods[(int)MODS.BT_COM] = 1;
                        break;
                    default:
                        mods[(int)MODS.BT_COM] = result;
                        break;
                }

                // Bits 15 to 17 pick the battery kind; other values leave both battery flags at 0.
                result = (hwidValue & 0x00038000) >> 15;
                switch (result)
                {
                    case (int)HWID_BATTERY.LIPO2100MAH:
                        mods[(int)MODS.RECHARGEABLE_BATTERY_INSTALLED] = 1;
                        break;
                    case (int)HWID_BATTERY.LIPO3200MAH:
                        mods[(int)MODS.ENHANCED_BATTERY_INSTALLED] = 1;
                        break;
                }

                result = (hwidValue & 0x00E00000) >> 21;
                if (result == (int)HWID_SERIAL_INTERFACE.RS232)
                    mods[(int)MODS.RS232_INSTALLED] = 1;

                // Of the low three bits only bit 0 is tested. A nonzero value in bits 3 to 5 then
                // marks a unit without a keyboard.
                result = (hwidValue & 0x7);
                if ((result & 0x1) == 1)
                    mods[(int)MODS.KB_LAYOUT_INSTALLED] = 1;

                result = (hwidValue & 0x38) >> 3;
                if (result > 0)
                    mods[(int)MODS.HAS_NO_KB] = 1;

                // The reader modules, from the same fields as K9JBITMASKS (as the main page shows them)
                mods[(int)MODS.MSR] = (hwidValue & (int)K9JBITMASKS.MAG) >> (int)K9JHWIDSHIFTS.MAG;
                mods[(int)MODS.BARCODE] = (hwidValue & (int)K9JBITMASKS.CAM) >> (int)K9JHWIDSHIFTS.CAM;
                mods[(int)MODS.RFID] = (hwidValue & (int)K9JBITMASKS.RFID) >> (int)K9JHWIDSHIFTS.RFID;
                // BLUETOOTH mirrors the BT_HID count, which is 0, 1 or 2.
                mods[(int)MODS.BLUETOOTH] = mods[(int)MODS.BT_HID];

                temp = mods;
            }
            else
            {
                // Other masters use single bits of hwId[2] and bit 0 of hwId[1]. The MSR and RFID
                // fields take two bits each, so they range from 0 to 3. The returned order is cam,
                // ps2, usb, bt, led, rfid, msr.
                msrInstalled = (hwId[2] & 0x03);
                rfidInstalled = (hwId[2] & 0x0c) >> 2;
                ledInstalled = (hwId[2] & 0x10) >> 4;
                btInstalled = (hwId[2] & 0x20) >> 5;
                usbInstalled = (hwId[2] & 0x40) >> 6;
                ps2Installed = (hwId[2] & 0x80) >> 7;
                camInstalled = (hwId[1] & 0x01) >> 0;
                temp = new int[] { camInstalled, ps2Installed, usbInstalled, btInstalled, ledInstalled, rfidInstalled, msrInstalled };
            }
            return temp;
        }

        int[] getDeviceStatus()
        {
            int[] temp = new int[4];
            // Reads the even bytes 2, 4, 6 and 8 of the com interface part, which sit beside the
            // channel bytes at 3, 5, 7 and 9.
            byte[] comInterface = genSettings.ElementAt(1);
            if (comInterface == null)
            {
                return null;
            }

            temp[0] = comInterface[2];
            temp[1] = comInterface[4];
            temp[2] = comInterface[6];
            temp[3] = comInterface[8];

            return temp;
        }

        public bool isModuleInstalled(MODS mod)
        {
            // Requires the modules array from initProfile; any count above zero counts as
            // installed.
            if (modules[(int)mod] > 0)
                return true;
            else
                return false;
        }
        #endregion

        #region changers
        public void changeChannel(int channelNum)
        {
            // Builds a whole general block from freshly parsed parts. It restamps the hardware ID
            // and its CRC, sets one channel for all four outputs, and writes the result as block
            // type 1.
            crc16 crc = new crc16();
            byte[] hwidPacket = master.parseGenSettings(0, 2);
            byte[] comInterface = master.parseGenSettings(1, 2);
            byte[] ledPacket = master.parseGenSettings(2, 2);
            byte[] packet;

            if (master is K9JSrlMaster)
            {
                // For K9J the four ID bytes come first, and the CRC's high and low bytes follow at
                // 4 and 5. Example: a CRC of 0xBEEF stores 0xBE, then 0xEF.
                if (hwId.Length == 4)
                {
                    hwidPacket[0] = hwId[0];
                    hwidPacket[1] = hwId[1];
                    hwidPacket[2] = hwId[2];
                    hwidPacket[3] = hwId[3];
                }
                ushort csum = crc.calcCRC(hwId);
                hwidPacket[4] = Convert.ToByte(csum >> 8);
                hwidPacket[5] = Convert.ToByte(csum & 0xff);
            }
            else
            {
                // Other masters use a three-byte ID, with the CRC at 3 and 4.
                hwidPacket[0] = hwId[0];
                hwidPacket[1] = hwId[1];
                hwidPacket[2] = hwId[2];
                ushort csum = crc.calcCRC(hwId);
                hwidPacket[3] = Convert.ToByte(csum >> 8);
                hwidPacket[4] = Convert.ToByte(csum & 0xff);
            }

            // COMBINED_1_2 and any higher value store 0 in every channel byte. For a negative
            // channelNum, Convert.ToByte throws.
            if (channelNum >= (int)ChannelTypes.COMBINED_1_2)
            {
                comInterface[3] = Convert.ToByte(0);
                comInterface[5] = Convert.ToByte(0);
                comInterface[7] = Convert.ToByte(0);
                comInterface[9] = Convert.ToByte(0);
            }
            else
            {
                comInterface[3] = Convert.ToByte(channelNum);
                comInterface[5] = Convert.ToByte(channelNum);
                comInterface[7] = Convert.ToByte(channelNum);
                comInterface[9] = Convert.ToByte(channelNum);
            }

            // Parts are joined in the order hardware ID, com interface, LED, matching the order
            // setGeneral reads them.
            packet = new byte[hwidPacket.Length + comInterface.Length + ledPacket.Length];
            Buffer.BlockCopy(hwidPacket, 0, packet, 0, hwidPacket.Length);
            Buffer.BlockCopy(comInterface, 0, packet, (hwidPacket.Length), comInterface.Length);
            Buffer.BlockCopy(ledPacket, 0, packet, (hwidPacket.Length + comInterface.Length), ledPacket.Length);
            SaveSettings(packet, 1);
        }

        public void SaveSettings(byte[] data, int blockType)
        {
            // Null data or block type 0 is ignored without writing.
            if (data == null || blockType == 0)
                return;

            master.WriteBlock(data, blockType);
        }

        public void SaveSettings(byte[] block)
        {
            if (block == null)
                return;

            master.WriteBlock(block);
        }

        public void Settings2FilePrep()
        {
            // Joins each list's parts into one payload and wraps it as a block. CURRENT_SETTINGS
            // then holds general, MSR, camera and RFID at positions 0 to 3.
            Mx5SrlPacket packetCreator = new Mx5SrlPacket();
            // A block the unit did not give has null parts; it stays null, and a null block is
            // not written back.
            byte[] gen = genSettings.Contains(null) ? null : genSettings.SelectMany(a=>a).ToArray();
            byte[] msr = msrSettings.Contains(null) ? null : msrSettings.SelectMany(a=>a).ToArray();
            byte[] cam = camSettings.Contains(null) ? null : camSettings.SelectMany(a=>a).ToArray();
            byte[] rfid = rfidSettings.Contains(null) ? null : rfidSettings.SelectMany(a => a).ToArray();

            currentSettings.Clear();
            currentSettings.Add(gen == null ? null : packetCreator.CreateBlock(gen, (int)BlockTypes.GEN_BLOCK)); 
            currentSettings.Add(msr == null ? null : packetCreator.CreateBlock(msr, (int)BlockTypes.MSR_BLOCK)); 
            currentSettings.Add(cam == null ? null : packetCreator.CreateBlock(cam, (int)BlockTypes.CAM_BLOCK)); 
            currentSettings.Add(rfid == null ? null : packetCreator.CreateBlock(rfid, (int)BlockTypes.RFID_BLOCK)); 
        }
        #endregion
    }
}
