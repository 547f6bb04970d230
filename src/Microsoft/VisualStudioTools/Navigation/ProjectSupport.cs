/*
 * Navigation contracts. One provider returns a simple object list for search. A delegate reports
 * the first and last changed lines of a text buffer. A library manager registers and unregisters
 * hierarchies and attaches line-change and idle callbacks to a document.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudioTools.Navigation;
using IServiceProvider = System.IServiceProvider;

namespace Microsoft.VisualStudioTools.Navigation {
    internal interface ICustomSearchListProvider {
        IVsSimpleObjectList2 GetSearchList();
    }

    /// <summary>
    /// Lines firstLine to lastLine of a document's text changed.
    /// </summary>
    internal delegate void TextLineChangeEvent(IVsTextLines lines, int firstLine, int lastLine);

    internal interface ILibraryManager {
        void RegisterHierarchy(IVsHierarchy hierarchy);
        void UnregisterHierarchy(IVsHierarchy hierarchy);
        void RegisterLineChangeHandler(uint document, TextLineChangeEvent lineChanged, Action<IVsTextLines> onIdle);
    }
}
