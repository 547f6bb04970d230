/*
 * Local copies of three shell enums marked with TypeIdentifier, so the runtime treats them as the
 * same types as the interop assembly's versions of those names. The __VSHPROPID5 members run
 * downward from -2110, and VSHPROPID_FIRST5 shares -2132 with the last member. In
 * __VSNEWDOCUMENTSTATE, the 255 mask isolates the low-byte states 0 to 2 from the bit-30 and
 * bit-31 flags; -2147483648 is bit 31 as a signed int. In __VSPROVISIONALVIEWINGSTATUS,
 * PVS_Enabled (3) equals 1 | 2.
 */
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Shell.Interop
{
    [TypeIdentifier("89304C43-8901-444e-A12A-A6126883BB09", "Microsoft.VisualStudio.Shell.Interop.__VSHPROPID5")]
    public enum __VSHPROPID5
    {
        VSHPROPID_MinimumDesignTimeCompatVersion = -2110,
        VSHPROPID_ProvisionalViewingStatus = -2112,
        VSHPROPID_SupportedOutputTypes = -2113,
        VSHPROPID_TargetPlatformIdentifier = -2114,
        VSHPROPID_TargetPlatformVersion = -2115,
        VSHPROPID_TargetRuntime = -2116,
        VSHPROPID_AppContainer = -2117,
        VSHPROPID_OutputType = -2118,
        VSHPROPID_ReferenceManagerUser = -2119,
        VSHPROPID_ProjectUnloadStatus = -2120,
        VSHPROPID_DemandLoadDependencies = -2121,
        VSHPROPID_IsFaulted = -2122,
        VSHPROPID_FaultMessage = -2123,
        VSHPROPID_ProjectCapabilities = -2124,
        VSHPROPID_RequiresReloadForExternalFileChange = -2125,
        VSHPROPID_ForceFrameworkRetarget = -2126,
        VSHPROPID_IsProjectProvisioned = -2127,
        VSHPROPID_SupportsCrossRuntimeReferences = -2128,
        VSHPROPID_WinMDAssembly = -2129,
        VSHPROPID_MonikerSameAsPersistFile = -2130,
        VSHPROPID_IsPackagingProject = -2131,
        VSHPROPID_ProjectPropertiesDebugPageArg = -2132,
        VSHPROPID_FIRST5 = -2132,
    }

    [TypeIdentifier("89304C43-8901-444e-A12A-A6126883BB09", "Microsoft.VisualStudio.Shell.Interop.__VSNEWDOCUMENTSTATE")]
    public enum __VSNEWDOCUMENTSTATE
    {
        NDS_Unspecified = 0,
        NDS_Provisional = 1,
        NDS_Permanent = 2,
        NDS_StateMask = 255,
        NDS_OnlyFastViews = 1073741824,
        NDS_NoActivate = -2147483648,
    }

    [TypeIdentifier("89304C43-8901-444e-A12A-A6126883BB09", "Microsoft.VisualStudio.Shell.Interop.__VSPROVISIONALVIEWINGSTATUS")]
    public enum __VSPROVISIONALVIEWINGSTATUS
    {
        PVS_Disabled = 0,
        PVS_EnabledSlow = 1,
        PVS_EnabledLarge = 2,
        PVS_Enabled = 3,
    }
}
