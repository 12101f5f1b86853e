// A caller of the library, as a test program on the line is: it hands the helpers an instrument
// (here the stand-in from stubs/) and a Meas and a Setting of its own.
using System;
using System.Collections.Generic;
using Agilent.Dalvinor.MfgTools.MfgUtils;
using Agilent.Dalvinor.MfgTools.PsgUtils;
using Stubs;

namespace Example
{
    /// <summary>
    /// Applies a setting as the value of one latch.
    /// </summary>
    class LatchSetting : Setting
    {
        private readonly SimulatedPsg _psg;
        private readonly string _latch;

        /// <summary>
        /// Reads and writes go straight to the named latch of the given instrument. Nothing is
        /// cached here.
        /// </summary>
        public LatchSetting(SimulatedPsg psg, string latch)
        {
            _psg = psg;
            _latch = latch;
        }

        public override double ReadSetting()
        {
            // A latch that was never written reads as 0, so a fresh instrument gives a reading
            // instead of throwing.
            return _psg.Latches.TryGetValue(_latch, out int value) ? value : 0;
        }

        public override void ApplySetting(double value)
        {
            // The cast truncates toward zero, so 1600.9 would be written as 1600.
            _psg.WriteLatch(_latch, (int)value);
        }
    }

    /// <summary>
    /// A detector reading that bends with the latch value, so its slope changes.
    /// </summary>
    class DetectorMeas : Meas
    {
        private readonly Setting _setting;

        public DetectorMeas(Setting setting)
        {
            _setting = setting;
        }

        public override double MakeMeas()
        {
            // The square root makes the reading rise more slowly as the latch grows: 900 reads 30,
            // 1600 reads 40 and 3600 reads 60.
            return Math.Sqrt(_setting.ReadSetting());
        }
    }

    class Program
    {
        static void Main(string[] args)
        {
            // The only argument is the path of the CSV cal file. With no argument, this line
            // throws IndexOutOfRangeException.
            string calFile = args[0];
            // The challenge is the number the instrument returns to the override challenge query
            // in step 4.
            SimulatedPsg psg = new SimulatedPsg { Challenge = 4321 };

            PsgUtilities.DownloadDefaultArray(psg, calFile, PsgUtilities.AlcModLinArrayName);
            List<double> loaded = psg.CalArrays[PsgUtilities.AlcModLinArrayName];
            Console.WriteLine("1. " + PsgUtilities.AlcModLinArrayName + " received: " + string.Join(", ", loaded));

            // Only file values 1 to 2 are written, one at a time, and the array is then stored
            // once, so the printout lists its name as stored.
            PsgUtilities.DownloadCsvArrayIndexRange(psg, calFile, PsgUtilities.AlcModGainArrayName, 1, 2);
            Console.WriteLine("2. " + PsgUtilities.AlcModGainArrayName + " received: " + string.Join(", ", psg.CalArrays[PsgUtilities.AlcModGainArrayName])
                + "; stored: " + string.Join(", ", psg.StoredCalArrays));

            string copyFile = calFile + ".copy";
            // The copy holds one value per line and can be loaded back with DownloadDefaultArray.
            PsgUtilities.WriteCalArrayToFile(psg, copyFile, loaded);
            Console.WriteLine("3. written to " + copyFile);

            try
            {
                // For this model without option 1EU, the method queries the serial number and
                // challenge and then throws ArgumentException, so step 4 prints the refusal.
                PsgUtilities.EnableOption1EU(psg);
                Console.WriteLine("4. high-power override enabled");
            }
            catch (ArgumentException e)
            {
                Console.WriteLine("4. high-power override refused: " + e.Message);
            }

            PsgUtilities.InitIqMux(psg, IqInitState.DEFAULT);
            // EXT_IN_MOD runs after DEFAULT and rewrites some of its latches, so PATH1_SEL prints
            // 2 rather than the baseline 5.
            PsgUtilities.InitIqMux(psg, IqInitState.EXT_IN_MOD);
            Console.WriteLine("5. " + psg.Latches.Count + " IQ latches set, IQM: PATH1_SEL = " + psg.Latches["IQM: PATH1_SEL"]);

            psg.Errors.Enqueue("-300,\"Calibration failure\"");
            // The condition register reads 0, but the queued error contains a calibration failure,
            // so this prints True.
            Console.WriteLine("6. firmware calibration failed: " + PsgUtilities.IqFwCalFailed(psg));

            LatchSetting setting = new LatchSetting(psg, PsgUtilities.DacHBAlcModLin);
            DetectorMeas meas = new DetectorMeas(setting);
            setting.ApplySetting(1600);
            // The reading at 1600 is 40. Lowering by 700 to 900 reads 30, so the sensitivity is 40
            // - 30 = 10, and the latch is then put back to 1600.
            Console.WriteLine("7. sensitivity to 700: " + PsgUtilities.SettingDeltaMeas(meas, setting, 700) + ", setting back at " + setting.ReadSetting());
            // This method does not restore the latch, which is left at the last argument, 3600.
            Console.WriteLine("8. change of slope: " + PsgUtilities.AlcModLinDeltaMeas(meas, setting, 0, 900, 3600) + ", setting at " + setting.ReadSetting());

            // The list holds every command and query sent in order, including those from steps 4
            // and 6.
            Console.WriteLine("Commands received: " + string.Join(" | ", psg.Commands));
        }
    }
}
