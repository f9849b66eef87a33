// Stand-in: the wrapper that sets Windows' display mode. It is one display with the colour depths
// and refresh rates below and a current mode, which a successful set changes; a depth or rate that
// the display lacks fails and leaves the mode as it was.
using System;

namespace Sony.Utilities.VPM.SPMCommon
{
    /// <summary>
    /// The display of the stand-in machine.
    /// </summary>
    public static class GdiAPIStaticWrapper
    {
        #region Constant Definition

        /// <summary>
        /// Colour depths (bits per pixel) that the display offers.
        /// </summary>
        public static readonly int[] SUPPORTED_COLOR_BITS = new int[] { 16, 32 };

        /// <summary>
        /// Refresh rates (Hz) that the display offers.
        /// </summary>
        public static readonly int[] SUPPORTED_REFRESH_RATES = new int[] { 60, 75 };
        #endregion

        #region Member Variables

        private static volatile int m_ColorBits = 32;
        private static volatile int m_RefreshRate = 60;
        #endregion

        #region Properties Defination

        /// <summary>
        /// Gets the current colour depth.
        /// </summary>
        public static int ColorBits { get { return m_ColorBits; } }

        /// <summary>
        /// Gets the current refresh rate.
        /// </summary>
        public static int RefreshRate { get { return m_RefreshRate; } }
        #endregion

        #region Methods

        /// <summary>
        /// Sets the colour depth.
        /// </summary>
        /// <param name="bits">Bits per pixel.</param>
        /// <returns>Whether the display offers the depth.</returns>
        public static bool SetDisplayColor(int bits)
        {
            if (Array.IndexOf(SUPPORTED_COLOR_BITS, bits) < 0)
            {
                return false;
            }
            if (m_ColorBits != bits)
            {
                m_ColorBits = bits;
                Console.WriteLine("stand-in: display: {0}-bit colour", bits);
            }
            return true;
        }

        /// <summary>
        /// Sets the refresh rate.
        /// </summary>
        /// <param name="rate">Rate in Hz.</param>
        /// <returns>Whether the display offers the rate.</returns>
        public static bool SetRefreshRate(int rate)
        {
            if (Array.IndexOf(SUPPORTED_REFRESH_RATES, rate) < 0)
            {
                return false;
            }
            if (m_RefreshRate != rate)
            {
                m_RefreshRate = rate;
                Console.WriteLine("stand-in: display: {0} Hz", rate);
            }
            return true;
        }

        /// <summary>
        /// Gets the highest rate that the display offers at or below maxRate; 0 when none is.
        /// </summary>
        public static int GetRefreshRate(int maxRate)
        {
            int highest = 0;
            foreach (int rate in SUPPORTED_REFRESH_RATES)
            {
                if (rate <= maxRate && rate > highest)
                {
                    highest = rate;
                }
            }
            return highest;
        }

        /// <summary>
        /// Puts the display back to 32 bits at 60 Hz.
        /// </summary>
        public static void Reset()
        {
            m_ColorBits = 32;
            m_RefreshRate = 60;
        }
        #endregion
    }
}
