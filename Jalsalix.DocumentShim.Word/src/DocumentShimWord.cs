/*
 * Adapts a running Word instance to the DocumentShim base by giving it collaborators that all work
 * through one IDomOperations. Word's Application, window and document come either from unmanaged
 * COM pointers or from the second constructor's injected objects. Each collaborator property
 * builds its object from DomOperations on first read and then returns the cached instance.
 * DomOperations is itself built once, from the stored application, document and window. Host
 * details and the active document's path are read straight from the application.
 */
using Microsoft.Office.Interop.Word;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Jalsalix.DocumentShim.DocumentChunk;
using Jalsalix.DocumentShim.DocumentObjects;
using Jalsalix.DocumentShim.TextFormatting;
using Jalsalix.Interop;
using Jalsalix.Utility;
using Application = Microsoft.Office.Interop.Word.Application;

namespace Jalsalix.DocumentShim.Word
{
    /// <summary>
    /// ComVisible with an AutoDual class interface exposes the public members to COM clients
    /// through a generated dual interface.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DocumentShimWord : DocumentShim
    {
        private readonly ILogger logger = LoggerFactory.GetLogger(typeof(DocumentShimWord));
        private Application wordInstance;
        private IDocumentChunker chunker;
        private IBookmarkManager bookmarkManager;
        private ITextFormatter textFormatter;
        private IDomOperations domOperations;
        private ITableOfAuthoritiesManager toaManager;
        private IHyperLink hyperLink;
        private Jalsalix.DocumentShim.HyperlinkManager.IHyperlinkManager hyperlinkManager;
        private Document document;
        private Window window;

        /// <summary>
        /// Collaborators are created lazily on first use and then cached; while DomOperations is
        /// null none is created, so the next access tries again.
        /// </summary>
        protected override IDocumentChunker DocumentChunker => chunker ?? (DomOperations is IDomOperations dom ? chunker = new DocumentChunker(dom) : null);
        protected override IBookmarkManager BookmarkManager => bookmarkManager ?? (DomOperations is IDomOperations dom ? bookmarkManager = new WordBookmarkManager(wordInstance, dom) : null);
        protected override ITextFormatter TextFormatter => textFormatter ?? (DomOperations is IDomOperations dom ? textFormatter = new TextFormatter(dom) : null);

        protected override IDomOperations DomOperations
        {
            get
            {
                try
                {
                    // Once created, the instance is kept even if the user later switches
                    // documents; only a null field leads to the checks below.
                    if (domOperations != null)
                    {
                        return domOperations;
                    }

                    // The stored document may be null after a failed constructor, or may have been
                    // closed since. In either case it is not among the open documents, and Word's
                    // active document replaces it.
                    if (!wordInstance.Documents.Cast<object>().Contains(document))
                    {
                       document = wordInstance.ActiveDocument;
                    }
                    // The same check for the window, so the operations are built over a window
                    // that is still open.
                    if (!wordInstance.Windows.Cast<object>().Contains(window))
                    {
                        window = wordInstance.ActiveWindow;
                    }
                    return domOperations = new WordDomOperations(wordInstance, document, window);
                }
                catch (Exception ex)
                {
                    logger.LogError("Error in DocumentShimWord DomOperations.", ex);
                    // Callers of the lazy properties receive null here and build no collaborator.
                    return null;
                }
            }
        }

        /// <summary>
        /// Building the table-of-authorities manager also reads BookmarkManager and TextFormatter,
        /// which creates and caches those two as well if they were not yet set.
        /// </summary>
        protected override ITableOfAuthoritiesManager TableOfAuthoritiesManager => toaManager ?? (DomOperations is IDomOperations dom ? toaManager = new TableOfAuthoritiesManager(dom, BookmarkManager, TextFormatter) : null);
        protected override IHyperLink HyperLink => hyperLink ?? (DomOperations is IDomOperations dom ? hyperLink = new WordHyperLink(dom) : null);
        /// <summary>
        /// The second constructor takes no hyperlink manager, so this one is always built here on
        /// first use.
        /// </summary>
        protected override Jalsalix.DocumentShim.HyperlinkManager.IHyperlinkManager HyperlinkManager => hyperlinkManager ?? (DomOperations is IDomOperations dom ? hyperlinkManager = new Jalsalix.DocumentShim.HyperlinkManager.HyperlinkManager(dom, TextFormatter) : null);

        /// <summary>
        /// Constructor
        /// </summary>
        public DocumentShimWord(IntPtr appPtr, object hostOperations, IntPtr windowPtr) : base((IHostOperations)hostOperations)
        {
            try
            {
                // The unmanaged pointers are turned back into the objects behind them and cast to
                // their types; if either conversion fails the error is only logged, leaving the
                // fields null.
                wordInstance = (Application)Marshal.GetObjectForIUnknown(appPtr);
                window = (Window)Marshal.GetObjectForIUnknown(windowPtr);
                // The document is taken from the passed window, so the shim starts out bound to
                // the document shown there rather than to whichever one is active.
                document = window.Document;
            }
            catch (Exception ex)
            {
                logger.LogError("Failed to get COM objects.", ex);
            }
        }

        /// <summary>
        /// Overloaded constructor 
        /// </summary>
        public DocumentShimWord(Application wordInstance,
                                IDocumentChunker chunker,
                                IBookmarkManager bookmarkManager,
                                ITextFormatter textFormatter,
                                IDomOperations domOperations,
                                ITableOfAuthoritiesManager tableOfAuthoritiesManager,
                                IHyperLink hyperLink,
                                IHostOperations hostOps) : base(hostOps)
        {
            // Injecting domOperations makes the DomOperations getter return it at once, so it
            // never reads the document and window fields, which this constructor leaves unset.
            this.wordInstance = wordInstance;
            this.chunker = chunker;
            this.bookmarkManager = bookmarkManager;
            this.textFormatter = textFormatter;
            this.domOperations = domOperations;
            this.toaManager = tableOfAuthoritiesManager;
            this.hyperLink = hyperLink;
        }

        /// <summary>
        /// Collects Word's language, name, version and build together with the bitness of the
        /// current process, and returns them serialized as JSON.
        /// </summary>
        public override string GetHostInformation()
        {
            var hostInformation = new Jalsalix.DocumentShim.SystemInformation.HostInformation
            {
                Language = wordInstance.Language.ToString(),
                Name = wordInstance.Name,
                Version = wordInstance.Version,
                Build = wordInstance.Build,
                Bitness = Environment.Is64BitProcess ? "64" : "32"
            };
            return DocumentShimExtensions.ToJson(hostInformation);
        }

        /// <summary>
        /// Reads the path from Word's active document, not from the document field that
        /// DomOperations uses.
        /// </summary>
        public override string GetDocumentPathName()
        {
            return wordInstance.ActiveDocument.FullName;
        }

        /// <summary>
        /// Returning null gives the object an unlimited lease under .NET remoting, so it is not
        /// disconnected after idle time.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

    }
}
