/*
 * Wraps a native action handle so managed code can read its ids, type, subtype and raw data, parse
 * that data as JSON, and start loading or running it. Load and Run register the managed callback
 * with NimbleBridge_CallbackHelper, pass the returned data pointer to the native call, and get it
 * back in the static OnLoad or OnRun trampolines. Those trampolines look up the callback by that
 * pointer and post it to the main thread, wrapping the reported action pointer in a fresh owning
 * handle.
 */
using SimpleJSON;
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Nimble.Aruba
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "Line endings.")]
    public class NimbleBridge_ArubaAction : SafeHandle
    {
        public delegate void LoadCallback(NimbleBridge_ArubaAction action, NimbleBridge_Error error);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnLoadDelegate(IntPtr actionPtr, IntPtr errorPtr, IntPtr callbackDataPtr);

        /// <summary>
        /// Mirrors the native event codes: the integer received in OnRun is cast straight to this
        /// enum.
        /// </summary>
        public enum Event
        {
            RUNNING = 0,
            INTERACTED = 1,
            FINISHED = 2,
        }

        public delegate void RunCallback(
            NimbleBridge_ArubaAction action,
            NimbleBridge_ArubaAction.Event evnt,
            NimbleBridge_Error error);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnRunDelegate(
            IntPtr actionPtr,
            int eventInt,
            IntPtr errorPtr,
            IntPtr callbackDataPtr);

        [DllImport("NimbleCInterfaceAruba")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Line endings.")]
        private static extern void NimbleBridge_ArubaAction_Dispose(IntPtr wrapper);

        [DllImport("NimbleCInterfaceAruba")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Line endings.")]
        private static extern string NimbleBridge_ArubaAction_getRawData(
            NimbleBridge_ArubaAction wrapper);

        [DllImport("NimbleCInterfaceAruba")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Line endings.")]
        private static extern string NimbleBridge_ArubaAction_getTriggerId(
            NimbleBridge_ArubaAction wrapper);

        [DllImport("NimbleCInterfaceAruba")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Line endings.")]
        private static extern string NimbleBridge_ArubaAction_getGovId(
            NimbleBridge_ArubaAction wrapper);

        [DllImport("NimbleCInterfaceAruba")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Line endings.")]
        private static extern string NimbleBridge_ArubaAction_getActionId(
            NimbleBridge_ArubaAction wrapper);

        [DllImport("NimbleCInterfaceAruba")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Line endings.")]
        public static extern string NimbleBridge_ArubaAction_getType(NimbleBridge_ArubaAction wrapper);

        [DllImport("NimbleCInterfaceAruba")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Line endings.")]
        public static extern string NimbleBridge_ArubaAction_getSubType(
            NimbleBridge_ArubaAction wrapper);

        [DllImport("NimbleCInterfaceAruba")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Line endings.")]
        private static extern void NimbleBridge_ArubaAction_Load(
            NimbleBridge_ArubaAction wrapper,
            OnLoadDelegate callback,
            IntPtr cbData);

        [DllImport("NimbleCInterfaceAruba")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Line endings.")]
        private static extern void NimbleBridge_ArubaAction_Run(
            NimbleBridge_ArubaAction wrapper,
            OnRunDelegate callback,
            IntPtr cbData);

        /// <summary>
        /// Leaves the handle zero, so IsInvalid is true and SafeHandle never runs ReleaseHandle for
        /// this instance.
        /// </summary>
        private NimbleBridge_ArubaAction()
            : base(IntPtr.Zero, true)
        {
        }

        /// <summary>
        /// Takes ownership of the native pointer: disposing or finalizing this object hands it to
        /// NimbleBridge_ArubaAction_Dispose.
        /// </summary>
        internal NimbleBridge_ArubaAction(IntPtr handle)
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

        /// <summary>
        /// Returns true unconditionally, reporting success to SafeHandle whatever the native
        /// dispose does.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            NimbleBridge_ArubaAction_Dispose(this.handle);
            return true;
        }

        /// <summary>
        /// Runs on whatever thread native code calls back on, so it does no more than unpack
        /// arguments and defer the user callback to the main thread.
        /// </summary>
        [MonoPInvokeCallback(typeof(OnLoadDelegate))]
        private static void OnLoad(
            IntPtr actionPtr,
            IntPtr errorPtr,
            IntPtr callbackDataPtr)
        {
            var helper = NimbleBridge_CallbackHelper.Get();
            var callback = (LoadCallback)helper.GetData(callbackDataPtr);
            NimbleBridge_Error error = null;
            // A zero error pointer means success and leaves error null; otherwise the pointer is
            // wrapped before the hop so the lambda captures a managed object.
            if (!errorPtr.Equals(IntPtr.Zero))
            {
                error = new NimbleBridge_Error(errorPtr);
            }

            // The action pointer becomes a new owning wrapper inside the lambda, so it is created
            // on the main thread just before the callback runs.
            helper.RunOnMainThread(
                callbackDataPtr,
                () => { callback(new NimbleBridge_ArubaAction(actionPtr), error); });
        }

        [MonoPInvokeCallback(typeof(OnRunDelegate))]
        private static void OnRun(
            IntPtr actionPtr,
            int eventInt,
            IntPtr errorPtr,
            IntPtr callbackDataPtr)
        {
            var helper = NimbleBridge_CallbackHelper.Get();
            var callback = (RunCallback)helper.GetData(callbackDataPtr);
            // The cast never fails: 2 becomes FINISHED, while an unlisted code such as 7 becomes
            // an unnamed Event value the callback must tolerate.
            var evnt = (Event)eventInt;
            NimbleBridge_Error error = null;
            if (!errorPtr.Equals(IntPtr.Zero))
            {
                error = new NimbleBridge_Error(errorPtr);
            }

            // Same hand-off as OnLoad, with the event carried into the lambda.
            helper.RunOnMainThread(
                callbackDataPtr,
                () => { callback(new NimbleBridge_ArubaAction(actionPtr), evnt, error); });
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage(
"Documentation",
"CA1062:Validate arguments of public methods",
Justification = "Line endings."),]
        public void Load(LoadCallback callback)
        {
            // The callback is stored before the native call so the returned data pointer can
            // travel through native code and back into OnLoad; passing this marshals the
            // SafeHandle, keeping it referenced for the duration of the call.
            var data = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
            NimbleBridge_ArubaAction_Load(this, OnLoad, data);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Documentation",
            "CA1062:Validate arguments of public methods",
            Justification = "Line endings."),]
        public void Run(RunCallback callback)
        {
            // Same registration pattern as Load, but native code answers through OnRun with an
            // event code.
            var data = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
            NimbleBridge_ArubaAction_Run(this, OnRun, data);
        }

        /// <summary>
        /// The getters below copy native strings into new managed strings on each call; nothing is
        /// cached.
        /// </summary>
        public string GetGovId()
        {
            return NimbleBridge_ArubaAction_getGovId(this);
        }

        public string GetTriggerId()
        {
            return NimbleBridge_ArubaAction_getTriggerId(this);
        }

        public string GetActionId()
        {
            return NimbleBridge_ArubaAction_getActionId(this);
        }

        /// <summary>
        /// Hides object.GetType with a different return type: it gives the native action type
        /// string, and a call through an object reference still reaches the System.Type version.
        /// </summary>
        public string GetType()
        {
            return NimbleBridge_ArubaAction_getType(this);
        }

        public string GetSubType()
        {
            return NimbleBridge_ArubaAction_getSubType(this);
        }

        public string GetRawData()
        {
            return NimbleBridge_ArubaAction_getRawData(this);
        }

        public SimpleJSON.JSONNode GetJson()
        {
            // Parses GetRawData afresh on every call, so callers wanting repeated access should
            // keep the returned node.
            return JSON.Parse(GetRawData());
        }
    }
}
