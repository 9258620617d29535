/*
 * Declares, for COM interop, the event interface through which the CAD host calls into an add-in,
 * plus four handler delegate types whose parameter lists copy some of its members. Each call
 * arrives through IDispatch and is matched by its DispId value and parameter list, not by the
 * method name. Every member hands a handling code back through an out parameter, and all but a few
 * also get a host object and a timing value. Context always arrives as a NameValueMap.
 */
namespace Inventor
{
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// ComImport marks the interface as defined by COM rather than implemented in managed code.
    /// InterfaceIsIDispatch makes every call go through IDispatch::Invoke, so the DispIdAttribute
    /// on each member is what selects it. Members therefore need not be declared in DispId order,
    /// and the values below are not sorted. Changing the GUID cuts the link to the host's interface.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.GuidAttribute("CD4C47ED-C403-4F42-B3BF-0A90F3E89D81")]
    public interface ApplicationEventsSink
    {
        
        /// <summary>
        /// Every member repeats these flags. PreserveSig keeps the signature exactly as declared,
        /// with no HRESULT translation, and InternalCall marks that no managed body exists, so the
        /// runtime routes the call. Any C# method bound to this signature must assign HandlingCode
        /// on every path before returning, because the language requires every out parameter to be
        /// set. DocumentObject and Context arrive as COM interface pointers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333200)]
        void OnNewDocument([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] _Document DocumentObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// Unlike OnNewDocument, this member also receives FullDocumentName, marshaled as a BSTR
        /// and handed over as a .NET string. Its DispId sits out of sequence with its neighbours.
        /// That is harmless for a dispatch interface, but it means no value may be renumbered just
        /// to tidy the order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333225)]
        void OnInitializeDocument([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] _Document DocumentObject, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string FullDocumentName, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// Dispatch arguments are bound by position, so DocumentObject, FullDocumentName,
        /// BeforeOrAfter, Context and HandlingCode must stay in this order.
        /// ApplicationEventsSink_OnOpenDocumentEventHandler, declared after the interface, repeats
        /// exactly this list, so the two must change together.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333201)]
        void OnOpenDocument([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] _Document DocumentObject, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string FullDocumentName, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// Uses the shorter document shape shared with OnNewDocument and OnActivateDocument: the
        /// document, timing, context and handling code, with no name string. Adding a name
        /// parameter here would shift every later argument position.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333202)]
        void OnSaveDocument([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] _Document DocumentObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// The close notification passes the document name as a separate BSTR next to
        /// DocumentObject, so the handler gets the name as a plain string alongside the document
        /// interface.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333203)]
        void OnCloseDocument([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] _Document DocumentObject, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string FullDocumentName, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// Has the same five-parameter shape as the initialize, open and close members, and differs
        /// from them only by name and DispId. That makes a copy-paste slip in the DispId easy to
        /// miss.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333226)]
        void OnTerminateDocument([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] _Document DocumentObject, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string FullDocumentName, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// ApplicationEventsSink_OnActivateDocumentEventHandler has this same four-parameter list,
        /// so any method that fits that delegate also fits this member. Nothing in the language
        /// ties the two together, so keeping them in step is up to whoever edits either one.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333204)]
        void OnActivateDocument([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] _Document DocumentObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// Its signature is identical to OnActivateDocument, and only the DispId tells the two
        /// apart. If a member is copied and its DispId left unchanged, two members claim one
        /// dispatch identifier and the host's call can reach the wrong one.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333205)]
        void OnDeactivateDocument([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] _Document DocumentObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// Has the short document shape, with no name string. BeforeOrAfter is an EventTimingEnum
        /// passed by value, so a handler reads it directly to tell which timing it was called for.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333239)]
        void OnUndoOpenDocument([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] _Document DocumentObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// First of the members that take a View instead of a document. The new-view, display-mode,
        /// close, activate, deactivate, move and resize view members all share the shape View,
        /// timing, context, handling code. They differ only in name and DispId.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333215)]
        void OnNewView([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] View ViewObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// Only the View is passed; no argument carries the display mode itself. A handler that
        /// needs more than the view object has only Context to draw on.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333216)]
        void OnDisplayModeChange([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] View ViewObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// Same View shape as OnNewView. ViewObject is marshaled as an interface pointer, so the
        /// handler works with the host's live view object and not a snapshot.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333218)]
        void OnCloseView([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] View ViewObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// Shares its signature with OnDeactivateView, which sits directly below; only the DispId
        /// separates the two.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333219)]
        void OnActivateView([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] View ViewObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// Mirrors OnActivateView parameter for parameter. Changing one of these two signatures
        /// without the other leaves the pair inconsistent, though the host matches each member on
        /// its own.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333220)]
        void OnDeactivateView([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] View ViewObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// First of the members that take a WebView. They have the same four-parameter layout as
        /// the View family but a different object type, so a handler written for View members
        /// cannot be bound here unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333233)]
        void OnNewWebView([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] WebView WebViewObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// Same WebView shape as OnNewWebView, distinguished by its DispId. That value must match
        /// what the host dispatches for a web view closing, or the call reaches no member.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333232)]
        void OnCloseWebView([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] WebView WebViewObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// Activation for web views follows the same shape as the document and view activation
        /// members, with WebView as the object type.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333230)]
        void OnActivateWebView([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] WebView WebViewObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// Pairs with OnActivateWebView and has an identical parameter list. As with the other
        /// activate and deactivate pairs, only the DispId keeps them apart.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333231)]
        void OnDeactivateWebView([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] WebView WebViewObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// The only WebView member with an extra argument. ActionID arrives as a BSTR between the
        /// view and the timing value, so the positions of BeforeOrAfter, Context and HandlingCode
        /// are one later than in the other WebView members.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333234)]
        void OnWebViewAct([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] WebView WebViewObject, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ActionID, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// Takes no host object, only timing, context and the out handling code. Even with nothing
        /// to inspect, an implementation must still assign HandlingCode before returning.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333210)]
        void OnQuit([System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// EditObject is typed as object and marshaled as IDispatch, so no particular interface is
        /// promised. A handler has to test or cast it to whatever type it expects, and a failed
        /// cast is the handler's to deal with.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333211)]
        void OnNewEditObject([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object EditObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// TranslatingIn comes first and has no MarshalAs. Under COM interop defaults a bool on
        /// such an interface travels as a VARIANT_BOOL, where zero is false and any non-zero value
        /// arrives as true. FullFileName follows the document as a BSTR, mirroring the name
        /// parameter of the open and close members.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333212)]
        void OnTranslateDocument([System.Runtime.InteropServices.InAttribute()] bool TranslatingIn, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] _Document DocumentObject, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string FullFileName, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// First of the members that take a DesignProject. The active-project, deleted, renamed and
        /// added members share the shape project, timing, context, handling code, and differ only
        /// by DispId.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333213)]
        void OnActiveProjectChanged([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] DesignProject ProjectObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// Same DesignProject shape as OnActiveProjectChanged. ProjectObject is passed as an
        /// interface pointer, and this member receives no separate name or path string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333240)]
        void OnProjectDeleted([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] DesignProject ProjectObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// No old or new name is passed as an argument; only the project object, timing and context
        /// arrive.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333241)]
        void OnProjectRenamed([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] DesignProject ProjectObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// Its DispId is not adjacent to the other project members, which does not matter for
        /// dispatch but must be kept exactly as written.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333248)]
        void OnProjectAdded([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] DesignProject ProjectObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// The only member where an extra argument follows BeforeOrAfter. ReasonsForChange, a
        /// CommandTypesEnum passed by value, sits between the timing and Context. Reordering it to
        /// match the other members would break the positional binding.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333214)]
        void OnDocumentChange([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] _Document DocumentObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] CommandTypesEnum ReasonsForChange, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// Has the argument-free shape shared with OnQuit, OnRestart32BitHost and
        /// OnApplicationOptionChange: timing, context and handling code only.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333217)]
        void OnReady([System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// Uses the short document shape, with no name or extra flag. DocumentObject is the only
        /// source of detail about which document is concerned.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333227)]
        void OnMigrateDocument([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] _Document DocumentObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// Another member with no host object. Like every member here, it still returns its outcome
        /// only through the HandlingCode out parameter, since the method itself is void.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333228)]
        void OnRestart32BitHost([System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// No argument says which option changed; only the timing value and Context reach the
        /// handler. ApplicationEventsSink_OnApplicationOptionChangeEventHandler repeats exactly
        /// this three-parameter list.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333229)]
        void OnApplicationOptionChange([System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// The parameter type is written as Inventor.Application so it names the Application type
        /// in this namespace, not any other type of that name that a using directive might bring
        /// in.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333235)]
        void OnMoveApplicationWindow([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] Inventor.Application ApplicationObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// Shares the application-window shape with OnMoveApplicationWindow. No size values are
        /// passed, only the application object, timing and context.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333236)]
        void OnResizeApplicationWindow([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] Inventor.Application ApplicationObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// Returns to the View shape, and like the window members it carries no position values,
        /// only the View itself.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333237)]
        void OnMoveView([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] View ViewObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
        
        /// <summary>
        /// The last View member, matching OnMoveView except for its DispId.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50333238)]
        void OnResizeView([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] View ViewObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
    }
    
    /// <summary>
    /// The parameter list copies
    /// OnActivateDocument, including the out HandlingCode, which every handler must assign.
    /// </summary>
    public delegate void ApplicationEventsSink_OnActivateDocumentEventHandler([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] _Document DocumentObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
    
    /// <summary>
    /// The signature copies
    /// OnApplicationOptionChange: timing, context and the out handling code, with no host object.
    /// </summary>
    public delegate void ApplicationEventsSink_OnApplicationOptionChangeEventHandler([System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
    
    /// <summary>
    /// Matches OnNewDocument parameter for parameter.
    /// </summary>
    public delegate void ApplicationEventsSink_OnNewDocumentEventHandler([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] _Document DocumentObject, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
    
    /// <summary>
    /// The only delegate here with a name string. It copies OnOpenDocument's five parameters in the
    /// same order, with FullDocumentName marshaled as a BSTR, so a method bound to it receives the
    /// same values the interface member gets.
    /// </summary>
    public delegate void ApplicationEventsSink_OnOpenDocumentEventHandler([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] _Document DocumentObject, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string FullDocumentName, [System.Runtime.InteropServices.InAttribute()] EventTimingEnum BeforeOrAfter, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] NameValueMap Context, out HandlingCodeEnum HandlingCode);
}
