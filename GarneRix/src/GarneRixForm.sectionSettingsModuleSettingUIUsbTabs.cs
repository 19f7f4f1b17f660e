/*
 * Reloads a connected device's settings and decides which reader panels of the module tab apply to
 * it. InitUI refreshes the system and application settings on CliClient, builds the PID list and
 * the Fn, If and Cn settings from the VID/PID the application reports, and builds FicManager from
 * them. It then redraws the tab and resets its pending flags. Each Setup method attaches a panel
 * only when CliClient.APPSETTINGS holds at least one of that panel's settings, and each Init
 * method pushes those settings into the panel attached by the matching Setup call. The Close
 * methods report whether a panel is attached. Every lookup reads CliClient.APPSETTINGS, so
 * InitUI's refresh decides what the later calls see.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using DraveDor.Mx5Xml.Mx5XmlConfigurations;

using CydaNex.CydaNexService;

using DraveDor.Mx5Profile;

using Mx5Manager.Mx5Settings;
using Mx5Manager.Mx5FIC;

namespace GarneRix
{
    public partial class GarneRixForm : Form
    {
        public partial class ModuleSettingUI
        {
            /// <summary>
            /// Rebuilds the module state from the client and then refreshes the tab. If CliClient
            /// is null, or the application reports no VID/PID setting, FicManager is neither built
            /// nor cleared and keeps whatever value it had. SrlProfile and the flags at the end are
            /// reset on every call.
            /// </summary>
            public void InitUI()
            {
                // Cleared whether or not a client is connected, so no profile from a previous
                // device survives a reload.
                SrlProfile = null;

                if (CliClient != null)
                {
                    // Both refreshes come before any lookup, because every GetSetting call in this
                    // file reads CliClient.APPSETTINGS as it stands after them.
                    CliClient.RetrieveSysSettings();
                    CliClient.RetrieveAppSettings();

                    // get vid pid from app;
                    Mx5SettingKey key = new Mx5SettingKey(Mx5SettingVidPid.SSID, Mx5SettingVidPid.SINDEX);
                    // The as cast yields null both when the setting is absent and when the factory
                    // returns another type. Everything else in this block depends on vidpid, so a
                    // missing VID/PID skips the whole FicManager setup.
                    Mx5SettingVidPid vidpid = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, key) as Mx5SettingVidPid;
                    if (vidpid != null)
                    {
                        //FillVidPidListFromApp
                        Mx5SettingVidPidList1 vidpids_1 = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, 
                            new Mx5SettingKey(Mx5SettingVidPidList1.SSID, Mx5SettingVidPidList1.SINDEX)) as Mx5SettingVidPidList1;
                        Mx5SettingVidPidList2 vidpids_2 = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                            new Mx5SettingKey(Mx5SettingVidPidList2.SSID, Mx5SettingVidPidList2.SINDEX)) as Mx5SettingVidPidList2;
                        List<uint> pids;
                        // Picks the PID list source. With neither list reported, the list is the
                        // current VIDPID followed by any old PIDs that XmlConfig knows for it.
                        // With both lists, the two are merged. With only one, Merge is still used
                        // and gets null in place of the missing list, so one-list and two-list
                        // cases go through the same code.
                        if (vidpids_1 == null && vidpids_2 == null)
                        {
                            // The current VIDPID is added first, so it always heads this list
                            // ahead of the old PIDs.
                            pids = new List<uint>();
                            pids.Add(vidpid.VIDPID);
                            // GetOldPidList may return null, which leaves the list with the single
                            // current VIDPID.
                            List<uint> oldpids = XmlConfig.GetOldPidList(vidpid.VIDPID);
                            if (oldpids != null)
                            {
                                foreach (uint oldpid in oldpids)
                                {
                                    pids.Add(oldpid);
                                }
                            }
                        }
                        else if (vidpids_1 != null && vidpids_2 != null)
                        {
                            pids = Mx5VidPidList.Merge(vidpids_1.VIDPIDS, vidpids_2.VIDPIDS);
                        }
                        else
                        {
                            // Exactly one of the two lists is null at this point, because
                            // both-null and both-present were handled above.
                            if (vidpids_2 == null)
                            {
                                pids = Mx5VidPidList.Merge(vidpids_1.VIDPIDS, null);
                            }
                            else
                            {
                                pids = Mx5VidPidList.Merge(null, vidpids_2.VIDPIDS);
                            }
                        }

                        // Factroy
                        Mx5SettingFn fn = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                            new Mx5SettingKey(Mx5SettingFn.SSID, Mx5SettingFn.SINDEX)) as Mx5SettingFn;
                        // When the application reports no Fn setting, a default is built locally.
                        // In this default and the If and Cn defaults below, the length argument
                        // equals the byte array's length: here 8 bytes, four pairs each ending in
                        // 0x81.
                        if (fn == null)
                        {
                            fn = new Mx5SettingFn(new Mx5BL3Profile(new Mx5BL3ProfileID(Mx5SettingFn.SSID),
                                new Mx5TLV(0x24, 8, new byte[] { 2, 0x81, 3, 0x81, 4, 0x81, 5, 0x81 })));
                        }

                        // Interface
                        Mx5SettingIf ifFnKeyboard = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                            new Mx5SettingKey(Mx5SettingIf.SSID, Mx5SettingIf.SINDEX)) as Mx5SettingIf;
                        // A default If setting exists only for eight VIDPID values in two groups
                        // of four. The two group defaults differ only in their first byte, 2 in
                        // the first group and 4 in the second. Any other VIDPID leaves
                        // ifFnKeyboard null, and FicManager is then set to null below.
                        if (ifFnKeyboard == null)
                        {
                            if (vidpid.VIDPID == 0x09809199 ||
                                vidpid.VIDPID == 0x09809201 ||
                                vidpid.VIDPID == 0x09809301 ||
                                vidpid.VIDPID == 0x09809141)
                            {
                                ifFnKeyboard = new Mx5SettingIf(new Mx5BL3Profile(new Mx5BL3ProfileID(Mx5SettingIf.SSID),
                                    new Mx5TLV(0x24, 6, new byte[] { 2, 0x81, 3, 0x81, 8, 0x81 })));
                            }
                            else if (vidpid.VIDPID == 0x0980919A ||
                                 vidpid.VIDPID == 0x09809214 ||
                                 vidpid.VIDPID == 0x09809317 ||
                                 vidpid.VIDPID == 0x09809157)
                            {
                                ifFnKeyboard = new Mx5SettingIf(new Mx5BL3Profile(new Mx5BL3ProfileID(Mx5SettingIf.SSID),
                                    new Mx5TLV(0x24, 6, new byte[] { 4, 0x81, 3, 0x81, 8, 0x81 })));
                            }
                        }

                        // Interface
                        Mx5SettingCn interfaceNumber = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                            new Mx5SettingKey(Mx5SettingCn.SSID, Mx5SettingCn.SINDEX)) as Mx5SettingCn;
                        // The Cn default is chosen per VIDPID from the same eight values. Its
                        // bytes come in triples ending in 0x81. Within each matching pair, the
                        // first-group value uses 2 as the middle byte where the second-group value
                        // uses 4, while the 4, 8, 0x81 triple is shared by both of the longest
                        // forms. Any other VIDPID leaves interfaceNumber null.
                        if (interfaceNumber == null)
                        {
                            if (vidpid.VIDPID == 0x09809199)
                            {
                                interfaceNumber = new Mx5SettingCn(new Mx5BL3Profile(new Mx5BL3ProfileID(Mx5SettingCn.SSID),
                                    new Mx5TLV(0x24, 12,
                                        new byte[] { 2, 2, 0x81, 3, 2, 0x81, 4, 8, 0x81, 5, 2, 0x81 })));
                            }
                            else if (vidpid.VIDPID == 0x0980919A)
                            {
                                interfaceNumber = new Mx5SettingCn(new Mx5BL3Profile(new Mx5BL3ProfileID(Mx5SettingCn.SSID),
                                    new Mx5TLV(0x24, 12,
                                        new byte[] { 2, 4, 0x81, 3, 4, 0x81, 4, 8, 0x81, 5, 4, 0x81 })));
                            }
                            else if (vidpid.VIDPID == 0x09809201)
                            {
                                // A single-triple default, so the length argument is 3.
                                interfaceNumber = new Mx5SettingCn(new Mx5BL3Profile(new Mx5BL3ProfileID(Mx5SettingCn.SSID),
                                    new Mx5TLV(0x24, 3,
                                        new byte[] { 5, 2, 0x81 })));
                            }
                            else if (vidpid.VIDPID == 0x09809214)
                            {
                                interfaceNumber = new Mx5SettingCn(new Mx5BL3Profile(new Mx5BL3ProfileID(Mx5SettingCn.SSID),
                                    new Mx5TLV(0x24, 3,
                                        new byte[] { 5, 4, 0x81 })));
                            }
                            else if (vidpid.VIDPID == 0x09809301)
                            {
                                interfaceNumber = new Mx5SettingCn(new Mx5BL3Profile(new Mx5BL3ProfileID(Mx5SettingCn.SSID),
                                    new Mx5TLV(0x24, 6,
                                        new byte[] { 2, 2, 0x81, 5, 2, 0x81 })));
                            }
                            else if (vidpid.VIDPID == 0x09809317)
                            {
                                interfaceNumber = new Mx5SettingCn(new Mx5BL3Profile(new Mx5BL3ProfileID(Mx5SettingCn.SSID),
                                    new Mx5TLV(0x24, 6,
                                        new byte[] { 2, 4, 0x81, 5, 4, 0x81 })));
                            }
                            else if (vidpid.VIDPID == 0x09809141)
                            {
                                // Same bytes as the 0x09809301 default.
                                interfaceNumber = new Mx5SettingCn(new Mx5BL3Profile(new Mx5BL3ProfileID(Mx5SettingCn.SSID),
                                    new Mx5TLV(0x24, 6,
                                        new byte[] { 2, 2, 0x81, 5, 2, 0x81 })));
                            }
                            else if (vidpid.VIDPID == 0x09809157)
                            {
                                // Same bytes as the 0x09809317 default.
                                interfaceNumber = new Mx5SettingCn(new Mx5BL3Profile(new Mx5BL3ProfileID(Mx5SettingCn.SSID),
                                    new Mx5TLV(0x24, 6,
                                        new byte[] { 2, 4, 0x81, 5, 4, 0x81 })));
                            }
                        }
                        
                        // FicManager is built only when all five inputs are present, and Update
                        // runs right after construction. Any missing input sets FicManager to
                        // null, so code that reads it has to check for null.
                        if (vidpid != null && pids != null && fn != null && ifFnKeyboard != null && interfaceNumber != null)
                        {
                            FicManager = new Mx5FicManager(fn, ifFnKeyboard, interfaceNumber, vidpid.VIDPID, pids);
                            FicManager.Update();
                        }
                        else
                        {
                            FicManager = null;
                        }
                    }
                }

                // Update UI
                InitFlag = true;
                // InitFlag is true only while these refresh calls run and is set false again after
                // them. CleanUpUI runs before UpdateUI so that controls from the previous load are
                // cleared before the new values are drawn.
                CleanUpUI();
                UpdateUI();
                UpdateUI_AllCurrentUsbChannelsUsedLabel();
                UpdateUI_ModuleInformationLabel();
                // Forces the tab page to repaint after the label updates above.
                ModuleTabPage.Update();
                // Reboot, new-firmware and factory-default requests are all reset after every
                // reload, so none carries over from the previous device state.
                RebootFlag = 0;
                NewFwFlag = false;
                LoadFactoryDefault = false;
                InitFlag = false;
            }

            #region MSR
            /// <summary>
            /// Attaches the MSR panel when the application reports an MSR read or MSR dump setting.
            /// The parameter shares the field's name, so this. is what writes the field; the
            /// caller's reference is never reassigned. On failure the field is cleared and false is
            /// returned. CliClient is dereferenced without a check, so it must not be null.
            /// </summary>
            public bool SetupMsrUI(ref MsrSettingUI MsrSettingUi)
            {
                Mx5SettingMsrRead msrread = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, 
                    new Mx5SettingKey(Mx5SettingMsrRead.SSID, Mx5SettingMsrRead.SINDEX)) as Mx5SettingMsrRead;

                Mx5SettingMsrDump msrdump = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, 
                    new Mx5SettingKey(Mx5SettingMsrDump.SSID, Mx5SettingMsrDump.SINDEX)) as Mx5SettingMsrDump;

                if (msrread != null || msrdump != null)
                {
                    this.MsrSettingUi = MsrSettingUi;
                    // Host links the panel back to this object, and it is set only on the success
                    // path.
                    MsrSettingUi.Host = this;
                    return true;
                }
                this.MsrSettingUi = null;
                return false;
            }

            /// <summary>
            /// Does nothing unless SetupMsrUI attached a panel. The panel gets the client first,
            /// then Fn and Cn as found (either may be null), then each optional MSR setting that is
            /// present, in the order read, dump, ss, es, cr.
            /// </summary>
            public void InitMsrUI()
            {
                if (MsrSettingUi != null)
                {
                    MsrSettingUi.UpdateClient(CliClient);

                    Mx5SettingFn fn = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, 
                        new Mx5SettingKey(Mx5SettingFn.SSID, Mx5SettingFn.SINDEX)) as Mx5SettingFn;
                    Mx5SettingCn interfaceNumber = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                        new Mx5SettingKey(Mx5SettingCn.SSID, Mx5SettingCn.SINDEX)) as Mx5SettingCn;
                    MsrSettingUi.UpdateUI(fn, interfaceNumber);

                    Mx5SettingMsrRead msrread = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                        new Mx5SettingKey(Mx5SettingMsrRead.SSID, Mx5SettingMsrRead.SINDEX)) as Mx5SettingMsrRead;
                    if (msrread != null)
                    {
                        MsrSettingUi.UpdateUI(msrread);
                    }

                    Mx5SettingMsrDump msrdump = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                        new Mx5SettingKey(Mx5SettingMsrDump.SSID, Mx5SettingMsrDump.SINDEX)) as Mx5SettingMsrDump;
                    if (msrdump != null)
                    {
                        MsrSettingUi.UpdateUI(msrdump);
                    }

                    Mx5SettingMsrSs msrss = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                        new Mx5SettingKey(Mx5SettingMsrSs.SSID, Mx5SettingMsrSs.SINDEX)) as Mx5SettingMsrSs;
                    if (msrss != null)
                    {
                        MsrSettingUi.UpdateUI(msrss);
                    }

                    Mx5SettingMsrEs msres = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                        new Mx5SettingKey(Mx5SettingMsrEs.SSID, Mx5SettingMsrEs.SINDEX)) as Mx5SettingMsrEs;
                    if (msres != null)
                    {
                        MsrSettingUi.UpdateUI(msres);
                    }

                    Mx5SettingMsrCr msrcr = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                        new Mx5SettingKey(Mx5SettingMsrCr.SSID, Mx5SettingMsrCr.SINDEX)) as Mx5SettingMsrCr;
                    if (msrcr != null)
                    {
                        MsrSettingUi.UpdateUI(msrcr);
                    }
                }
            }
            /// <summary>
            /// Only reports whether an MSR panel is attached. The field and the panel are left
            /// unchanged.
            /// </summary>
            public bool CloseMsrUI()
            {
                return MsrSettingUi != null;
            }
            #endregion //MSR

            #region BARCODE
            /// <summary>
            /// Attaches the barcode panel when the first or second read sequence or the daylight
            /// setting is present. The two read-sequence lookups are kept as base Mx5Setting
            /// values, because only their presence matters here.
            /// </summary>
            public bool SetupBarcodeUI(ref BarcodeSettingUI BarcodeSettingUi)
            {
                Mx5Setting readSeq = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                    new Mx5SettingKey(Mx5SettingBarcodeReadSequence.FIRST_READ_SEQ_SSID, Mx5SettingBarcodeReadSequence.FIRST_READ_SEQ_SINDEX));
                Mx5Setting secondreadSeq = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                    new Mx5SettingKey(Mx5SettingBarcodeReadSequence.SECOND_READ_SEQ_SSID, Mx5SettingBarcodeReadSequence.SECOND_READ_SEQ_SINDEX));
                Mx5SettingBarcodeDaylight daylight = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                    new Mx5SettingKey(Mx5SettingBarcodeDaylight.SSID, Mx5SettingBarcodeDaylight.SINDEX)) as Mx5SettingBarcodeDaylight;

                if (readSeq != null || secondreadSeq != null || daylight != null)
                {
                    this.BarcodeSettingUi = BarcodeSettingUi;
                    BarcodeSettingUi.Host = this;
                    return true;
                }
                this.BarcodeSettingUi = null;
                return false;
            }

            /// <summary>
            /// Does nothing unless SetupBarcodeUI attached a panel. After the client and the Fn/Cn
            /// pair, it collects up to four read-sequence settings and passes two combined
            /// read-sequence objects, then daylight, then the optional ss, es and cr settings.
            /// </summary>
            public void InitBarcodeUI()
            {
                if (BarcodeSettingUi != null)
                {
                    BarcodeSettingUi.UpdateClient(CliClient);

                    Mx5SettingFn fn = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                        new Mx5SettingKey(Mx5SettingFn.SSID, Mx5SettingFn.SINDEX)) as Mx5SettingFn;
                    Mx5SettingCn interfaceNumber = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                        new Mx5SettingKey(Mx5SettingCn.SSID, Mx5SettingCn.SINDEX)) as Mx5SettingCn;
                    BarcodeSettingUi.UpdateUI(fn, interfaceNumber);

                    // seqList keeps the found sequences in order first, second, third, fourth and
                    // skips missing ones. For example, if only the first and third exist, it holds
                    // two entries: first, then third. The third and fourth sequences are looked up
                    // only here, not in SetupBarcodeUI.
                    List<Mx5Setting> seqList = new List<Mx5Setting>();
                    Mx5Setting setting = null;
                    setting = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                            new Mx5SettingKey(Mx5SettingBarcodeReadSequence.FIRST_READ_SEQ_SSID, Mx5SettingBarcodeReadSequence.FIRST_READ_SEQ_SINDEX));
                    if (setting != null)
                    {
                        seqList.Add(setting);
                    }

                    setting = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                            new Mx5SettingKey(Mx5SettingBarcodeReadSequence.SECOND_READ_SEQ_SSID, Mx5SettingBarcodeReadSequence.SECOND_READ_SEQ_SINDEX));
                    if (setting != null)
                    {
                        seqList.Add(setting);
                    }

                    setting = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                            new Mx5SettingKey(Mx5SettingBarcodeReadSequence.THIRD_READ_SEQ_SSID, Mx5SettingBarcodeReadSequence.THIRD_READ_SEQ_SINDEX));
                    if (setting != null)
                    {
                        seqList.Add(setting);
                    }

                    setting = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                            new Mx5SettingKey(Mx5SettingBarcodeReadSequence.FOURTH_READ_SEQ_SSID, Mx5SettingBarcodeReadSequence.FOURTH_READ_SEQ_SINDEX));
                    if (setting != null)
                    {
                        seqList.Add(setting);
                    }


                    // Both combined objects are built from the same seqList and differ only in the
                    // SSID passed, first here and second below.
                    Mx5SettingBarcodeReadSequence readSeq = new Mx5SettingBarcodeReadSequence(Mx5SettingBarcodeReadSequence.FIRST_READ_SEQ_SSID, seqList);
                    if (readSeq != null)
                    {
                        BarcodeSettingUi.UpdateUI(readSeq);
                    }

                    Mx5SettingBarcodeReadSequence secondReadSeq = new Mx5SettingBarcodeReadSequence(Mx5SettingBarcodeReadSequence.SECOND_READ_SEQ_SSID, seqList);
                    if (secondReadSeq != null)
                    {
                        BarcodeSettingUi.UpdateUI(secondReadSeq);
                    }

                    Mx5SettingBarcodeDaylight daylight = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                    new Mx5SettingKey(Mx5SettingBarcodeDaylight.SSID, Mx5SettingBarcodeDaylight.SINDEX)) as Mx5SettingBarcodeDaylight;
                    // daylight is passed without a null check, so this UpdateUI overload receives
                    // null when the application reports no daylight setting.
                    BarcodeSettingUi.UpdateUI(daylight);

                    Mx5SettingBarcodeSs barcodess = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                        new Mx5SettingKey(Mx5SettingBarcodeSs.SSID, Mx5SettingBarcodeSs.SINDEX)) as Mx5SettingBarcodeSs;
                    if (barcodess != null)
                    {
                        BarcodeSettingUi.UpdateUI(barcodess);
                    }

                    Mx5SettingBarcodeEs barcodees = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                        new Mx5SettingKey(Mx5SettingBarcodeEs.SSID, Mx5SettingBarcodeEs.SINDEX)) as Mx5SettingBarcodeEs;
                    if (barcodees != null)
                    {
                        BarcodeSettingUi.UpdateUI(barcodees);
                    }

                    Mx5SettingBarcodeCr barcodecr = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                        new Mx5SettingKey(Mx5SettingBarcodeCr.SSID, Mx5SettingBarcodeCr.SINDEX)) as Mx5SettingBarcodeCr;
                    if (barcodecr != null)
                    {
                        BarcodeSettingUi.UpdateUI(barcodecr);
                    }
                }
            }
            /// <summary>
            /// Only reports whether a barcode panel is attached, leaving it in place.
            /// </summary>
            public bool CloseBarcodeUI()
            {
                return BarcodeSettingUi != null;
            }
            #endregion //BARCODE

            #region RFID

            /// <summary>
            /// Attaches the plain RFID panel when at least one of six RFID settings is present and
            /// Fn has no entry at D_RFID_LED_SWITCH_BIT_OFFSET. SetupRfidRwUI attaches its panel
            /// exactly when that entry exists, and both compute it the same way, so for the same
            /// settings at most one of the two RFID panels is attached.
            /// </summary>
            public bool SetupRfidUI(ref RfidSettingUI RfidSettingUi)
            {
                Mx5SettingFn fn = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                    new Mx5SettingKey(Mx5SettingFn.SSID, Mx5SettingFn.SINDEX)) as Mx5SettingFn;

                Mx5SettingRfidCali rfidCali = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, 
                    new Mx5SettingKey(Mx5SettingRfidCali.SSID, Mx5SettingRfidCali.SINDEX)) as Mx5SettingRfidCali;

                Mx5SettingRfidDataFormat rfidDataFormat = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                    new Mx5SettingKey(Mx5SettingRfidDataFormat.SSID, Mx5SettingRfidDataFormat.SINDEX)) as Mx5SettingRfidDataFormat;

                Mx5SettingRfidDataPadding rfidDataPadding = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                    new Mx5SettingKey(Mx5SettingRfidDataPadding.SSID, Mx5SettingRfidDataPadding.SINDEX)) as Mx5SettingRfidDataPadding;

                Mx5SettingRfidDump rfidDump = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                    new Mx5SettingKey(Mx5SettingRfidDump.SSID, Mx5SettingRfidDump.SINDEX)) as Mx5SettingRfidDump;

                Mx5SettingRfidOps rfidOps = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                    new Mx5SettingKey(Mx5SettingRfidOps.SSID, Mx5SettingRfidOps.SINDEX)) as Mx5SettingRfidOps;

                Mx5SettingRfidRead rfidRead = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                    new Mx5SettingKey(Mx5SettingRfidRead.SSID, Mx5SettingRfidRead.SINDEX)) as Mx5SettingRfidRead;

                Mx5Fn rfidLedSwitch = null;
                // A missing Fn setting leaves rfidLedSwitch null, which counts as no LED switch
                // entry.
                if (fn != null)
                {
                    rfidLedSwitch = fn.GetFn(Mx5SettingFn.D_RFID_LED_SWITCH_BIT_OFFSET);
                }

                if ((rfidCali != null || rfidDataFormat != null || rfidDump != null || 
                    rfidOps != null || rfidRead != null || rfidDataPadding != null) && rfidLedSwitch == null)
                {
                    this.RfidSettingUi = RfidSettingUi;
                    RfidSettingUi.Host = this;
                    return true;
                }

                this.RfidSettingUi = null;
                return false;
            }

            /// <summary>
            /// Does nothing unless SetupRfidUI attached a panel. It pushes the client, the Fn/Cn
            /// pair and each RFID setting. Calibration, format, padding, dump and ops are pushed
            /// only when present.
            /// </summary>
            public void InitRfidUI()
            {
                if (RfidSettingUi != null)
                {
                    RfidSettingUi.UpdateClient(CliClient);

                    Mx5SettingFn fn = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, 
                        new Mx5SettingKey(Mx5SettingFn.SSID, Mx5SettingFn.SINDEX)) as Mx5SettingFn;
                    Mx5SettingCn interfaceNumber = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                        new Mx5SettingKey(Mx5SettingCn.SSID, Mx5SettingCn.SINDEX)) as Mx5SettingCn;
                    RfidSettingUi.UpdateUI(fn, interfaceNumber);
                    
                    Mx5SettingRfidCali rfidCali = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                        new Mx5SettingKey(Mx5SettingRfidCali.SSID, Mx5SettingRfidCali.SINDEX)) as Mx5SettingRfidCali;
                    if (rfidCali != null)
                    {
                        RfidSettingUi.UpdateUI(rfidCali);
                    }

                    Mx5SettingRfidDataFormat rfidDataFormat = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                        new Mx5SettingKey(Mx5SettingRfidDataFormat.SSID, Mx5SettingRfidDataFormat.SINDEX)) as Mx5SettingRfidDataFormat;
                    if (rfidDataFormat != null)
                    {
                        RfidSettingUi.UpdateUI(rfidDataFormat);
                    }

                    Mx5SettingRfidDataPadding rfidDataPadding = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                        new Mx5SettingKey(Mx5SettingRfidDataPadding.SSID, Mx5SettingRfidDataPadding.SINDEX)) as Mx5SettingRfidDataPadding;
                    if (rfidDataPadding != null)
                    {
                        RfidSettingUi.UpdateUI(rfidDataPadding);
                    }


                    Mx5SettingRfidDump rfidDump = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                        new Mx5SettingKey(Mx5SettingRfidDump.SSID, Mx5SettingRfidDump.SINDEX)) as Mx5SettingRfidDump;
                    if (rfidDump != null)
                    {
                        RfidSettingUi.UpdateUI(rfidDump);
                    }

                    Mx5SettingRfidOps rfidOps = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                        new Mx5SettingKey(Mx5SettingRfidOps.SSID, Mx5SettingRfidOps.SINDEX)) as Mx5SettingRfidOps;
                    if (rfidOps != null)
                    {
                        RfidSettingUi.UpdateUI(rfidOps);
                    }

                    Mx5SettingRfidRead rfidRead = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                        new Mx5SettingKey(Mx5SettingRfidRead.SSID, Mx5SettingRfidRead.SINDEX)) as Mx5SettingRfidRead;
                    // rfidRead is passed without a null check, so this overload receives null when
                    // the application reports no RFID read setting.
                    RfidSettingUi.UpdateUI(rfidRead);

                    // The parameterless update runs last, after every individual setting has been
                    // pushed.
                    RfidSettingUi.UpdateUI();
                }
            }
            /// <summary>
            /// Only reports whether the RFID panel is attached.
            /// </summary>
            public bool CloseRfidUI()
            {
                return RfidSettingUi != null;
            }

            /// <summary>
            /// Attaches the RFID R/W panel only when Fn has an entry at
            /// D_RFID_LED_SWITCH_BIT_OFFSET, which is the opposite of SetupRfidUI's condition. On
            /// success it also sets IsRWOn to true, which CloseRfidRwUI turns off again.
            /// </summary>
            public bool SetupRfidRwUI(ref RfidRWSettingUI RfidRWSettingUi)
            {
                Mx5SettingFn fn = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                    new Mx5SettingKey(Mx5SettingFn.SSID, Mx5SettingFn.SINDEX)) as Mx5SettingFn;

                Mx5SettingCn interfaceNumber = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                    new Mx5SettingKey(Mx5SettingCn.SSID, Mx5SettingCn.SINDEX)) as Mx5SettingCn;

                Mx5Fn rfidLedSwitch = null;
                if (fn != null)
                {
                    rfidLedSwitch = fn.GetFn(Mx5SettingFn.D_RFID_LED_SWITCH_BIT_OFFSET);
                }

                if (rfidLedSwitch != null)
                {
                    this.RfidRWSettingUi = RfidRWSettingUi;
                    RfidRWSettingUi.Host = this;
                    RfidRWSettingUi.IsRWOn = true;
                    return true;
                }

                this.RfidRWSettingUi = null;
                return false;
            }

            /// <summary>
            /// Does nothing unless SetupRfidRwUI attached a panel, and also does nothing without a
            /// VID/PID setting. In that case, unlike the other Init methods, even the Fn/Cn update
            /// is skipped. Otherwise it finds the serial port name for the R/W interface and passes
            /// it, followed by Fn and Cn.
            /// </summary>
            public void InitRfidRwUI()
            {
                if (RfidRWSettingUi != null)
                {
                    Mx5SettingVidPid vidpid = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                        new Mx5SettingKey(Mx5SettingVidPid.SSID, Mx5SettingVidPid.SINDEX)) as Mx5SettingVidPid;

                    Mx5SettingFn fn = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, 
                        new Mx5SettingKey(Mx5SettingFn.SSID, Mx5SettingFn.SINDEX)) as Mx5SettingFn;
                    Mx5SettingCn interfaceNumber = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                        new Mx5SettingKey(Mx5SettingCn.SSID, Mx5SettingCn.SINDEX)) as Mx5SettingCn;

                    if (vidpid != null)
                    {
                        // Only the low 16 bits of VIDPID are used, as four uppercase hex digits.
                        // For example, 0x12345678 becomes "5678", and XmlConfig maps that string
                        // and the "VRS1_R/W" label to the interface number used to ask the client
                        // for its port name.
                        byte interfaceOffset = XmlConfig.GetInterfaceNumber(((uint)vidpid.VIDPID & 0x0000FFFF).ToString("X4"), "VRS1_R/W");
                        string portInfoString = CliClient.GetComPortName(interfaceOffset);

                        int tmp1 = portInfoString.IndexOf("(");    // find the position of "(" and ")";
                        int tmp2 = portInfoString.IndexOf(")");
                        string portString = "";
                        // The port name is the text between the first "(" and the first ")". For
                        // example, "Device (COM7)" gives "COM7". If either bracket is missing,
                        // portString stays empty and the empty string is still passed to the
                        // panel.
                        if (tmp1 >= 0 && tmp2 >= 0)
                        {
                            // Moves past "(" so the substring starts at the first character inside
                            // the brackets, and its length tmp2 - tmp1 stops just before ")".
                            tmp1++;         // char count
                            portString = portInfoString.Substring(tmp1, tmp2 - tmp1);
                        }

                        RfidRWSettingUi.UpdateUI(portString);
                        RfidRWSettingUi.UpdateUI(fn, interfaceNumber);
                    }
                    
                }
            }
            /// <summary>
            /// Turns IsRWOn off but keeps the field reference. The return value only reports
            /// whether an R/W panel was attached.
            /// </summary>
            public bool CloseRfidRwUI()
            {
                if (RfidRWSettingUi != null)
                {
                    RfidRWSettingUi.IsRWOn = false;
                }
                return RfidRWSettingUi != null;
            }
            #endregion //RFID

            #region EM
            /// <summary>
            /// Attaches the EM panel when any of the four EM settings (format, padding, dump, ops)
            /// is present. Otherwise it clears the field and returns false, following the same
            /// pattern as the other Setup methods.
            /// </summary>
            public bool SetupEmUI(ref EmSettingUI EmSettingUi)
            {
                Mx5SettingEmDataFormat emDataFormat = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, 
                    new Mx5SettingKey(Mx5SettingEmDataFormat.SSID, Mx5SettingEmDataFormat.SINDEX)) as Mx5SettingEmDataFormat;
                
                Mx5SettingEmDataPadding emDataPadding = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS,
                    new Mx5SettingKey(Mx5SettingEmDataPadding.SSID, Mx5SettingEmDataPadding.SINDEX)) as Mx5SettingEmDataPadding;

                Mx5SettingEmDump emDump = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, 
                    new Mx5SettingKey(Mx5SettingEmDump.SSID, Mx5SettingEmDump.SINDEX)) as Mx5SettingEmDump;
                
                Mx5SettingEmOps emOps = Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, 
                    new Mx5SettingKey(Mx5SettingEmOps.SSID, Mx5SettingEmOps.SINDEX)) as Mx5SettingEmOps;

                if (emDataFormat != null || emDump != null || emOps != null || emDataPadding != null)
                {
                    this.EmSettingUi = EmSettingUi;
                    EmSettingUi.Host = this;
                    return true;
                }

                this.EmSettingUi = null;
                return false;
            }
            #endregion //EM
        }
    }
}
