/*
 * Holds segmented capture settings together with a dirty flag. Each setter that compares its value
 * sets m_NeedApply only when the value actually differs, so unchanged assignments leave it alone.
 * Enabled can turn on only while Available is true; otherwise it is forced off. Reset clears
 * Initialized and Available but leaves the capture values, Enabled and the dirty flag unchanged.
 */
namespace Agilent.CommonBaseband.HWControl {
    using System;

    public class SegmentedCapture : ICloneable
    {
        private bool m_Initialized;
        private bool m_Available;
        private bool m_Enabled;
        private int m_Count;
        private int m_PreTrigger;
        private int m_PostTrigger;
        private bool m_FastRearm;
        private bool m_FixedSegmentSize;
        private RxFpga.SegmentedCaptureControlRegister.TriggerSource m_TriggerSource;
        private int m_SegmentSize;
        private int m_TimeoutInMSec;
        /// <summary>
        /// Starts true in the constructor and is set again by any changing setter below; no code
        /// here clears it.
        /// </summary>
        internal bool m_NeedApply;

        public SegmentedCapture()
        {
            this.m_Initialized = false;
            this.m_Available = false;
            this.m_Enabled = false;
            this.m_NeedApply = true;
        }

        public object Clone()
        {
            // Copies every field, m_NeedApply included, so a clone of a changed object still
            // reports pending changes.
            return this.MemberwiseClone();
        }

        public void Reset()
        {
            // Enabled keeps its value here; only the next set of Enabled, while unavailable,
            // forces it off.
            this.m_Initialized = false;
            this.m_Available = false;
        }

        public bool Initialized
        {
            get
            {
                return this.m_Initialized;
            }
            // Neither this setter nor Available's marks the settings dirty.
            set
            {
                this.m_Initialized = value;
            }
        }

        public bool Available
        {
            get
            {
                return this.m_Available;
            }
            set
            {
                this.m_Available = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return this.m_Enabled;
            }
            set
            {
                // While unavailable, any assignment forces Enabled to false without setting
                // m_NeedApply, even if it was true before.
                if (this.m_Available)
                {
                    if (this.m_Enabled != value)
                    {
                        this.m_Enabled = value;
                        this.m_NeedApply = true;
                    }
                }
                else
                {
                    this.m_Enabled = false;
                }
            }
        }

        public int Count
        {
            get
            {
                return this.m_Count;
            }
            set
            {
                // No range check: any int is accepted here and in the other numeric setters,
                // including zero and negative values.
                if (this.m_Count != value)
                {
                    this.m_Count = value;
                    this.m_NeedApply = true;
                }
            }
        }

        public int PreTrigger
        {
            get
            {
                return this.m_PreTrigger;
            }
            set
            {
                if (this.m_PreTrigger != value)
                {
                    this.m_PreTrigger = value;
                    this.m_NeedApply = true;
                }
            }
        }

        public int PostTrigger
        {
            get
            {
                return this.m_PostTrigger;
            }
            set
            {
                if (this.m_PostTrigger != value)
                {
                    this.m_PostTrigger = value;
                    this.m_NeedApply = true;
                }
            }
        }

        public bool FastRearm
        {
            get
            {
                return this.m_FastRearm;
            }
            set
            {
                if (this.m_FastRearm != value)
                {
                    this.m_FastRearm = value;
                    this.m_NeedApply = true;
                }
            }
        }

        public bool FixedSegmentSize
        {
            get
            {
                return this.m_FixedSegmentSize;
            }
            set
            {
                if (this.m_FixedSegmentSize != value)
                {
                    this.m_FixedSegmentSize = value;
                    this.m_NeedApply = true;
                }
            }
        }

        public RxFpga.SegmentedCaptureControlRegister.TriggerSource TriggerSource
        {
            get
            {
                return this.m_TriggerSource;
            }
            set
            {
                if (this.m_TriggerSource != value)
                {
                    this.m_TriggerSource = value;
                    this.m_NeedApply = true;
                }
            }
        }

        public int SegmentSize
        {
            get
            {
                return this.m_SegmentSize;
            }
            set
            {
                if (this.m_SegmentSize != value)
                {
                    this.m_SegmentSize = value;
                    this.m_NeedApply = true;
                }
            }
        }

        public int TimeoutInMSec
        {
            get
            {
                return this.m_TimeoutInMSec;
            }
            set
            {
                // Same compare-then-mark pattern as the other settings.
                if (this.m_TimeoutInMSec != value)
                {
                    this.m_TimeoutInMSec = value;
                    this.m_NeedApply = true;
                }
            }
        }
    }
}
