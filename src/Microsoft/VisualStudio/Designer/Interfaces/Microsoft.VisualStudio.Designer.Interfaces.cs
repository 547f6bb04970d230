/*
 * COM interface declared locally by GUID for type equivalence. It exposes a designer's command
 * GUID and its view, which is returned as a raw IUnknown pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Designer.Interfaces
{
    [ComImport()]
    [Guid("7494682A-37A0-11d2-A273-00C04F8EF4FF")]
    [TypeIdentifier()]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVSMDDesigner
    {
        Guid CommandGuid
        {
            get;
        }

        object View
        {
            [return: MarshalAs(UnmanagedType.IUnknown)]
            get;
        }

    }
}
