/*
 * Holds the state shared by the EMC FFT window builders: the last FFT size, bins per RBW and RBW
 * applied, the integer and raw tap buffers, and the resulting gain and window area. The
 * constructor fills one 2-by-6 coefficient grid per TDSRBWCHOICE value. DetermineRBWCoefficient
 * picks a grid from the stored RBW, IsCISPRDetSelected and the caller's gaussianOnly flag, then
 * indexes it by bins per RBW and FFT size, so derived classes must store those fields first. Taps,
 * Gain and WindowArea hand out the results.
 */
namespace Agilent.CommonBaseband.HWControl {
    using System;

    public class EmcWindowBase
    {
        /// <summary>
        /// Indexed by (int)TDSRBWCHOICE, so the enum order and this table must stay aligned.
        /// </summary>
        protected EmcWindowBase.TDSRBWCoefficients[] m_TDSRBWCoefficients;
        protected double m_STFFTGain;
        protected double m_RBW;
        protected double m_windowArea;
        protected int m_FFTSize;
        protected int m_BinsPerRBW;
        /// <summary>
        /// Both buffers hold 0x400 = 1024 entries, which caps the window length any builder can
        /// fill.
        /// </summary>
        protected int[] m_WindowTaps = new Int32[ 0x400 ];
        protected double[] m_RawWindowTaps = new double[ 0x400 ];

        public EmcWindowBase()
        {
            // The int.MinValue sentinels make the first SetWindowTaps call see a change and build
            // the taps.
            this.m_FFTSize = int.MinValue;
            this.m_BinsPerRBW = int.MinValue;
            // Sized from the enum member count. A member added without a grid below leaves a null
            // grid, and the final indexing in DetermineRBWCoefficient fails when that choice is
            // made.
            this.m_TDSRBWCoefficients = new EmcWindowBase.TDSRBWCoefficients[ Enum.GetNames( typeof( TDSRBWCHOICE ) ).Length ];
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.TDS10HZ ].RBWCoeff = new EmcWindowBase.RBWCoefficients();
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.TDS100HZ ].RBWCoeff = new EmcWindowBase.RBWCoefficients();
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.TDS200HZ ].RBWCoeff = new EmcWindowBase.RBWCoefficients();
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.TDS1KHZ ].RBWCoeff = new EmcWindowBase.RBWCoefficients();
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.TDS9KHZ ].RBWCoeff = new EmcWindowBase.RBWCoefficients();
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.TDS10KHZ ].RBWCoeff = new EmcWindowBase.RBWCoefficients();
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.TDS100KHZ ].RBWCoeff = new EmcWindowBase.RBWCoefficients();
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.TDS120KHZ ].RBWCoeff = new EmcWindowBase.RBWCoefficients();
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.TDS1MHZ ].RBWCoeff = new EmcWindowBase.RBWCoefficients();
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.TDSNOMINALGAUSSIAN ].RBWCoeff = new EmcWindowBase.RBWCoefficients();
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.TDSNOMINALTUKEY ].RBWCoeff = new EmcWindowBase.RBWCoefficients();
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.MS120KHZ ].RBWCoeff = new EmcWindowBase.RBWCoefficients();
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.MS1MHZ ].RBWCoeff = new EmcWindowBase.RBWCoefficients();
            // Row 0 is used when bins per RBW is exactly 2, row 1 otherwise. Columns 1 to 5 are
            // FFT sizes 64, 128, 256, 512 and 1024; column 0 covers any other size.
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.TDS10HZ ].RBWCoeff.coeff = new double[, ] { { 1.26, 1.26, 1.26, 1.26, 1.26, 1.26 }, { 0.704, 0.704, 0.704, 0.704, 0.704, 0.704 } };
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.TDS100HZ ].RBWCoeff.coeff = new double[, ] { { 1.59, 1.59, 1.59, 1.59, 1.59, 1.59 }, { 0.724, 0.724, 0.724, 0.724, 0.724, 0.724 } };
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.TDS200HZ ].RBWCoeff.coeff = new double[, ] { { 0.635, 0.635, 0.635, 0.635, 0.635, 0.635 }, { 0.509, 0.509, 0.509, 0.509, 0.509, 0.509 } };
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.TDS1KHZ ].RBWCoeff.coeff = new double[, ] { { 0.77, 0.77, 0.77, 0.77, 0.77, 0.77 }, { 0.585, 0.585, 0.585, 0.585, 0.585, 0.585 } };
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.TDS9KHZ ].RBWCoeff.coeff = new double[, ] { { 0.75, 0.75, 0.75, 0.75, 0.75, 0.75 }, { 0.577, 0.577, 0.577, 0.577, 0.577, 0.577 } };
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.TDS10KHZ ].RBWCoeff.coeff = new double[, ] { { 0.799, 0.799, 0.799, 0.799, 0.799, 0.799 }, { 0.587, 0.587, 0.587, 0.587, 0.587, 0.587 } };
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.TDS100KHZ ].RBWCoeff.coeff = new double[, ] { { 1.05, 1.05, 1.14, 1.14, 1.16, 1.16 }, { 1.14, 1.14, 1.36, 1.36, 1.39, 1.41 } };
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.TDS120KHZ ].RBWCoeff.coeff = new double[, ] { { 1.37, 1.37, 1.48, 1.48, 1.48, 1.48 }, { 1.37, 1.37, 1.6, 1.6, 1.6, 1.6 } };
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.TDS1MHZ ].RBWCoeff.coeff = new double[, ] { { 1.05, 1.05, 1.05, 1.05, 1.05, 1.05 }, { 1.05, 1.05, 1.05, 1.05, 1.05, 1.05 } };
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.TDSNOMINALGAUSSIAN ].RBWCoeff.coeff = new double[, ] { { 0.77, 0.77, 0.77, 0.77, 0.77, 0.77 }, { 0.555, 0.555, 0.555, 0.555, 0.555, 0.555 } };
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.TDSNOMINALTUKEY ].RBWCoeff.coeff = new double[, ] { { 0.94, 0.99, 1.04, 1.04, 1.04, 1.04 }, { 0.88, 0.95, 1.06, 1.07, 1.08, 1.09 } };
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.MS120KHZ ].RBWCoeff.coeff = new double[, ] { { 0.645, 0.645, 0.645, 0.645, 0.645, 0.645 }, { 0.51, 0.51, 0.51, 0.51, 0.51, 0.51 } };
            this.m_TDSRBWCoefficients[ (int)TDSRBWCHOICE.MS1MHZ ].RBWCoeff.coeff = new double[, ] { { 1.04, 1.04, 1.04, 1.04, 1.04, 1.04 }, { 0.583, 0.583, 0.583, 0.583, 0.583, 0.583 } };
        }

        /// <summary>
        /// Returns the buffer itself, so a later SetWindowTaps call changes what earlier callers
        /// hold.
        /// </summary>
        public int[] Taps
        {
            get
            {
                return this.m_WindowTaps;
            }
        }

        /// <summary>
        /// Sum of the integer taps divided by 2^17 times the window length, as set by the derived
        /// builders.
        /// </summary>
        public double Gain
        {
            get
            {
                return this.m_STFFTGain;
            }
        }

        public double WindowArea
        {
            get
            {
                return this.m_windowArea;
            }
        }

        /// <summary>
        /// Set to true whenever a builder recomputes the taps.
        /// </summary>
        public bool NeedsApply { get; set; }

        /// <summary>
        /// Steers the lookup for RBW 200, 9000, 120000 and 1000000. It is not in the builders'
        /// change check, so changing it alone needs force to rebuild.
        /// </summary>
        public bool IsCISPRDetSelected { get; set; }

        /// <summary>
        /// Exposes the stored integer count as a double.
        /// </summary>
        public double BinsPerRbw
        {
            get
            {
                return this.m_BinsPerRBW;
            }
        }

        /// <summary>
        /// Uses the stored m_BinsPerRBW, m_FFTSize and m_RBW, not arguments, so those fields must
        /// be current before this is called. gaussianOnly only matters for RBW 120000, 1000000 and
        /// the fallback.
        /// </summary>
        public double DetermineRBWCoefficient(bool gaussianOnly)
        {
            int binsPerRBWIndex = 0;
            int windowSizeIndex = 0;
            double binsPerRBWDiverter = 100000.0;
            // Exactly 2 selects row 0; every other value, including 1 or 4, selects row 1.
            if (this.m_BinsPerRBW == 2)
            {
                binsPerRBWIndex = 0;
            }
            else
            {
                binsPerRBWIndex = 1;
            }

            // For example, FFT size 256 maps to column 3, while an unlisted size such as 32 or
            // 2048 maps to column 0.
            if (this.m_FFTSize == 1024)
            {
                windowSizeIndex = 5;
            }
            else if (this.m_FFTSize == 512)
            {
                windowSizeIndex = 4;
            }
            else if (this.m_FFTSize == 256)
            {
                windowSizeIndex = 3;
            }
            else if (this.m_FFTSize == 128)
            {
                windowSizeIndex = 2;
            }
            else if (this.m_FFTSize == 64)
            {
                windowSizeIndex = 1;
            }
            else
            {
                windowSizeIndex = 0;
            }

            TDSRBWCHOICE tdsChoice;
            // Exact floating-point comparisons: the RBW must equal a listed value exactly to get
            // its own grid.
            if (this.m_RBW == 10.0)
            {
                tdsChoice = TDSRBWCHOICE.TDS10HZ;
            }
            else if (this.m_RBW == 100.0)
            {
                tdsChoice = TDSRBWCHOICE.TDS100HZ;
            }
            else if (this.m_RBW == 200.0)
            {
                // With the CISPR detector selected, both 200 and 9000 use the nominal Gaussian
                // grid.
                if (this.IsCISPRDetSelected)
                {
                    tdsChoice = TDSRBWCHOICE.TDSNOMINALGAUSSIAN;
                }
                else
                {
                    tdsChoice = TDSRBWCHOICE.TDS200HZ;
                }
            }
            else if (this.m_RBW == 1000.0)
            {
                tdsChoice = TDSRBWCHOICE.TDS1KHZ;
            }
            else if (this.m_RBW == 9000.0)
            {
                if (this.IsCISPRDetSelected)
                {
                    tdsChoice = TDSRBWCHOICE.TDSNOMINALGAUSSIAN;
                }
                else
                {
                    tdsChoice = TDSRBWCHOICE.TDS9KHZ;
                }
            }
            else if (this.m_RBW == 10000.0)
            {
                tdsChoice = TDSRBWCHOICE.TDS10KHZ;
            }
            else if (this.m_RBW == 120000.0)
            {
                // 120000 and 1000000 branch twice: the CISPR flag picks nominal against specific
                // grids, and gaussianOnly picks Gaussian against Tukey within each.
                if (this.IsCISPRDetSelected)
                {
                    if (gaussianOnly)
                    {
                        tdsChoice = TDSRBWCHOICE.TDSNOMINALGAUSSIAN;
                    }
                    else
                    {
                        tdsChoice = TDSRBWCHOICE.TDSNOMINALTUKEY;
                    }
                }
                else if (gaussianOnly)
                {
                    tdsChoice = TDSRBWCHOICE.MS120KHZ;
                }
                else
                {
                    tdsChoice = TDSRBWCHOICE.TDS120KHZ;
                }
            }
            else if (this.m_RBW == 1000000.0)
            {
                if (this.IsCISPRDetSelected)
                {
                    if (gaussianOnly)
                    {
                        tdsChoice = TDSRBWCHOICE.TDSNOMINALGAUSSIAN;
                    }
                    else
                    {
                        tdsChoice = TDSRBWCHOICE.TDSNOMINALTUKEY;
                    }
                }
                else if (gaussianOnly)
                {
                    tdsChoice = TDSRBWCHOICE.MS1MHZ;
                }
                else
                {
                    tdsChoice = TDSRBWCHOICE.TDS1MHZ;
                }
            }
            else if (this.m_RBW < binsPerRBWDiverter || gaussianOnly == true)
            {
                tdsChoice = TDSRBWCHOICE.TDSNOMINALGAUSSIAN;
            }
            else
            {
                tdsChoice = TDSRBWCHOICE.TDSNOMINALTUKEY;
            }

            // Example: RBW 9000, CISPR off, bins 2 and FFT size 1024 select TDS9KHZ row 0, column
            // 5, which is 0.75.
            return this.m_TDSRBWCoefficients[(int)tdsChoice].RBWCoeff.coeff[binsPerRBWIndex, windowSizeIndex];
        }

        protected static double[] m_FFTWindowAlpha = { 0.77, 0.77, 0.77, 0.583, 0.555, 0.545, 0.540, 0.537, 0.535 };

        /// <summary>
        /// Wraps one 2-by-6 grid; it stays null until the constructor assigns it.
        /// </summary>
        public struct RBWCoefficients
        {
            public double[,] coeff;
        }

        /// <summary>
        /// Member order gives the index into m_TDSRBWCoefficients.
        /// </summary>
        public enum TDSRBWCHOICE
        {
            TDS10HZ,
            TDS100HZ,
            TDS200HZ,
            TDS1KHZ,
            TDS9KHZ,
            TDS10KHZ,
            TDS100KHZ,
            TDS120KHZ,
            TDS1MHZ,
            TDSNOMINALGAUSSIAN,
            TDSNOMINALTUKEY,
            MS120KHZ,
            MS1MHZ
        }

        /// <summary>
        /// One table slot, holding the grid for a single TDSRBWCHOICE.
        /// </summary>
        public struct TDSRBWCoefficients
        {
            public EmcWindowBase.RBWCoefficients RBWCoeff;
        }
    }
}
