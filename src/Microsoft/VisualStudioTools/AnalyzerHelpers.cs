/*
 * Internal enums: three shared command IDs starting at 0x10001, and five task dialog icon values
 * numbered 0 to 4.
 */
namespace Microsoft.VisualStudioTools
{
    internal enum SharedCommands
    {
        AddExistingFolder = 0x10001,
        OpenCommandPromptHere = 0x10002,
        CopyFullPath = 0x10003,
    }

    internal enum TaskDialogIcon
    {
        None = 0,
        Error = 1,
        Warning = 2,
        Information = 3,
        Shield = 4,
    }
}
