/*
 * Implements the host's application event interface so the add-in can receive document, option,
 * startup and shutdown notifications through delegates that can be set at any time. Eight events
 * are forwarded to their delegate when one is assigned. Every other event is accepted and answered
 * with kEventNotHandled. Document-change notifications can be held back: PauseDocumentChange
 * raises a shared counter and returns a handle whose disposal lowers it, and OnDocumentChange
 * drops events while the counter is above zero. Wrapping an edit in a using block around the
 * returned handle ends the pause even when the edit throws.
 */
using System;
using Inventor;

namespace PropertyTools.UI
{
    internal sealed class InventorApplicationEventsSink : ApplicationEventsSink
    {
        /// <summary>
        /// Number of pause handles handed out and not yet disposed; any value above zero silences
        /// OnDocumentChange. Nested pauses stack: two open handles give 2, disposing the inner one
        /// leaves 1 and events stay suppressed, and forwarding resumes only when the outer one
        /// brings it to 0.
        /// </summary>
        private int m_documentChangePauseCount;

        /// <summary>
        /// Each handler is optional and may be swapped at any time. A null handler means the
        /// matching event is answered with kEventNotHandled and otherwise ignored. These delegate
        /// types match the host's event signatures, so a handler sets the handling code itself.
        /// </summary>
        internal ApplicationEventsSink_OnNewDocumentEventHandler OnNewDocumentHandler { get; set; }
        internal ApplicationEventsSink_OnOpenDocumentEventHandler OnOpenDocumentHandler { get; set; }
        internal ApplicationEventsSink_OnActivateDocumentEventHandler OnActivateDocumentHandler { get; set; }
        internal ApplicationEventsSink_OnSaveDocumentEventHandler OnSaveDocumentHandler { get; set; }
        /// <summary>
        /// Unlike the others, this callback is a plain Action with no handling code, and it
        /// receives the change reasons as an unsigned integer rather than the host's enum.
        /// </summary>
        internal System.Action<_Document, EventTimingEnum, uint, NameValueMap> OnDocumentChangeHandler { get; set; }
        internal ApplicationEventsSink_OnApplicationOptionChangeEventHandler OnApplicationOptionChangeHandler { get; set; }
        internal ApplicationEventsSink_OnReadyEventHandler OnReadyHandler { get; set; }
        internal ApplicationEventsSink_OnQuitEventHandler OnQuitHandler { get; set; }

        /// <summary>
        /// Starts a pause on document-change forwarding and returns the handle that ends it. Each
        /// call must be matched by disposing its handle; a handle that is never disposed leaves
        /// forwarding off for the rest of the sink's life, since only the handle lowers the
        /// counter.
        /// </summary>
        internal IDisposable PauseDocumentChange()
        {
            m_documentChangePauseCount++;
            return new PauseHandle(this);
        }

        public void OnNewDocument(_Document DocumentObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            // The out parameter must be assigned on every path, including when no handler is set.
            // When a handler exists, its own out assignment replaces this default. The same
            // pattern repeats in the other forwarding methods below.
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
            OnNewDocumentHandler?.Invoke(DocumentObject, BeforeOrAfter, Context, out HandlingCode);
        }

        public void OnOpenDocument(_Document DocumentObject, string FullDocumentName, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
            OnOpenDocumentHandler?.Invoke(DocumentObject, FullDocumentName, BeforeOrAfter, Context, out HandlingCode);
        }

        public void OnActivateDocument(_Document DocumentObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
            OnActivateDocumentHandler?.Invoke(DocumentObject, BeforeOrAfter, Context, out HandlingCode);
        }

        public void OnSaveDocument(_Document DocumentObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
            OnSaveDocumentHandler?.Invoke(DocumentObject, BeforeOrAfter, Context, out HandlingCode);
        }

        /// <summary>
        /// Forwards the change to the callback only while no pause is open. The callback has no say
        /// in the handling code, which is always reported as kEventNotHandled.
        /// </summary>
        public void OnDocumentChange(_Document DocumentObject, EventTimingEnum BeforeOrAfter, CommandTypesEnum ReasonsForChange, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
            // A suppressed event is dropped, not queued. Changes made during a pause never reach
            // the callback, and this applies to both the before and the after timing of the same
            // change.
            if (m_documentChangePauseCount > 0)
            {
                return;
            }

            // The cast keeps the numeric value of ReasonsForChange, so combined flags arrive as
            // the same bit pattern in the unsigned integer.
            OnDocumentChangeHandler?.Invoke(DocumentObject, BeforeOrAfter, (uint)ReasonsForChange, Context);
        }

        public void OnApplicationOptionChange(EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
            OnApplicationOptionChangeHandler?.Invoke(BeforeOrAfter, Context, out HandlingCode);
        }

        public void OnReady(EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
            OnReadyHandler?.Invoke(BeforeOrAfter, Context, out HandlingCode);
        }

        public void OnQuit(EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
            // Whatever handling code the quit handler sets is passed back to the host unchanged.
            OnQuitHandler?.Invoke(BeforeOrAfter, Context, out HandlingCode);
        }

        /// <summary>
        /// The events from here through OnResizeView are required by the interface but not
        /// forwarded. Each one only reports kEventNotHandled, leaving the event to the host.
        /// </summary>
        public void OnInitializeDocument(_Document DocumentObject, string FullDocumentName, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnCloseDocument(_Document DocumentObject, string FullDocumentName, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnTerminateDocument(_Document DocumentObject, string FullDocumentName, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnDeactivateDocument(_Document DocumentObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnUndoOpenDocument(_Document DocumentObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnNewView(View ViewObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnDisplayModeChange(View ViewObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnCloseView(View ViewObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnActivateView(View ViewObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnDeactivateView(View ViewObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnNewWebView(WebView WebViewObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnCloseWebView(WebView WebViewObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnActivateWebView(WebView WebViewObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnDeactivateWebView(WebView WebViewObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnWebViewAct(WebView WebViewObject, string ActionID, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnNewEditObject(object EditObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnTranslateDocument(bool TranslatingIn, _Document DocumentObject, string FullFileName, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnActiveProjectChanged(DesignProject ProjectObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnProjectDeleted(DesignProject ProjectObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnProjectRenamed(DesignProject ProjectObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnProjectAdded(DesignProject ProjectObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnMigrateDocument(_Document DocumentObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnRestart32BitHost(EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnMoveApplicationWindow(Application ApplicationObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnResizeApplicationWindow(Application ApplicationObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnMoveView(View ViewObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnResizeView(View ViewObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        /// <summary>
        /// Ends one pause when disposed. It holds a reference back to the sink so it can lower that
        /// sink's private counter.
        /// </summary>
        private sealed class PauseHandle : IDisposable
        {
            private InventorApplicationEventsSink m_owner;

            internal PauseHandle(InventorApplicationEventsSink owner)
            {
                m_owner = owner;
            }

            public void Dispose()
            {
                // Taking the owner and clearing the field first means Dispose counts only once. A
                // second call finds no owner and leaves the counter alone, so disposing the same
                // handle twice cannot end another caller's pause.
                InventorApplicationEventsSink owner = m_owner;
                m_owner = null;
                // The lower bound keeps the counter from going below zero, so the pause check in
                // OnDocumentChange stays a simple greater-than-zero test.
                if (owner != null && owner.m_documentChangePauseCount > 0)
                {
                    owner.m_documentChangePauseCount--;
                }
            }
        }
    }
}
