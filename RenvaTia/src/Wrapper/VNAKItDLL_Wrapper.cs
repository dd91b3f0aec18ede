/*
 * Declares the enums and sequentially laid-out structs used for interop. Their field order and
 * types fix the memory layout, so reordering or retyping fields changes what gets marshaled.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace RenvaTia.Wrapper {
    public enum WriteFormat { VNAKIT_MAT_FORMAT, VNAKIT_CSV_FORMAT }

    /// <summary>
    /// Values are implicit, so VNAKIT_SUCCESS is 0 and each later member is one higher. Inserting a
    /// member shifts every code after it.
    /// </summary>
    public enum VNAKIT_RESULT {
        VNAKIT_SUCCESS,
        VNAKIT_USERERR__NOT_INITIALIZED,
        VNAKIT_USERERR__NO_SETTINGS_APPLIED,
        VNAKIT_USERERR__NO_RECORDING,
        VNAKIT_INPUTERR__OUT_OF_RANGE,
        VNAKIT_INPUTERR__INVALID_SETTINGS,
        VNAKIT_INPUTERR__BAD_RESULT_SIZE,
        VNAKIT_INSTRUMENT_NOT_FOUND,
        VNAKIT_DEVICE_ERROR,
        VNAKIT_INIT_FAILED,
        VNAKIT_BAD_CONFIG,
        VNAKIT_GENERAL_ERROR
    }

    public enum Mode { VNAKIT_MODE_ONE_PORT, VNAKIT_MODE_TWO_PORTS }

    /// <summary>
    /// Sequential layout keeps these fields in declaration order: three doubles, then two ints.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FrequencyLimits {
        public double min_MHz;
        public double max_MHz;
        public double step_MHz;
        public int nPointsMin;
        public int nPointsMax;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PowerLimits {
        public double min_dbm;
        public double max_dbm;
        public double step_dbm;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RbwLimits {
        public double min_KHz;
        public double max_KHz;
        public double step_KHz;
    }
}
