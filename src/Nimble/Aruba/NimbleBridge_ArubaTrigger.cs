/*
 * Wraps a native trigger handle, exposing its id and its actions; getActions walks the native
 * zero-terminated action pointer list through MarshalUtility and gives each entry its own owning
 * NimbleBridge_ArubaAction.
 */
using System;
using System.Runtime.InteropServices;

namespace Nimble.Aruba
{
    public class NimbleBridge_ArubaTrigger : SafeHandle
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Line endings.")]
        [DllImport("NimbleCInterfaceAruba")]
        private static extern void NimbleBridge_ArubaTrigger_Dispose(IntPtr wrapper);

        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Line endings.")]
        [DllImport("NimbleCInterfaceAruba")]
        private static extern string NimbleBridge_ArubaTrigger_getTriggerId(IntPtr wrapper);

        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Line endings.")]
        [DllImport("NimbleCInterfaceAruba")]
        private static extern IntPtr NimbleBridge_ArubaTrigger_getActions(
            IntPtr wrapper);

        /// <summary>
        /// Takes ownership of handle; ReleaseHandle later passes it to
        /// NimbleBridge_ArubaTrigger_Dispose.
        /// </summary>
        internal NimbleBridge_ArubaTrigger(IntPtr handle)
            : base(IntPtr.Zero, true)
        {
            this.SetHandle(handle);
        }

        public override bool IsInvalid
        {
            get
            {
                return this.handle == IntPtr.Zero;
            }
        }

        protected override bool ReleaseHandle()
        {
            NimbleBridge_ArubaTrigger_Dispose(this.handle);
            return true;
        }

        /// <summary>
        /// Passes the raw handle rather than the SafeHandle itself, holding a reference count
        /// for the call.
        /// </summary>
        public string getTriggerId()
        {
            bool added = false;
            try
            {
                this.DangerousAddRef(ref added);
                return NimbleBridge_ArubaTrigger_getTriggerId(this.handle);
            }
            finally
            {
                if (added)
                {
                    this.DangerousRelease();
                }
            }
        }

        public NimbleBridge_ArubaAction[] getActions()
        {
            // For a native list [p1, p2, 0] this yields two actions; a zero list pointer yields
            // null rather than an empty array.
            IntPtr actionsPtr;
            bool added = false;
            try
            {
                this.DangerousAddRef(ref added);
                actionsPtr = NimbleBridge_ArubaTrigger_getActions(this.handle);
            }
            finally
            {
                if (added)
                {
                    this.DangerousRelease();
                }
            }
            return MarshalUtility.ConvertPtrToArray<NimbleBridge_ArubaAction>(
                actionsPtr,
                (IntPtr ptr) => new NimbleBridge_ArubaAction(ptr));
        }
    }
}
