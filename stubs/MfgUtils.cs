// Stand-in for the manufacturing utilities that src/PsgUtilities.cs imports, which are outside
// this library. Callers derive their own Meas and Setting. Only the members that src/ calls.
using System.Threading;

namespace Agilent.Dalvinor.MfgTools.MfgUtils
{
    public static class MiscUtils
    {
        public static void sleep(int ms)
        {
            Thread.Sleep(ms);
        }
    }

    /// <summary>
    /// A reading that a caller makes, with the settling time to wait before it.
    /// </summary>
    public abstract class Meas
    {
        public int MeasDelay_ms { get; set; }
        public abstract double MakeMeas();
    }

    /// <summary>
    /// A value that a caller reads from and applies to the instrument.
    /// </summary>
    public abstract class Setting
    {
        public abstract double ReadSetting();
        public abstract void ApplySetting(double value);
    }
}
