using System;
using System.Collections.Generic;
using Agilent.Dalvinor.MfgTools.MfgUtils;
using System.IO;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.SS.Interfaces;
using System.Configuration;
using System.Globalization;

namespace Agilent.Dalvinor.MfgTools.PsgUtils
{
    /// <summary>
    /// Static helpers that move calibration arrays between files and the instrument, set IQ
    /// modulator latches, check for firmware calibration failures and measure how sensitive a
    /// reading is to a setting. The constants below are passed as cal array and latch names.
    /// </summary>
    public class PsgUtilities
    {
        // array variables for Freq Nlin correction
        public const string FrequencyIndexArrayName = "RF CHAIN INDEX";
        public const string FrequencyIndexDcArrayName = "RF DC CHAIN INDEX";
        public const string SystemValuesArray = "SYSTEM VALUES";
        public const string IqFreqIndexArrayName = "IQ INDEX";
        public const string Iq20FreqIndexArrayName = "IQ20 INDEX";

        //ALC
        public const string AlcHighPowerCalArrayName = "ALC HIGH PWR CAL";
        public const string AlcModGainArrayName = "ALC MOD GAIN";
        public const string AlcModGain3ArrayName = "ALC MOD GAIN 3";
        public const string AlcModGainDc1ArrayName = "ALC MOD GAIN DC 1";
        public const string AlcModGainDc3ArrayName = "ALC MOD GAIN DC 3";
        public const string AlcModLinArrayName = "ALC MOD LIN";
        public const string AlcModLinDC1ArrayName = "ALC MOD LIN DC 1";
        public const string AlcModLinDC3ArrayName = "ALC MOD LIN DC 3";
        public const string AlcModBias1ArrayName = "ALC MOD BIAS 1";
        public const string AlcModBias2ArrayName = "ALC MOD BIAS 2";
        public const string AlcModBias3ArrayName = "ALC MOD BIAS 3";
        public const string AlcModBias4ArrayName = "ALC MOD BIAS 4";
        public const string AlcModBias5ArrayName = "ALC MOD BIAS 5";
        public const string AlcModBias6ArrayName = "ALC MOD BIAS 6";
        public const string AlcModBiasDc1ArrayName = "ALC MOD BIAS DC 1";
        public const string AlcModBiasDc2ArrayName = "ALC MOD BIAS DC 2";
        public const string AlcModBiasDc3ArrayName = "ALC MOD BIAS DC 3";
        public const string AlcModBiasDc4ArrayName = "ALC MOD BIAS DC 4";
        public const string AlcModBiasDc5ArrayName = "ALC MOD BIAS DC 5";
        public const string AlcModBiasDc6ArrayName = "ALC MOD BIAS DC 6";
        public const string AlcPowerLimitArrayName = "ALC POWER LIMIT";
        public const string AlcPowerLimitHPOptArrayName = "ALC POWER LIMIT 1EA";
        public const string AlcPowerLimitLbfOnArrayName = "ALC POWER LIMIT LBF ON";
        public const string AlcPowerLimitAttenProtectArrayName = "ALC POWER LIMIT ATTEN PROTECT";

        //Attenuator
        public const string AttenFreqIndexArrayName = "ATTEN FREQ INDEX";
        public const string Atten0db1ArrayName = "ATTEN 0DB 1";
        public const string Atten0db2ArrayName = "ATTEN 0DB 2";
        public const string Atten5dbArrayName = "ATTEN 5DB";
        public const string Atten10dbArrayName = "ATTEN 10DB";
        public const string Atten15dbArrayName = "ATTEN 15DB";
        public const string Atten20dbArrayName = "ATTEN 20DB";
        public const string Atten25dbArrayName = "ATTEN 25DB";

        //Low Band Fader
        public const string LbfStepAttenArrayName = "LBF STEP ATTEN";
        public const string Lbf16dBAttenCorrArrayName = "LB STEP ATTN 16DB CORR";
        public const string LbfFilterOffsCorrArrayName = "LB SWITCHED FILTER OFFS";
        public const string LbfFilterOffsIQCorrArrayName = "LB SWITCHED FILTER OFFS IQ";
        public const string LbModOffsDacSensArrayName = "LB MOD OFFSET DAC SENS";
        public const string LbPMaxArrayName = "LB PMAX";
        public const string LbPMaxLbfOnArrayName = "LB PMAX LBF ON";

        //IQ
        public const string IqBBAttenFreqCutoffArrayName = "IQ BB ATTEN FREQ CUTOFF";
        public const string IqMixerBiasArrayName = "IQ MIXER BIAS 1";
        public const string IqBoostArrayName = "IQ BOOST"; //One entry per cal freq
        public const string IqBoostLbfOnArrayName = ""; // One entry per standard freq
        public const string IqBoostH18ArrayName = ""; // One entry per standard freq
        public const string IqPowerFloorArrayName = "IQ PWR FLOOR";
        public const string IqPowerTargetIndexName = "IQ PWR TGT INDEX"; // One entry per standard freq
        public const string IqPowerTargetArrayName = "IQ PWR TGT";
        public const string IqPower1OverFCornerArrayName = "IQ PWR 1_F CORNER";

        //IQ20
        public const string Iq20MixerBias1ArrayName = "IQ 20 MIXER BIAS 1";

        //IQ20 Extra Cal
        public const string Iq20PreLevel1Name = "OUTPUT IQ 20 PRELEVEL 1";
        public const string Iq20Prelevel2Name = "OUTPUT IQ 20 PRELEVEL 2";
        public const string Iq20Prevell3Name = "OUTPUT IQ 20 PRELEVEL 3";

        //HBOut
        public const string AlcHiPwrCalArrayName = "ALC HIPWRCAL";
        public const string AlcGainCalArrayName = "ALC LEVEL DAC GAIN";
        public const string AlcOffsetCalArrayName = "ALC LEVEL DAC OFS";
        public const string AlcBreakpointCalArrayName = "ALC LOG BREAK PTS";
        public const string AlcDetOffsetCalArrayName = "ALC DETECTOR OFS";
        public const string GainAdjust1CalArrayName = "OUTPUT GAIN ADJUST 1";
        public const string GainAdjust2CalArrayName = "OUTPUT GAIN ADJUST 2";
        public const string GainAdjust3CalArrayName = "OUTPUT GAIN ADJUST 3";
        public const string GainAdjust4CalArrayName = "OUTPUT GAIN ADJUST 4";
        public const string GainAdjust5CalArrayName = "OUTPUT GAIN ADJUST 5";
        public const string GainAdjust6CalArrayName = "OUTPUT GAIN ADJUST 6";

        //samara hbout muxing support
        public const string OutputPrelevelArrayName = "OUTPUT PRELEVEL 3";

        //FM Gain calibration
        public const string FmPath1GainArrayName = "ANALOG FM MOD PATH 1 GAIN";
        public const string FmPath2GainArrayName = "ANALOG FM MOD PATH 2 GAIN";

        //LF as RF calibration
        public const string AnalogLfAsRfFreqArrayName = "ANALOG LF AS RF FREQ";
        public const string AnalogLfAsRfGainHighArrayName = "ANALOG LF AS RF GAIN HIGH";
        public const string AnalogLfAsRfGainLowArrayName = "ANALOG LF AS RF GAIN LOW";

        //Latch Assignments
        public const string LatchIQMuxAbusGainSelect = "IQM: ABUS_GAIN_SELECT";
        public const string LatchAttenSelect = "MID: ATTEN";
        public const string DacIOffsetCoarse = "IQM: COARSE_OFFSET_I_DAC";
        public const string DacQOffsetCoarse = "IQM: COARSE_OFFSET_Q_DAC";
        public const string DacLBPreLevelRef = "LBOUT: PRE_LEVEL_REF_DAC";
        public const string DacLBBurstMod = "LBOUT: BURST_MOD_OFFSET_DAC";
        public const string DacLBGainAdjust = "LBOUT: GAIN_ADJUST_DAC";
        public const string DacLBAlcModGain = "LBOUT: ALC_MOD_DRIVER_BIAS/GAIN_DAC";
        public const string DacLBAlcModOffset = "LBOUT: ALC_MOD_OFFSET_DAC";
        public const string DacHBAlcModGain = "ALC: ALCMODGAIN_DAC";
        public const string DacHBAlcModBias = "ALC: ALCMOD_BIAS_DAC";
        public const string DacHBAlcModLin = "ALC: ALCMOD_LIN_DAC";
        public const string DacALCLvl = "ALC: LVL_DAC";
        public const string LatchAlcDetLvlX25SelectLo = "ALC: L_DETLVLX25";
        public const string LatchLbfStepAtten = "LBF: STEP_ATTEN";
        public const string DacAlcHighPower = "ALC: HIPWRCAL_DAC";
        public const string DacAlclogBreak = "ALC: LOG_BRKPT_DAC";
        /// <summary>
        /// Same latch name as DacALCLvl, so both constants address the same latch.
        /// </summary>
        public const string DacAlclLevel = "ALC: LVL_DAC"; // Possible duplicate
        public const string DacAlcDetOffset = "ALC: DET_OFS_DAC";
        public const string DacAlcPwrLimit = "ALC: PWR_LIMIT_DAC";
        public const string LatchIQ20Rev = "MID: IQ20_FPGA_REV";
        public const string IQ20GainAdj = "MID: IQ20_GAIN_ADJUST_DAC";
        //ABUS
        public const string AbusI4GModOut = "IQM: 4G_MOD_OUT_I_ABUS";
        public const string AbusQ4GModOut = "IQM: 4G_MOD_OUT_Q_ABUS";
        public const string AbusAlcDetLvl = "ALC: DET_LVL_ABUS";
        public const string AbusPowRef1 = "ALC: POW_REF1_ABUS";
        public const string AbusAlcInt = "ALC: INT_OUT_ABUS";
        public const string AbusCpuAcom = "CPU: ACOM_ABUS";
        public const string AbusIQ20TC672RF = "MID: IQ20_TC672RF_ABUS";

        /// <summary>
        /// Reads the first comma-separated field of each line as a double and sends the whole list
        /// as the named cal array in one write. Fields after the first comma are ignored. The
        /// do-while reads a line before testing EndOfStream, so the file must hold at least one
        /// line. A field that is not a number throws FormatException.
        /// </summary>
        public static void DownloadDefaultArray(IPsgAdjustment dut, string readFileLocation, string calArrayName)
        {
            FileStream inFileStream = new FileStream(readFileLocation, FileMode.Open, FileAccess.Read);
            using StreamReader inFileStreamReader = new StreamReader(inFileStream);

            List<double> calArray = new List<double>();
            string readLine;
            do
            {
                readLine = inFileStreamReader.ReadLine();
                string[] fields =  readLine.Split(',');
                // Invariant culture means "1.5" parses the same on any machine locale, and a
                // decimal comma would be taken as a field separator anyway.
                calArray.Add(Convert.ToDouble(fields[0],System.Globalization.CultureInfo.InvariantCulture));
            }
            while (!inFileStreamReader.EndOfStream);
            inFileStreamReader.Close();

            dut.WriteCalArray(calArrayName, calArray);

        }

        /// <summary>
        /// Parses the file the same way as DownloadDefaultArray, but writes only entries whose line
        /// index lies in startIndex..stopIndex inclusive, one WriteCal per element. For example,
        /// startIndex 2 and stopIndex 4 on a 10-line file write indices 2, 3 and 4. Indices past
        /// the last line are never written.
        /// </summary>
        public static void DownloadCsvArrayIndexRange(IPsgAdjustment dut, string readFileLocation, string calArrayName, int startIndex, int stopIndex)
        {
            FileStream inFileStream = new FileStream(readFileLocation, FileMode.Open, FileAccess.Read);
            using StreamReader inFileStreamReader = new StreamReader(inFileStream);

            List<double> calArray = new List<double>();
            string readLine;
            do
            {
                readLine = inFileStreamReader.ReadLine();
                string[] fields = readLine.Split(',');
                calArray.Add(Convert.ToDouble(fields[0], System.Globalization.CultureInfo.InvariantCulture));
            }
            while (!inFileStreamReader.EndOfStream);
            inFileStreamReader.Close();

            // Line index in the file is used as the element index in the cal array. Elements
            // outside the range are not written by this method.
            for (int indx = 0; indx < calArray.Count; indx++)
            {
                if (indx >= startIndex && indx <= stopIndex)
                    dut.WriteCal(calArrayName, indx, calArray[indx]);
            }
            // Runs once after the element writes, even when startIndex is greater than stopIndex
            // and nothing was written.
            dut.StoreCal(calArrayName);


        }

        /// <summary>
        /// Writes one value per line with the current culture's number format and overwrites any
        /// existing file. The download methods parse with invariant culture, so a file round-trips
        /// only where the decimal separator is '.'.
        /// </summary>
        public static void WriteCalArrayToFile(IPsgAdjustment dut, string writeFileLocation, List<double> calArray)
        {
            StreamWriter outFileStreamWriter = new StreamWriter(writeFileLocation);

            for (int indx = 0; indx < calArray.Count; indx++)
            {
                outFileStreamWriter.WriteLine(calArray[indx]);
            }

            outFileStreamWriter.Close();
        }

        /// <summary>
        /// Sends the high-power override only when option 1EU is absent and the model number does
        /// not contain "67D". Otherwise nothing is written. '&amp;' does not short-circuit, so
        /// ModelNumber is read even when the option is present.
        /// </summary>
        public static void EnableOption1EU(IPsgAdjustment dut)
        {
            if (!dut.OptionPresent("1EU") & !dut.ModelNumber.Contains("67D"))  // Has no high power amp and it's not a 67D
            {
                dut.WriteDevice(":DIAGnostic:SN?");
                // GenerateAuthCode requires exactly 10 characters, which is why padding and line
                // ends are trimmed.
                string serialNumber = dut.ReadDevice().Trim(); // save the serial number to use in generating the authorization code later

                double challenge;
                dut.QueryDevice(":DIAGnostic:POWer:OVERride:CHALlenge?", out challenge); // query the instrument for the high-power enable challenge
                // The reply is read as a double and truncated to uint. A challenge of 0 makes
                // GenerateAuthCode throw ArgumentException.
                uint challengeInt = (uint)challenge;                                       // make sure the challenge is a unsigned integer

                LicenseHash hash = new LicenseHash();
                // Setting the key here means GenerateAuthCode never reads a key file.
                hash.InitLicenseKey(LicenseKeyNotObfuscated.LicenseKey); // initialize the hash with the license key, make sure to keep the license key secret!

                // generate the authorization code for the high-power and write it to the high-power enable register
                uint authCode = hash.GenerateAuthCode(dut.ModelNumber, serialNumber, challengeInt);  // generate the algorithm authorization code for the high-power register write
                // The uint is appended as plain decimal digits with no separators.
                string writeText = ":DIAGnostic:POWer:OVERride " + authCode;                          // build instrument code string
                dut.WriteDevice(writeText);                                                           // write the authorization code to the high-power register
            }
        }

        /// <summary>
        /// Writes IQ modulator latches for the requested state. Only the default branch writes the
        /// full baseline. The other two cases write just their own latches on top of whatever is
        /// already set, as their comments describe additions to DEFAULT. Any value other than the
        /// two named cases gets the DEFAULT configuration.
        /// </summary>
        public static void InitIqMux(IPsgAdjustment Instrument, IqInitState initCondition)
        {
            switch (initCondition)
            {
                case IqInitState.CAL_DAC_TO_LB_MODULATOR:
                    //In addition to the DEFAULT configuration, this configuration adds
                    //                connections to allow the user to check alignment of the IQ modulator.

                    //In addition to all of the configuration changes made by the DEFAULT state
                    //the following changes are made:
                    //Set OFFSET_CAL_ON bit to 0 to allow Coarse and Fine DAC outputs to Cal_I and Cal_Q ports
                    Instrument.WriteLatch("IQM: OFFSET_CAL_ON_L", 0);
                    break;

                case IqInitState.EXT_IN_MOD:

                    //In this configuration
                    //OUTPUT signal GOES TO --> Path 1 Modulator
                    //EXTIN_I/Q signal GOES TO --> Path 2 Modulator
                    //IQ MODULATOR OUTPUT GOES TO --> Mod Out, via switch

                    //.Set PATH1_SEL to EXT_IN        
                    Instrument.WriteLatch("IQM: PATH1_SEL", 2);

                    //.Set PATH1_I_GAIN and PATH1_Q_GAIN to full gain
                    //.Set Path 1 IQ gain to 1.
                    Instrument.WriteLatch("IQM: PATH1_I_GAIN", 63);
                    Instrument.WriteLatch("IQM: PATH1_Q_GAIN", 63);

                    //.Configure all summers to sum signals from their respective sources
                    Instrument.WriteLatch("IQM: SUM_SW1", 0);
                    Instrument.WriteLatch("IQM: SUM_SW2", 0);
                    Instrument.WriteLatch("IQM: SUM_SW3", 0);
                    Instrument.WriteLatch("IQM: SUM_SW4", 0);

                    //.Set IQ_POL_SEL for an I+jQ modulator output
                    Instrument.WriteLatch("IQM: IQ_POL_SEL", 0);
                    break;

                default:
                    //.Set all Coarse and Fine offset DACs to mid level

                    Instrument.WriteLatch("IQM: EXT_IN_I_OFFSET_DAC", 8192);
                    Instrument.WriteLatch("IQM: EXT_IN_Q_OFFSET_DAC", 8192);
                    Instrument.WriteLatch("IQM: PATH1_I_FINE_ADJ_DAC", 8192);
                    Instrument.WriteLatch("IQM: PATH1_Q_FINE_ADJ_DAC", 8192);
                    Instrument.WriteLatch("IQM: PATH2_I_FINE_ADJ_DAC", 8192);
                    Instrument.WriteLatch("IQM: PATH2_Q_FINE_ADJ_DAC", 8192);
                    Instrument.WriteLatch("IQM: EXT_OUT_I_FINE_ADJ_DAC", 8192);
                    Instrument.WriteLatch("IQM: EXT_OUT_Q_FINE_ADJ_DAC", 8192);
                    Instrument.WriteLatch("IQM: EXT_OUT_I_OFFSET_DAC", 8192);
                    Instrument.WriteLatch("IQM: EXT_OUT_Q_OFFSET_DAC", 8192);
                    Instrument.WriteLatch("IQM: EXT_OUT_I_BAR_OFFSET_DAC", 8192);
                    Instrument.WriteLatch("IQM: EXT_OUT_Q_BAR_OFFSET_DAC", 8192);
                    Instrument.WriteLatch("IQM: I_RMS_OFFSET_ADJ_DAC", 8192);
                    Instrument.WriteLatch("IQM: Q_RMS_OFFSET_ADJ_DAC", 8192);
                    Instrument.WriteLatch("IQM: CW_BIAS_I_DAC", 8192);
                    Instrument.WriteLatch("IQM: CW_BIAS_Q_DAC", 8192);

                    //.Set Cal DACs to mid level
                    Instrument.WriteLatch("IQM: CAL_I_DAC", 2048);
                    Instrument.WriteLatch("IQM: CAL_Q_DAC", 2048);
                    Instrument.WriteLatch(DacIOffsetCoarse, 8192);
                    Instrument.WriteLatch(DacQOffsetCoarse, 8192);
                    Instrument.WriteLatch("IQM: FINE_OFFSET_I_DAC", 2048);
                    Instrument.WriteLatch("IQM: FINE_OFFSET_Q_DAC", 2048);

                    //.Configure the Path 1 and Path2 sources connect digital 0s
                    Instrument.WriteLatch("IQM: PATH1_SEL", 5);
                    Instrument.WriteLatch("IQM: PATH2_SEL", 5);

                    //.Configure all summers to sum the signals from their respective sources
                    Instrument.WriteLatch("IQM: SUM_SW1", 3);
                    Instrument.WriteLatch("IQM: SUM_SW2", 3);
                    Instrument.WriteLatch("IQM: SUM_SW3", 3);
                    Instrument.WriteLatch("IQM: SUM_SW4", 3);

                    //.Set IQ_POL_SEL for an I+jQ modulator output (normal polarity)
                    Instrument.WriteLatch("IQM: IQ_POL_SEL", 1);



                    //.Configure modulator outputs to feed through the filter
                    Instrument.WriteLatch("IQM: EXT_OUT_SEL", 3);

                    //.Set all gains to minimum gain
                    Instrument.WriteLatch("IQM: PATH1_I_GAIN", 0);
                    Instrument.WriteLatch("IQM: PATH1_Q_GAIN", 0);
                    Instrument.WriteLatch("IQM: PATH2_I_GAIN", 0);
                    Instrument.WriteLatch("IQM: PATH2_Q_GAIN", 0);
                    Instrument.WriteLatch("IQM: EXT_OUT_I_GAIN", 0);
                    Instrument.WriteLatch("IQM: EXT_OUT_Q_GAIN", 0);

                    //.Set BB attenuator state to lowband mode
                    Instrument.WriteLatch("IQM: IQ_ATT_SEL", 1);

                    //.Set CAL_ON bit to 0 to constantly update H band ALC offset
                    Instrument.WriteLatch("IQM: CAL_ON", 0);

                    //.Set OFFSET_CAL_ON bit to 1 to turn off Cal DAC outputs
                    Instrument.WriteLatch("IQM: OFFSET_CAL_ON_L", 1);

                    //.Set Z600_SEL for 50ohm mode (not 600 ohm)
                    Instrument.WriteLatch("IQM: Z600_SEL", 0);

                    //.Configure LO buffer output amplifiers to 'drift cancel off' state
                    Instrument.WriteLatch("IQM: DRIFT_CANCEL_INTG_SEL", 3);
                    Instrument.WriteLatch("IQM: DRIFT_CANCEL_SEL", 0);

                    //.Configure LO buffer as normal in-phase
                    Instrument.WriteLatch("IQM: CAL_I_POL_SEL", 0);
                    Instrument.WriteLatch("IQM: CAL_Q_POL_SEL", 0);

                    //.Set ABUS_GAIN sel for CPU control of I modulator outputs
                    Instrument.WriteLatch("IQM: ABUS_GAIN_SEL", 1);

                    //.Ensure that fader does not interfere with autocal
                    Instrument.WriteLatch("IQM: FADER_ON", 0);

                    //.Ensure that external output port is routed to ALC
                    Instrument.WriteLatch("IQM: EXT_OUT_FILTER_ON", 0);
                    break;
            }
        }

        /// <summary>
        /// Returns true when bit 0 of the questionable-calibration condition register is set, or
        /// when any queued firmware error contains "CALIBRATION FAILURE". A failed query leaves the
        /// result unchanged instead of throwing. Every queued error is read, so errors other than
        /// calibration ones are consumed here and not reported.
        /// </summary>
        public static bool IqFwCalFailed(IPsgAdjustment Instrument)
        {
            bool failed = false;
            try
            {
                int resultVal;

                Instrument.QueryDevice("STATus:QUEStionable:CALibration:CONDition?", out resultVal);
                // Only bit 0 is tested. For example, a condition value of 6 gives false and 7
                // gives true.
                failed = (resultVal & 1) == 1;
            }
            catch
            {
                //No cal fail bit, then no failures
            }

            //Are there any FW error messages
            try
            {
                // ToUpper makes both substring tests case-insensitive. A SCPI reply such as +0,"No
                // error" ends the loop.
                string firmwareError = Instrument.GetError().ToUpper();
                while (firmwareError.IndexOf("NO ERROR") == -1)
                {
                    if (firmwareError.IndexOf("CALIBRATION FAILURE") > -1)
                        failed = true;
                    firmwareError = Instrument.GetError().ToUpper();
                }
            }
            catch
            {
                //No errors, or error queue read bug
            }

            return failed;
        }
		/// <summary>
		/// Measures how much the reading moves when the setting is lowered by settingDelta, then
		/// restores the original setting. Returns before minus after, so readings of 2.0 then 1.5
		/// return 0.5. If a measurement or ApplySetting throws, the lowered setting stays applied.
		/// </summary>
		public static double SettingDeltaMeas(Meas measObj, Setting settingObj, double settingDelta)
		{
			double setting = settingObj.ReadSetting();

			// Waits MeasDelay_ms before each reading. This first wait also covers any change made
			// just before the call.
			MiscUtils.sleep(measObj.MeasDelay_ms);

			double measBefore = measObj.MakeMeas();

			double newSetting = setting - settingDelta;
			settingObj.ApplySetting(newSetting);

			MiscUtils.sleep(measObj.MeasDelay_ms);

			double measAfter = measObj.MakeMeas();

			// Restores the value read on entry, so the instrument ends in its starting state when
			// nothing throws.
			settingObj.ApplySetting(setting);

			return measBefore - measAfter;
		}

		/// <summary>
		/// Measures at three settings and returns the change in slope: (measHi - measMid)/deltaV2 -
		/// (measMid - measLo)/deltaV1. For example, settings 0, 900, 1800 with readings 1.0, 2.0,
		/// 2.5 give 0.5 - 1.0 = -0.5. A straight-line response returns 0. The setting is left at
		/// settingHi. Two equal settings make a step zero, and the result becomes infinite or NaN.
		/// </summary>
		public static double AlcModLinDeltaMeas(Meas measObj, Setting settingObj, double settingLo, double settingMid, double settingHi)
		{
			settingObj.ApplySetting(settingLo);
			MiscUtils.sleep(measObj.MeasDelay_ms);
			double measLo = measObj.MakeMeas();

			settingObj.ApplySetting(settingMid);
			MiscUtils.sleep(measObj.MeasDelay_ms);
			double measMid = measObj.MakeMeas();

			settingObj.ApplySetting(settingHi);
			MiscUtils.sleep(measObj.MeasDelay_ms);
			double measHi = measObj.MakeMeas();

			// The result is proportional to this divisor. Settings 0, 900, 1800 give deltaV1 =
			// deltaV2 = 1.
			double deltaV2 = (settingHi - settingMid) / 900.0;
			double deltaV1 = (settingMid - settingLo) / 900.0;

			return ((measHi - measMid) / (deltaV2)) - ((measMid - measLo) / (deltaV1));
		}
    }
}
