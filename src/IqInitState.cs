using System;
using System.Linq;

namespace Agilent.Dalvinor.MfgTools.PsgUtils
{
    /// <summary>
    /// State of the IQ MUX
    /// </summary>
    public enum IqInitState
    {
        /// <summary>
        /// DEFAULT: Default configuration of IQ modulator, CAL DAC
        /// </summary>
        DEFAULT,

        /// <summary>
        /// CAL_DAC_TO_LB_MODULATOR: Configure path from CAL DAC to Local Oscillator Buffer Amplifier
        /// </summary>
        CAL_DAC_TO_LB_MODULATOR,

        /// <summary>
        /// EXT_IN_MOD: Configure path from External IQ Input to External Output I/O Port
        /// </summary>
        EXT_IN_MOD
    }
}
