/*
 * Holds the GUID strings and parsed Guid values that link the package, tool windows and command
 * sets to registration attributes and CommandIDs; strings are constants so attributes can take
 * them.
 */
using System;

namespace GarriDex
{
    static class GuidList
    {
        public const string guidCSharpProjectString = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
        
        public const string guidGarriDexPkgString = "355267c0-b12d-45c5-bd8f-e8f1a58da0e6";
        public const string guidGarriDexCmdSetString = "fddfa12f-d943-4c8a-aa3a-f01223c2aa20";
        
        /// <summary>
        /// The Guid attribute of MyToolWindow.
        /// </summary>
        public const string guidToolWindowPersistanceString = "1a2fc1f5-80f2-49de-8a49-b33306661bdf";
        public const string guidPopupWindowPersistanceString = "1a2fc1f5-80f2-49de-8a49-b33306661bd1";

        public const string guidSolutionExplorerCmdSetString = "2FE0FBA0-F217-4246-B3F4-F29D5D94D840";

        /// <summary>
        /// Parsed once when the class initializes; a malformed string would throw a
        /// TypeInitializationException on first use of GuidList.
        /// </summary>
        public static readonly Guid guidGarriDexCmdSet = new Guid(guidGarriDexCmdSetString);

        public static readonly Guid guidSolutionExplorerCmdSet = new Guid(guidSolutionExplorerCmdSetString);
    }
}
