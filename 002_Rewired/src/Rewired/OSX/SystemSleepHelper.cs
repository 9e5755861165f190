namespace Rewired.OSX {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Helps keep the the system awake during input.
    /// </summary>
    public class SystemSleepHelper : IDisposable {
        private const double InputTimeout = 30.0;    // amount of time to keep system awake after last input

        [DllImport("/System/Library/Frameworks/CoreServices.framework/Frameworks/OSServices.framework/OSServices",
                   CallingConvention = CallingConvention.Cdecl, EntryPoint = "UpdateSystemActivity")]
        private static extern short UpdateSystemActivity(
          Byte OverallAct);

        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit",
                   CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOPMAssertionCreateWithDescription")]
        private static extern IntPtr IOPMAssertionCreateWithDescription(
          IntPtr AssertionType,
          IntPtr Name,
          IntPtr Details,
          IntPtr HumanReadableReason,
          IntPtr LocalizationBundlePath,
          double Timeout,
          IntPtr TimeoutAction,
          out UInt32 AssertionID);

        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit",
                   CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOPMAssertionRelease")]
        private static extern IntPtr IOPMAssertionRelease(
          UInt32 AssertionID);

        /// <summary>
        /// IOReturn success is 0; the native calls return it pointer-sized, so it is compared as
        /// IntPtr.Zero.
        /// </summary>
        private static IntPtr kIOReturnSuccess = IntPtr.Zero;
        private static readonly CoreFoundationString AssertionName = new CoreFoundationString("Controller Input");
        private static readonly CoreFoundationString AssertTypeNoDisplaySleep;
        private static readonly bool __supportsNoDisplaySleep;

        private double __lastInputTime;
        private double __lastAssertTime;
        private bool __hasAssertion;
        private UInt32 __assertionId;
        private bool isDisposed;

        #region Constructors

        static SystemSleepHelper() {
            Version osVer = Environment.OSVersion.Version;
            // Display-sleep assertions are used from 10.7 onward; older versions fall back to
            // raising the user activity timer. The major version is checked first so that 11 and
            // later count as supported.
            __supportsNoDisplaySleep = osVer.Major > 10 ||
                                      (osVer.Major == 10 && osVer.Minor >= 7);
            // Created only when supported, so this stays null on older systems and is read only on
            // the assertion path.
            if(__supportsNoDisplaySleep) AssertTypeNoDisplaySleep = new CoreFoundationString("PreventUserIdleDisplaySleep");
        }

        #endregion

        #region Methods

        /// <summary>
        /// A member should call this when input is received to update the last input time.
        /// </summary>
        public void HadInput() {
            // Update last input time
            if(isDisposed) return;
            // Times come from one shared stopwatch, so input, assert and release stamps can be
            // compared directly.
            __lastInputTime = Rewired.Utils.Classes.Utility.Stopwatch.Global.elapsedSeconds;
        }

        /// <summary>
        /// Updates the helper. This raises the system user activity timer.
        /// This should be called frequently.
        /// </summary>
        public void Update() {
            if(isDisposed) return;
            if(__supportsNoDisplaySleep) __UpdateSystemSleepState_NoDisplaySleep();
            else __UpdateSystemSleepState_RaiseTimer();
        }

        /// <summary>
        /// UpdateSystemSleepState implementation for OS versions that raises the sleep timer.
        /// </summary>
        private void __UpdateSystemSleepState_RaiseTimer() {
            double now = Rewired.Utils.Classes.Utility.Stopwatch.Global.elapsedSeconds;
            // Loops at most once in practice, since setting the last assert time to now makes the
            // elapsed-time test fail on the next pass. The timer is raised only if input arrived
            // since the last raise and at least 30 seconds have passed since it; with a raise at
            // 100 s and input at 110 s, the next raise happens at 130 s or later.
            while(__lastInputTime > __lastAssertTime && now - __lastAssertTime >= InputTimeout) {
                // Keep the system awake
                UpdateSystemActivity(0); // UsrActivity
                __lastAssertTime = now;
            }
        }

        /// <summary>
        /// UpdateSystemSleepState implementation for OS versions which support disabling display sleep.
        /// </summary>
        private void __UpdateSystemSleepState_NoDisplaySleep() {
            // Release comes before the create check, so the same update can release a timed-out
            // assertion and, if input is newer than the release, create a new one.
            if(__hasAssertion) {
                // Check if assertion has timed out
                if(Rewired.Utils.Classes.Utility.Stopwatch.Global.elapsedSeconds - __lastInputTime >= InputTimeout) __ReleaseAssertion();
            }
            // Check if an assertion is necessary
            if(__lastInputTime > __lastAssertTime) __CreateAssertion();
        }

        /// <summary>
        /// Creates the NoDisplaySleep assertion, if it hasn't been created.
        /// </summary>
        private void __CreateAssertion() {
            if(__hasAssertion) return;
            // A timeout of 0 with no timeout action means the assertion lasts until it is
            // released, so the 30 second window is enforced here by the release in the update
            // method rather than by the system.
            IntPtr r = IOPMAssertionCreateWithDescription((IntPtr)AssertTypeNoDisplaySleep, (IntPtr)AssertionName, IntPtr.Zero, IntPtr.Zero,
                                                          IntPtr.Zero, 0,
                                                          IntPtr.Zero, out __assertionId);
            // If creation fails, no flag is set, so the next update tries again while input stays
            // newer than the last release.
            if(r == kIOReturnSuccess) {
                // Assertion successfully created
                __hasAssertion = true;
            }
        }

        /// <summary>
        /// Releases the NoDisplaySleep assertion.
        /// </summary>
        private void __ReleaseAssertion() {
            if(!__hasAssertion) return;
            // On a failed release the flag and id are kept, so a later update or Dispose retries
            // with the same id.
            if(IOPMAssertionRelease(__assertionId) != kIOReturnSuccess) return;
            __hasAssertion = false;
            // Stamping the release time means an assertion is created again only for input that
            // arrives after this release.
            __lastAssertTime = Rewired.Utils.Classes.Utility.Stopwatch.Global.elapsedSeconds;
            __assertionId = 0;
        }

        /// <summary>
        /// This destructor will run only if the Dispose method
        /// does not get called.
        /// It gives your base class the opportunity to finalize.
        /// Do not provide destructors in types derived from this class.
        /// </summary> 
        ~SystemSleepHelper() {
            __Dispose(false);
        }
        //Implement IDisposable.

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose() {
            __Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose releases the assertion; the finalizer path just marks the
        /// object disposed.
        /// </summary>
        private void __Dispose(bool disposing) {
            if(isDisposed) return;
            if(disposing) {
                // Dispose managed resources
                if(__supportsNoDisplaySleep) {
                    // Release and remove any remaining assertion
                    __ReleaseAssertion();
                }
            }
            // Dispose unmanaged resources
            // None
            isDisposed = true;
        }

        #endregion
    }
}
