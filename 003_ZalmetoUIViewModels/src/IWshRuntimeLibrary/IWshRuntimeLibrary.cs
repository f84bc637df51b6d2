/*
 * Declares a COM shortcut interface through which callers set a description and a target path,
 * then save it.
 */
namespace IWshRuntimeLibrary {
    using System;
    using System.Runtime.InteropServices;
    using System.Reflection;

    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [TypeIdentifier]
    [DefaultMember("FullName")]
    [ComImport]
    public interface IWshShortcut
    {
        /// <summary>
        /// The gap members hold vtable slots so the three used members keep the positions the COM
        /// object expects; reordering or removing them shifts every call.
        /// </summary>
        void _VtblGap1_3();
        [DispId(1001)]
        string Description { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        void _VtblGap2_5();
        [DispId(1005)]
        string TargetPath { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        void _VtblGap3_5();
        [DispId(0x7d1)]
        void Save();
    }
}
