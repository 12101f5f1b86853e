// Stand-in for the instrument driver interfaces that src/PsgUtilities.cs imports from the
// measurement drivers, which are outside this library. Only the members that src/ calls.
using System.Collections.Generic;

namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
    /// <summary>
    /// General instrument I/O.
    /// </summary>
    public interface IInstrument
    {
        string ModelNumber { get; }
        bool OptionPresent(string option);
        void WriteDevice(string command);
        string ReadDevice();
        void QueryDevice(string query, out double result);
        void QueryDevice(string query, out int result);
        string GetError();
    }
}

namespace Agilent.Etms.MeasurementDrivers.SS.Interfaces
{
    using Agilent.Etms.MeasurementDrivers.Interfaces;

    /// <summary>
    /// Adjustment access to a signal generator: latches and cal arrays.
    /// </summary>
    public interface IPsgAdjustment : IInstrument
    {
        void WriteLatch(string latchName, int value);
        void WriteCal(string calArrayName, int index, double value);
        void WriteCalArray(string calArrayName, List<double> values);
        void StoreCal(string calArrayName);
    }
}
