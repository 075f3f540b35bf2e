/*
 * Holds the taps of a real 2x2 filter matrix that maps an I/Q input pair to an I/Q output pair,
 * and hands them out as element arrays, packed arrays, complex A/B coefficient pairs, 2x2 matrices
 * and FFT-based frequency responses. Taps are produced lazily: setting a parameter raises
 * m_synthesisNeeded, and each member that reads taps first calls the virtual Synthesize, which a
 * derived class can override. The mode says which matrix elements carry data, so readers copy
 * those and report zeros for the rest. The double[] response overloads do the FFT work, and the
 * re/im and Complex overloads unpack their interleaved output.
 */
using System;
using Agilent.CommonBaseband.DspLib;

namespace Agilent.CommonBaseband.HWControl {
  #region Interfaces

  /// <summary>
  /// Base for filters whose taps are the four real sequences h11, h12, h21 and h22, so that output
  /// I = h11*I + h12*Q and output Q = h21*I + h22*Q.
  /// </summary>
  public abstract class FilterBase : IFilter {
    /// <summary>
    /// One tap of the transfer matrix, laid out row by row, as filled by the Matrix2x2 GetTaps
    /// overload.
    /// </summary>
    public struct Matrix2x2 {
      public double h11;
      public double h12;
      public double h21;
      public double h22;
    }

    #endregion

    #region Data members

    // the settings
    protected double m_delay;

    /// <summary>
    /// Number of taps used from each element array; the element arrays must hold at least this many
    /// values, because every copy loop runs to m_tapCount.
    /// </summary>
    protected int m_tapCount;
    protected Modes m_mode;

    // place holders for the coefficients of the transfer matrix.
    protected double[] m_h11;

    /// <summary>
    /// h12 is read only in General mode and h21 only in Complex or General mode by GetTaps and
    /// GetResponseA/B.
    /// </summary>
    protected double[] m_h12;
    protected double[] m_h21;
    protected double[] m_h22;

    // other stuff
    protected double m_peakCoef;
    /// <summary>
    /// Raised by Synthesize and lowered only through the Changed setter.
    /// </summary>
    protected bool m_changed = true;
    /// <summary>
    /// When true, the next tap-reading member calls Synthesize before using the arrays.
    /// </summary>
    protected bool m_synthesisNeeded = true;

    #endregion

    #region Properties

    // read-only properties
    public virtual double PeakCoef {
      // Largest absolute re or im value over the A and B responses on a 2048-point grid, cached in
      // m_peakCoef until Synthesize resets it to -1.
      get {
        if (m_synthesisNeeded)
          Synthesize();
        // A non-negative value means the cached peak is still valid for the current taps.
        if (m_peakCoef >= 0)
          return m_peakCoef;
        if (m_tapCount > 1024)
          throw new Exception("Tap count exceeds Feldspar limit of 1024.");
        // Real modes need 2048 + 2 slots for the packed real transform, while complex modes need 2
        // * 2048 interleaved slots.
        int n = (m_mode == Modes.DualReal || m_mode == Modes.Real) ?
                  2050 : 4096;
        double[] resp = new double[n]; // allow for filters whose power is outside the DUC band - they're very rare.
        GetResponseA(ref resp, 2048);
        m_peakCoef = 0;
        // Re and im parts are compared separately, so the result is the largest single component
        // rather than the largest magnitude.
        for (int cnt = 0; cnt < n; cnt++)
        {
          double v = Math.Abs(resp[cnt]);
          if (v > m_peakCoef) {
            m_peakCoef = v;
          }
        }
        // In Real and Complex modes the B response is all zeros, so this pass leaves the peak
        // unchanged.
        GetResponseB(ref resp, 2048);
        for (int cnt = 0; cnt < n; cnt++)
        {
          double v = Math.Abs(resp[cnt]);
          if (v > m_peakCoef) {
            m_peakCoef = v;
          }
        }
        return m_peakCoef;
      }
    }

    /// <summary>
    /// Delay of the design procedure. Code:Guard band length is 2 times this delay.
    /// </summary>
    public virtual double Delay {
      get {
        if (m_synthesisNeeded)
          Synthesize();
        return m_delay;
      }

      // Only marks the design as stale; the new delay takes effect on the next synthesizing read.
      set {
        m_delay = value;
        m_synthesisNeeded = true;
      }
    }

    #endregion

    #region Helper methods

    /// <summary>
    /// Performs the design of the filter. 
    /// </summary>
    public virtual void Synthesize() {
      // The base only clears the pending flag, invalidates the cached peak and raises m_changed;
      // it computes no taps itself.
      m_synthesisNeeded = false;
      m_peakCoef = -1;
      m_changed = true;
    }

    /// <summary>
    /// Computes the smallest frequency resolution according to the number of filter taps.
    /// </summary>
    /// <param name="tapCount">Number of taps</param>
    /// <returns>Number of frequencies that are sufficient to detect the worst case frequency response frequency</returns>
    public static int MinFreqResolution(int tapCount) {
      // Returns twice the smallest power of two that is at least tapCount. For example, tapCount 5
      // starts at 4 and shifts 4, 2, 1 to 0 while res doubles 2, 4, 8, 16, so the result is 16;
      // tapCount 1 or less gives 2.
      int res = 2;
      for (--tapCount; tapCount > 0; tapCount >>= 1, res <<= 1)
        ;
      return res;
    }
    #endregion

    #region Interface IFilter implementation

    /// <summary>
    /// Tap coefficients getter.
    /// </summary>
    public void GetTaps(ref double[] h11, ref double[] h12, ref double[] h21, ref double[] h22) {
      // Each argument array is optional: null skips that element, and an array of the wrong length
      // is replaced, which the caller sees through ref.
      if (m_synthesisNeeded)
        Synthesize();

      if (h11 != null) {
        if (h11.Length != m_tapCount)
          h11 = new double[m_tapCount];

        Array.Copy(m_h11, h11, m_tapCount);
      }

      if (h12 != null) {
        if (h12.Length != m_tapCount)
          h12 = new double[m_tapCount];

        // Elements that the mode does not carry are returned as zeros rather than as whatever the
        // internal array holds.
        if (m_mode == Modes.General)
          Array.Copy(m_h12, h12, m_tapCount);
        else
          Array.Clear(h12, 0, h12.Length);
      }

      if (h21 != null) {
        if (h21.Length != m_tapCount)
          h21 = new double[m_tapCount];

        if (m_mode == Modes.Complex || m_mode == Modes.General)
          Array.Copy(m_h21, h21, m_tapCount);
        else
          Array.Clear(h21, 0, h21.Length);
      }

      if (h22 != null) {
        if (h22.Length != m_tapCount)
          h22 = new double[m_tapCount];

        if (m_mode == Modes.DualReal || m_mode == Modes.General)
          Array.Copy(m_h22, h22, m_tapCount);
        else
          Array.Clear(h22, 0, h22.Length);
      }
    }

    /// <summary>
    /// Expresses the matrix as y = A*x + B*conj(x) on complex samples x = I + jQ. This gives A =
    /// ((h11+h22) + j(h21-h12))/2 and B = ((h11-h22) + j(h21+h12))/2, and the mode branches below
    /// are those formulas with the absent elements set to zero.
    /// </summary>
    public void GetTaps(ref Complex[] Acoef, ref Complex[] Bcoef)
    {
      if (m_synthesisNeeded)
        Synthesize();

      if (Acoef != null)
      {
        if (Acoef.Length != m_tapCount)
          Acoef = new Complex[m_tapCount];

        if (m_mode == Modes.Real)
        {
          for (int index = 0; index < m_tapCount; ++index)
            Acoef[index] = m_h11[index];
        }
        else if (m_mode == Modes.Complex)
        {
          for (int index = 0; index < m_tapCount; ++index)
          {
            // Complex mode has h22 = h11 and h12 = -h21, so the general formula reduces to A = h11
            // + j*h21.
            Acoef[index].re = m_h11[index];
            Acoef[index].im = m_h21[index];
          }
        }
        else if (m_mode == Modes.DualReal)
        {
          for (int index = 0; index < m_tapCount; ++index)
            Acoef[index] = (m_h11[index] + m_h22[index]) / 2.0;
        }
        else
        {
          for (int index = 0; index < m_tapCount; ++index)
          {
            Acoef[index].re = (m_h11[index] + m_h22[index]) / 2.0;
            Acoef[index].im = (m_h21[index] - m_h12[index]) / 2.0;
          }
        }
      }

      // A null Bcoef ends the call after A has been filled.
      if (Bcoef == null) return;

      if (Bcoef.Length != m_tapCount)
        Bcoef = new Complex[m_tapCount];

      // Real and Complex modes have no conjugate part, so B is cleared to zeros in the final
      // branch.
      if (m_mode == Modes.DualReal)
      {
        for (int index = 0; index < m_tapCount; ++index)
          Bcoef[index] = (m_h11[index] - m_h22[index]) / 2.0;
      }
      else if (m_mode == Modes.General)
      {
        for (int index = 0; index < m_tapCount; ++index)
        {
          Bcoef[index].re = (m_h11[index] - m_h22[index]) / 2.0;
          Bcoef[index].im = (m_h21[index] + m_h12[index]) / 2.0;
        }
      }
      else
        Array.Clear(Bcoef, 0, Bcoef.Length);
    }

    public void GetTaps(ref double[] coef) {
      if (m_synthesisNeeded)
        Synthesize();

      // A null argument becomes an empty array, so the length check below always allocates the
      // right size.
      if (coef == null)
        coef = new double[0];

      switch (m_mode) {
      case Modes.Real:
        if (coef.Length != m_tapCount)
          coef = new double[m_tapCount];
        for (int ix = 0; ix < m_tapCount; ++ix)
          coef[ix] = m_h11[ix];
        break;

      case Modes.Complex:
      case Modes.DualReal:
        // Interleaved per tap: Complex gives h11,h21 pairs and DualReal gives h11,h22 pairs.
        if (coef.Length != 2 * m_tapCount)
          coef = new double[2 * m_tapCount];
        if (m_mode == Modes.Complex) {
          for (int k1 = 0, k2 = 0; k1 < m_tapCount; ++k1) {
            coef[k2++] = m_h11[k1];
            coef[k2++] = m_h21[k1];
          }
        } else {
          for (int k1 = 0, k2 = 0; k1 < m_tapCount; ++k1) {
            coef[k2++] = m_h11[k1];
            coef[k2++] = m_h22[k1];
          }
        }
        break;

      default:  // Modes.General:
        // Four values per tap in row order h11, h12, h21, h22.
        if (coef.Length != 4 * m_tapCount)
          coef = new double[4 * m_tapCount];
        for (int ix1 = 0, ix2 = 0; ix1 < m_tapCount; ++ix1) {
          coef[ix2++] = m_h11[ix1];
          coef[ix2++] = m_h12[ix1];
          coef[ix2++] = m_h21[ix1];
          coef[ix2++] = m_h22[ix1];
        }
        break;
      }
    }

    /// <summary>
    /// Transfer function getter
    /// </summary>
    public void GetTaps(ref Matrix2x2[] coef) {
      if (m_synthesisNeeded)
        Synthesize();

      // Unlike the other GetTaps overloads, a null array is not allocated; the call simply
      // returns.
      if (coef == null)
        return;

      if (coef.Length != m_tapCount)
        coef = new Matrix2x2[m_tapCount];

      switch (m_mode) {
      case Modes.Real:
        // Clearing first leaves the off-diagonal elements at zero, since the loop sets only the
        // diagonal.
        Array.Clear(coef, 0, m_tapCount);
        for (int k = 0; k < m_tapCount; ++k) {
          coef[k].h22 = coef[k].h11 = m_h11[k];
        }
        break;

      case Modes.Complex:
        Array.Clear(coef, 0, m_tapCount);
        for (int k = 0; k < m_tapCount; ++k) {
          coef[k].h22 = coef[k].h11 = m_h11[k];
          // Writes h21 and then its negation into h12, which rebuilds the rotation form of a
          // complex multiply.
          coef[k].h12 = -(coef[k].h21 = m_h21[k]);
        }
        break;

      case Modes.DualReal:
        Array.Clear(coef, 0, m_tapCount);
        for (int k = 0; k < m_tapCount; ++k) {
          coef[k].h11 = m_h11[k];
          coef[k].h22 = m_h22[k];
        }
        break;

      // All four elements are assigned, so no clearing is needed here.
      default: // General
        for (int k = 0; k < m_tapCount; ++k) {
          coef[k].h11 = m_h11[k];
          coef[k].h12 = m_h12[k];
          coef[k].h21 = m_h21[k];
          coef[k].h22 = m_h22[k];
        }
        break;
      }
    }

    /// <summary>
    /// Returns the frequency response of the filter.
    /// The frequency response is returned as an interleaved sequence of re and im parts stored in
    /// the resp array.
    /// </summary>
    public void GetResponseA(ref double[] resp, int freqResolution) {
      if (m_synthesisNeeded)
        Synthesize();

      // Check the requested frequency resolution
      if (m_mode == Modes.Complex || m_mode == Modes.General) {
        // Complex responses need freqResolution interleaved re/im pairs, and 2 * m_tapCount must
        // also fit, or the copy loop runs past the array.
        if (resp.Length < 2 * freqResolution)
          throw new Exception("Response array is too small");
        // Pad the filter taps to create the required frequency resolution
        // However, the pad-zone must always be completely enclosed in the
        // array of frequency response.
        int ix;
        if (m_mode == Modes.Complex) {
          for (ix = 0; ix < m_tapCount; ++ix) {
            resp[2 * ix] = m_h11[ix];
            resp[2 * ix + 1] = m_h21[ix];
          }
        } else {
          for (ix = 0; ix < m_tapCount; ++ix) {
            resp[2 * ix] = (m_h11[ix] + m_h22[ix]) / 2;
            resp[2 * ix + 1] = (m_h21[ix] - m_h12[ix]) / 2;
          }
        }
        // ix equals m_tapCount after the copy, so doubling it points at the first slot after the
        // interleaved taps; everything from there on is zero-padded.
        for (ix *= 2; ix < resp.Length; ++ix) {
          resp[ix] = 0;
        }
        Dsp.fft(resp, freqResolution, 1);
      } else {
        // The real branch transforms A = (h11+h22)/2, which in Real mode is just h11. It needs
        // freqResolution slots for the FFT plus two for the extra Nyquist pair.
        if (resp.Length < freqResolution + 2)
          throw new Exception("Response array is too small");
        int ix;
        if (m_mode == Modes.Real) {
          for (ix = 0; ix < m_tapCount; ++ix) {
            resp[ix] = m_h11[ix];
          }
        } else {
          for (ix = 0; ix < m_tapCount; ++ix) {
            resp[ix] = (m_h11[ix] + m_h22[ix]) / 2;
          }
        }
        for (; ix < resp.Length; ++ix) {
          resp[ix] = 0;
        }
        Dsp.FftReal(resp, freqResolution, 1);
        // The shuffle leaves freqResolution/2 + 1 interleaved re/im pairs: the value in slot 1 is
        // moved to slot freqResolution, and the imaginary slots 1 and freqResolution+1 are zeroed.
        // For freqResolution 8 that gives pairs 0 to 4 in slots 0 to 9.
        resp[freqResolution] = resp[1];
        resp[1] = resp[freqResolution + 1] = 0;
      }
    }

    /// <summary>
    /// Returns the frequency response of the filter separated to complex and real part.
    /// </summary>
    public void GetResponseA(ref double[] re, ref double[] im, int freqResolution) {
      if (m_synthesisNeeded)
        Synthesize();

      // Real modes yield freqResolution/2 + 1 bins, while complex modes yield freqResolution bins.
      // Each output array is filled up to its own length or the bin count, whichever is smaller.
      if (m_mode == Modes.Real || m_mode == Modes.DualReal) {
        double[] res = new double[freqResolution + 2];
        GetResponseA(ref res, freqResolution);
        int fmax = (freqResolution >> 1) + 1;
        if (re != null) {
          int ix1 = 0, ix2 = 0;
          while (ix1 < fmax && ix1 < re.Length) {
            re[ix1] = res[ix2];
            ++ix1;
            ix2 += 2;
          }
        }
        if (im != null) {
          int ix1 = 0, ix2 = 1;
          while (ix1 < fmax && ix1 < im.Length) {
            im[ix1] = res[ix2];
            ++ix1;
            ix2 += 2;
          }
        }
      } else {
        double[] res = new double[2 * freqResolution];
        GetResponseA(ref res, freqResolution);
        int fmax = freqResolution;
        if (re != null) {
          int ix1 = 0, ix2 = 0;
          while (ix1 < fmax && ix1 < re.Length) {
            re[ix1] = res[ix2];
            ++ix1;
            ix2 += 2;
          }
        }
        if (im != null) {
          int ix1 = 0, ix2 = 1;
          while (ix1 < fmax && ix1 < im.Length) {
            im[ix1] = res[ix2];
            ++ix1;
            ix2 += 2;
          }
        }
      }
    }

    public void GetResponseA(ref Complex[] resp, int freqResolution) {
      if (m_synthesisNeeded)
        Synthesize();

      // Real modes produce only the non-negative half of the spectrum, so the rest is rebuilt from
      // conjugate symmetry.
      int halfRes = (m_mode == Modes.Real || m_mode == Modes.DualReal) ?
        (freqResolution >> 1) + 1 : freqResolution;
      double[] res = new double[halfRes * 2];
      GetResponseA(ref res, freqResolution);
      int ix1 = 0, ix2 = 0;
      int fmax = Math.Min(halfRes, resp.Length);
      for (; ix1 < fmax; ++ix1) {
        resp[ix1].re = res[ix2++];
        resp[ix1].im = res[ix2++];
      }
      // For freqResolution 8 in a real mode, bins 0 to 4 are copied, then bins 5, 6 and 7 become
      // the conjugates of bins 3, 2 and 1. In complex modes ix1 already equals the limit, so the
      // mirror loop does not run.
      ix2 = fmax - 2;
      fmax = Math.Min(freqResolution, resp.Length);
      while (ix1 < fmax) {
        resp[ix1] = resp[ix2].Conj();
        ++ix1;
        --ix2;
      }
    }

    public void GetResponseB(ref double[] resp, int freqResolution) {
      if (m_synthesisNeeded)
        Synthesize();

      // Transforms B = ((h11-h22) + j(h21+h12))/2, using the same buffer sizes and layout as
      // GetResponseA.
      if (m_mode == Modes.General) {
        if (resp.Length < 2 * freqResolution)
          throw new Exception("Response array is too small");
        int ix;
        for (ix = 0; ix < m_tapCount; ++ix) {
          resp[2 * ix] = (m_h11[ix] - m_h22[ix]) / 2;
          resp[2 * ix + 1] = (m_h21[ix] + m_h12[ix]) / 2;
        }
        for (ix *= 2; ix < resp.Length; ++ix) {
          resp[ix] = 0;
        }
        Dsp.fft(resp, freqResolution, 1);
      } else if (m_mode == Modes.DualReal) {
        if (resp.Length < freqResolution + 2)
          throw new Exception("Response array is too small");
        int ix;
        for (ix = 0; ix < m_tapCount; ++ix) {
          resp[ix] = (m_h11[ix] - m_h22[ix]) / 2;
        }
        for (; ix < resp.Length; ++ix) {
          resp[ix] = 0;
        }
        Dsp.FftReal(resp, freqResolution, 1);
        resp[freqResolution] = resp[1];
        resp[1] = resp[freqResolution + 1] = 0;
      } else {
        // Real and Complex modes have no B part, so the whole buffer is returned as zeros.
        Array.Clear(resp, 0, resp.Length);
      }
    }

    public void GetResponseB(ref double[] re, ref double[] im, int freqResolution) {
      if (m_synthesisNeeded)
        Synthesize();

      // Mirrors the re/im overload of GetResponseA, with the buffer filled by GetResponseB.
      if (m_mode == Modes.Real || m_mode == Modes.DualReal) {
        double[] res = new double[freqResolution + 2];
        GetResponseB(ref res, freqResolution);
        int fmax = (freqResolution >> 1) + 1;
        if (re != null) {
          int ix1 = 0, ix2 = 0;
          while (ix1 < fmax && ix1 < re.Length) {
            re[ix1] = res[ix2];
            ++ix1;
            ix2 += 2;
          }
        }
        if (im != null) {
          int ix1 = 0, ix2 = 1;
          while (ix1 < fmax && ix1 < im.Length) {
            im[ix1] = res[ix2];
            ++ix1;
            ix2 += 2;
          }
        }
      } else {
        double[] res = new double[2 * freqResolution];
        GetResponseB(ref res, freqResolution);
        int fmax = freqResolution;
        if (re != null) {
          int ix1 = 0, ix2 = 0;
          while (ix1 < fmax && ix1 < re.Length) {
            re[ix1] = res[ix2];
            ++ix1;
            ix2 += 2;
          }
        }
        if (im != null) {
          int ix1 = 0, ix2 = 1;
          while (ix1 < fmax && ix1 < im.Length) {
            im[ix1] = res[ix2];
            ++ix1;
            ix2 += 2;
          }
        }
      }
    }

    public void GetResponseB(ref Complex[] resp, int freqResolution) {
      if (m_synthesisNeeded)
        Synthesize();

      // Same halving and conjugate mirroring as the Complex overload of GetResponseA, applied to
      // the B response.
      int halfRes = (m_mode == Modes.Real || m_mode == Modes.DualReal) ?
        (freqResolution >> 1) + 1 : freqResolution;
      double[] res = new double[halfRes * 2];
      GetResponseB(ref res, freqResolution);
      int ix1 = 0, ix2 = 0;
      int fmax = Math.Min(halfRes, resp.Length);
      for (; ix1 < fmax; ++ix1) {
        resp[ix1].re = res[ix2++];
        resp[ix1].im = res[ix2++];
      }
      ix2 = fmax - 2;
      fmax = Math.Min(freqResolution, resp.Length);
      while (ix1 < fmax) {
        resp[ix1] = resp[ix2].Conj();
        ++ix1;
        --ix2;
      }
    }

    /// <summary>
    /// Transforms h11 alone whatever the mode, using the packed real transform and the Nyquist
    /// shuffle.
    /// </summary>
    public void GetResponseI(ref double[] resp, int freqResolution) {
      if (m_synthesisNeeded)
        Synthesize();

      if (resp.Length < freqResolution + 2)
        throw new Exception("Response array is too small");
      int ix;
      for (ix = 0; ix < m_tapCount; ++ix) {
        resp[ix] = m_h11[ix];
      }
      // Padding stops at freqResolution; slots beyond it are left as the caller passed them before
      // the transform.
      for (; ix < freqResolution; ++ix) {
        resp[ix] = 0;
      }
      Dsp.FftReal(resp, freqResolution, 1);
      resp[freqResolution] = resp[1];
      resp[1] = resp[freqResolution + 1] = 0;
    }

    public void GetResponseI(ref double[] re, ref double[] im, int freqResolution) {
      if (m_synthesisNeeded)
        Synthesize();

      double[] res = new double[freqResolution + 2];
      GetResponseI(ref res, freqResolution);
      if (re != null) {
        int ix1 = 0, ix2 = 0;
        // Only the freqResolution/2 + 1 non-negative bins are produced, and each array is filled
        // up to its own length or that count.
        int fmax = Math.Min(re.Length, (freqResolution >> 1) + 1);
        while (ix1 < fmax) {
          re[ix1] = res[ix2];
          ++ix1;
          ix2 += 2;
        }
      }
      if (im != null) {
        int ix1 = 0, ix2 = 1;
        int fmax = Math.Min(im.Length, (freqResolution >> 1) + 1);
        while (ix1 < fmax) {
          im[ix1] = res[ix2];
          ++ix1;
          ix2 += 2;
        }
      }
    }

    public void GetResponseI(ref Complex[] resp, int freqResolution) {
      if (m_synthesisNeeded)
        Synthesize();

      double[] res = new double[freqResolution + 2];
      GetResponseI(ref res, freqResolution);
      int ix1 = 0, ix2 = 0;
      // Unlike the A and B overloads, there is no conjugate mirroring, so at most freqResolution/2
      // + 1 entries are written.
      int fmax = Math.Min(resp.Length, (freqResolution >> 1) + 1);
      for (; ix1 < fmax; ++ix1) {
        resp[ix1].re = res[ix2++];
        resp[ix1].im = res[ix2++];
      }
    }

    /// <summary>
    /// Same as GetResponseI but transforms h22 alone, whatever the mode.
    /// </summary>
    public void GetResponseQ(ref double[] resp, int freqResolution) {
      if (m_synthesisNeeded)
        Synthesize();

      if (resp.Length < freqResolution + 2)
        throw new Exception("Response array is too small");
      int ix;
      for (ix = 0; ix < m_tapCount; ++ix) {
        resp[ix] = m_h22[ix];
      }
      for (; ix < freqResolution; ++ix) {
        resp[ix] = 0;
      }
      Dsp.FftReal(resp, freqResolution, 1);
      resp[freqResolution] = resp[1];
      resp[1] = resp[freqResolution + 1] = 0;
    }

    public void GetResponseQ(ref double[] re, ref double[] im, int freqResolution) {
      if (m_synthesisNeeded)
        Synthesize();

      double[] res = new double[freqResolution + 2];
      // Unpacks the h22 response the same way as the re/im overload of GetResponseI.
      GetResponseQ(ref res, freqResolution);
      if (re != null) {
        int ix1 = 0, ix2 = 0;
        int fmax = Math.Min(re.Length, (freqResolution >> 1) + 1);
        while (ix1 < fmax) {
          re[ix1] = res[ix2];
          ++ix1;
          ix2 += 2;
        }
      }
      if (im != null) {
        int ix1 = 0, ix2 = 1;
        int fmax = Math.Min(im.Length, (freqResolution >> 1) + 1);
        while (ix1 < fmax) {
          im[ix1] = res[ix2];
          ++ix1;
          ix2 += 2;
        }
      }
    }

    public void GetResponseQ(ref Complex[] resp, int freqResolution) {
      if (m_synthesisNeeded)
        Synthesize();

      double[] res = new double[freqResolution + 2];
      // Fills at most freqResolution/2 + 1 entries, with no conjugate mirroring.
      GetResponseQ(ref res, freqResolution);
      int ix1 = 0, ix2 = 0;
      int fmax = Math.Min(resp.Length, (freqResolution >> 1) + 1);
      for (; ix1 < fmax; ++ix1) {
        resp[ix1].re = res[ix2++];
        resp[ix1].im = res[ix2++];
      }
    }


    /// <summary>
    /// Returns true if parameters have been changed
    /// </summary>
    public bool Changed {
      // Reading first runs any pending synthesis, which raises the flag, so a parameter change
      // reads back as true until a caller sets it to false.
      get {
        if (m_synthesisNeeded)
          Synthesize();
        return m_changed;
      }
      set {
        m_changed = value;
      }
    }
    #endregion

    /// <summary>
    /// The number of taps
    /// </summary>
    public int TapCount {
      // Unlike the other getters, this does not call Synthesize, so it reports m_tapCount as it
      // stands before any pending synthesis.
      get {
        return m_tapCount;
      }
    }

    /// <summary>
    /// Returns the filter operation mode.
    /// The modes are:
    /// <list type="bullet">
    /// <item>Real         h11 = h22, h12 = h21 = 0</item>
    /// <item>DualReal     h12 = h21 = 0</item>
    /// <item>Complex      h11 = h22, h12 = -h21</item>
    /// <item>General      otherwise</item>
    /// </list>
    /// </summary>
    public Modes Mode {
      get {
        // Synthesis runs first, since a design step may settle which mode applies.
        if (m_synthesisNeeded)
          Synthesize();
        return m_mode;
      }
    }

    /// <summary>
    /// GetTaps and GetResponseA/B read h11 only in Real, h11 and h22 in DualReal, h11 and h21 in
    /// Complex, and all four elements in General.
    /// </summary>
    public enum Modes
    {
      Real,
      DualReal,
      Complex,
      General
    };
  }
}
