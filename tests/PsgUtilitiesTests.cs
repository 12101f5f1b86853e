/*
 * Runs the PsgUtilities helpers against a SimulatedPsg, then checks what the instrument recorded:
 * cal arrays, stored array names, latches and commands sent. xUnit builds a new instance for each
 * test, so every test starts with an empty instrument and its own temporary folder. Two small
 * doubles at the end return fixed readings and record each applied setting, so the delta methods
 * can be checked with exact numbers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.Dalvinor.MfgTools.MfgUtils;
using Agilent.Dalvinor.MfgTools.PsgUtils;
using Stubs;
using Xunit;

namespace PsgUtils.Tests
{
    public class PsgUtilitiesTests : IDisposable
    {
        private const string Name = PsgUtilities.AlcModLinArrayName;
        private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
        private readonly SimulatedPsg _psg = new SimulatedPsg();

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Every call writes cal.csv in the same folder and overwrites what is there, so a test
        /// sees only its latest lines.
        /// </summary>
        private string CalFile(params string[] lines)
        {
            string path = Path.Combine(_dir, "cal.csv");
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void DownloadDefaultArray_SendsFirstFieldOfEachLineInOneArray()
        {
            // Only the first field of each line is taken: "1.5,9,x" gives 1.5. "4e-2" is read in
            // exponent form as 0.04.
            PsgUtilities.DownloadDefaultArray(_psg, CalFile("1.5,9,x", "-2", "4e-2"), Name);

            Assert.Equal(new List<double> { 1.5, -2, 0.04 }, _psg.CalArrays[Name]);
        }

        [Fact]
        public void DownloadDefaultArray_FieldThatIsNotANumberThrows()
        {
            // The word "one" cannot be parsed, so the download fails instead of skipping the line.
            Assert.Throws<FormatException>(() => PsgUtilities.DownloadDefaultArray(_psg, CalFile("1", "one"), Name));
        }

        [Fact]
        public void DownloadCsvArrayIndexRange_WritesOnlyTheRangeThenStoresOnce()
        {
            // Filling the array with -1 first shows which entries the ranged download leaves
            // untouched.
            _psg.WriteCalArray(Name, new List<double> { -1, -1, -1, -1, -1 });

            // The range 1 to 3 is inclusive, so 11, 12 and 13 land at indices 1 to 3. Indices 0
            // and 4 stay -1, and the array is stored once, not once per index.
            PsgUtilities.DownloadCsvArrayIndexRange(_psg, CalFile("10", "11", "12", "13", "14"), Name, 1, 3);

            Assert.Equal(new List<double> { -1, 11, 12, 13, -1 }, _psg.CalArrays[Name]);
            Assert.Equal(new[] { Name }, _psg.StoredCalArrays);
        }

        [Fact]
        public void WriteCalArrayToFile_OverwritesOneValueALineThatLoadsBack()
        {
            List<double> values = new List<double> { 0.1, -2, 1e-7 };
            // The file starts with four lines. A leftover fourth line would show if the write did
            // not replace the whole file.
            string path = CalFile("9", "9", "9", "9");

            PsgUtilities.WriteCalArrayToFile(_psg, path, values);
            PsgUtilities.DownloadDefaultArray(_psg, path, Name);

            Assert.Equal(3, File.ReadAllLines(path).Length);
            // An exact round trip shows that values such as 1e-7 are written without losing
            // precision.
            Assert.Equal(values, _psg.CalArrays[Name]);
        }

        [Fact]
        public void EnableOption1EU_PlaceholderKeyRefusesBeforeAnyOverride()
        {
            Assert.Throws<ArgumentException>(() => PsgUtilities.EnableOption1EU(_psg));

            // The serial number and challenge are queried, and then the method throws before any
            // override command is sent.
            Assert.Equal(new[] { ":DIAGnostic:SN?", ":DIAGnostic:POWer:OVERride:CHALlenge?" }, _psg.Commands);
        }

        [Theory]
        [InlineData("AB167D", "")]
        [InlineData("AB123C", "1EU")]
        public void EnableOption1EU_HighPowerOrModel67DWritesNothing(string model, string option)
        {
            _psg.ModelNumber = model;
            _psg.Options.Add(option);

            PsgUtilities.EnableOption1EU(_psg);

            Assert.Empty(_psg.Commands);
        }

        [Fact]
        public void InitIqMux_DefaultWritesTheBaseline()
        {
            PsgUtilities.InitIqMux(_psg, IqInitState.DEFAULT);

            Assert.Equal(47, _psg.Latches.Count);
            Assert.Equal(8192, _psg.Latches[PsgUtilities.DacIOffsetCoarse]);
            Assert.Equal(5, _psg.Latches["IQM: PATH1_SEL"]);
            Assert.Equal(1, _psg.Latches["IQM: OFFSET_CAL_ON_L"]);
        }

        [Fact]
        public void InitIqMux_OtherStatesWriteOnlyTheirOwnLatches()
        {
            // This state writes a single latch, setting the offset-cal latch to 0 where the
            // baseline sets it to 1.
            PsgUtilities.InitIqMux(_psg, IqInitState.CAL_DAC_TO_LB_MODULATOR);
            Assert.Equal(new Dictionary<string, int> { ["IQM: OFFSET_CAL_ON_L"] = 0 }, _psg.Latches);

            // A fresh instrument is used so that the count covers only the latches EXT_IN_MOD
            // writes itself.
            SimulatedPsg ext = new SimulatedPsg();
            PsgUtilities.InitIqMux(ext, IqInitState.EXT_IN_MOD);
            Assert.Equal(8, ext.Latches.Count);
            Assert.Equal(2, ext.Latches["IQM: PATH1_SEL"]);
            Assert.Equal(63, ext.Latches["IQM: PATH1_I_GAIN"]);
            Assert.Equal(63, ext.Latches["IQM: PATH1_Q_GAIN"]);
            Assert.All(Enumerable.Range(1, 4), n => Assert.Equal(0, ext.Latches["IQM: SUM_SW" + n]));
        }

        [Theory]
        [InlineData(6, false)]
        [InlineData(7, true)]
        public void IqFwCalFailed_TestsBit0OfTheCondition(int condition, bool failed)
        {
            _psg.CalibrationCondition = condition;

            Assert.Equal(failed, PsgUtilities.IqFwCalFailed(_psg));
        }

        [Fact]
        public void IqFwCalFailed_FindsQueuedCalibrationFailureAndDrainsQueue()
        {
            // The failure sits behind an unrelated error and is written in capitals, so the search
            // must go past the first entry and ignore case. The queue is empty afterwards.
            _psg.Errors.Enqueue("-222,\"Data out of range\"");
            _psg.Errors.Enqueue("-300,\"Calibration FAILURE: IQ\"");

            Assert.True(PsgUtilities.IqFwCalFailed(_psg));
            Assert.Empty(_psg.Errors);
        }

        [Fact]
        public void IqFwCalFailed_QueryThatThrowsStillReadsErrors()
        {
            // With no condition register the status query throws NotSupportedException, yet the
            // error queue is still read and the failure is found.
            _psg.CalibrationCondition = null;
            _psg.Errors.Enqueue("-300,\"calibration failure\"");

            Assert.True(PsgUtilities.IqFwCalFailed(_psg));
        }

        [Fact]
        public void SettingDeltaMeas_ReturnsBeforeMinusAfterAndRestoresSetting()
        {
            RecordingSetting setting = new RecordingSetting { Value = 10 };

            // Readings 2.0 at setting 10 and 1.5 at setting 7 give 2.0 - 1.5 = 0.5. The applied
            // values show the step down by 3 and then the restore to 10.
            double delta = PsgUtilities.SettingDeltaMeas(new QueuedMeas(2.0, 1.5), setting, 3);

            Assert.Equal(0.5, delta);
            Assert.Equal(new List<double> { 7, 10 }, setting.Applied);
        }

        [Fact]
        public void AlcModLinDeltaMeas_ReturnsChangeOfSlopeAndLeavesSettingAtHi()
        {
            RecordingSetting setting = new RecordingSetting();

            // Evenly spaced settings 0, 900 and 1800 with readings 1.0, 2.0 and 2.5 give -0.5,
            // which equals (2.5 - 2.0) - (2.0 - 1.0). The setting is not restored and stays at
            // 1800.
            double delta = PsgUtilities.AlcModLinDeltaMeas(new QueuedMeas(1.0, 2.0, 2.5), setting, 0, 900, 1800);

            Assert.Equal(-0.5, delta);
            Assert.Equal(1800, setting.Value);
        }

        /// <summary>
        /// Readings come back in the order given. One call too many throws
        /// InvalidOperationException from the empty queue, so these tests also fix how many
        /// readings a method takes.
        /// </summary>
        private class QueuedMeas : Meas
        {
            private readonly Queue<double> _readings;

            public QueuedMeas(params double[] readings)
            {
                _readings = new Queue<double>(readings);
            }

            public override double MakeMeas()
            {
                return _readings.Dequeue();
            }
        }

        /// <summary>
        /// Every applied value is kept in order, so a test can check both the step and the restore.
        /// </summary>
        private class RecordingSetting : Setting
        {
            public double Value;
            public List<double> Applied = new List<double>();

            public override double ReadSetting()
            {
                return Value;
            }

            public override void ApplySetting(double value)
            {
                Value = value;
                Applied.Add(value);
            }
        }
    }
}
