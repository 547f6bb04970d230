/*
 * Numeric command IDs for the package's menu commands, in two ranges: 0x100 to 0x103, and a second
 * range starting at 0x1000.
 */
namespace GarriDex
{
    internal static class PkgCmdIDList
    {
        public const uint cmdidEgretMainMenuCommand = 0x100;

        public const uint cmdidEgretTool = 0x101;

        public const uint cmdidImportWizard = 0x102;

        public const uint cmdidCreateWizard = 0x103;

        public const uint cmdidEgretBuildMenuCommand = 0x1000;
        
        public const uint cmdidEgretBuildEngineMenuCommand = 0x1001;

        public const uint cmdidEgretPublishMenuCommand = 0x1002;

        public const uint cmdidAutoBuildMenuCommand = 0x1004;
    }
}
