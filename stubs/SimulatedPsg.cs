// Stand-in for the signal generator, a device that is not rebuilt here: it keeps what it is told
// in memory and answers the queries that src/ sends from that state. An unknown query throws.
using System;
using System.Collections.Generic;
using System.Globalization;
using Agilent.Etms.MeasurementDrivers.SS.Interfaces;

namespace Stubs
{
    public class SimulatedPsg : IPsgAdjustment
    {
        public string ModelNumber { get; set; } = "AB123C";
        public string SerialNumber { get; set; } = "XY12345678";
        public double Challenge { get; set; } = 1;
        /// <summary>
        /// Questionable-calibration condition; null for an instrument without that register.
        /// </summary>
        public int? CalibrationCondition { get; set; } = 0;
        public HashSet<string> Options { get; } = new HashSet<string>();
        public Queue<string> Errors { get; } = new Queue<string>();
        public Dictionary<string, int> Latches { get; } = new Dictionary<string, int>();
        public Dictionary<string, List<double>> CalArrays { get; } = new Dictionary<string, List<double>>();
        public List<string> StoredCalArrays { get; } = new List<string>();
        public List<string> Commands { get; } = new List<string>();

        private string _reply;

        public bool OptionPresent(string option)
        {
            return Options.Contains(option);
        }

        public void WriteDevice(string command)
        {
            Commands.Add(command);
            if (command.EndsWith("?"))
                _reply = Answer(command);
        }

        public string ReadDevice()
        {
            string reply = _reply ?? throw new InvalidOperationException("No query is waiting for a reply");
            _reply = null;
            return reply;
        }

        public void QueryDevice(string query, out double result)
        {
            WriteDevice(query);
            result = double.Parse(ReadDevice(), CultureInfo.InvariantCulture);
        }

        public void QueryDevice(string query, out int result)
        {
            WriteDevice(query);
            result = int.Parse(ReadDevice(), CultureInfo.InvariantCulture);
        }

        public string GetError()
        {
            return Errors.Count > 0 ? Errors.Dequeue() : "+0,\"No error\"";
        }

        public void WriteLatch(string latchName, int value)
        {
            Latches[latchName] = value;
        }

        public void WriteCal(string calArrayName, int index, double value)
        {
            if (!CalArrays.TryGetValue(calArrayName, out List<double> values))
                CalArrays[calArrayName] = values = new List<double>();
            while (values.Count <= index)
                values.Add(0);
            values[index] = value;
        }

        public void WriteCalArray(string calArrayName, List<double> values)
        {
            CalArrays[calArrayName] = new List<double>(values);
        }

        public void StoreCal(string calArrayName)
        {
            StoredCalArrays.Add(calArrayName);
        }

        private string Answer(string query)
        {
            // The query is matched only in its full long form, with case ignored. A SCPI
            // instrument would also accept the short form, such as :DIAG:SN?, which this stub
            // rejects.
            switch (query.ToUpperInvariant())
            {
                case ":DIAGNOSTIC:SN?":
                    return SerialNumber;
                case ":DIAGNOSTIC:POWER:OVERRIDE:CHALLENGE?":
                    return Challenge.ToString(CultureInfo.InvariantCulture);
                case "STATUS:QUESTIONABLE:CALIBRATION:CONDITION?":
                    if (CalibrationCondition.HasValue)
                        return CalibrationCondition.Value.ToString(CultureInfo.InvariantCulture);
                    break;
            }
            throw new NotSupportedException("The instrument has no answer to " + query);
        }
    }
}
