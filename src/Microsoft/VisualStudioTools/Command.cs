using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.TextManager.Interop;

namespace Microsoft.VisualStudioTools {
    /// <summary>
    /// Provides base functionality for creating commands.  To use implement DoCommand and then call
    /// CreateCommand to create the actual MenuCommand.  This automatically gets hooked up to a command
    /// ID as well as the most recently focused code window.
    /// </summary>
    abstract class Command {
        /// <summary>
        /// Is called when the command toggles a filer
        /// </summary>
        public virtual int? EditFilterQueryStatus(ref OLECMD cmd, IntPtr pCmdText) { return null; }


        /// <summary>
        /// Called in response to the command on a code window.
        /// </summary>
        public abstract void DoCommand(object sender, EventArgs args);

        /// <summary>
        /// Gets the command ID for this command.  Should be &lt;= 0x3000.
        /// </summary>
        public abstract int CommandId { get; }

        /// <summary>
        /// Gets an event that's raised before the query status comamnd is handled, giving an opportunity to update
        /// command state or to modify it.
        /// </summary>
        public virtual EventHandler BeforeQueryStatus {
            // Null by default, so no handler runs before query status. Override to change the
            // command's state before it is shown.
            get {
                return null;
            }
        }
    }
}
