/*
 * Local COM declarations of the Windows Script Host shell and its collection, matched to the real
 * COM types by their GUIDs through type equivalence. Only SpecialFolders and CreateShortcut are
 * declared.
 */
namespace IWshRuntimeLibrary {
    using System;
    using System.Runtime.InteropServices;
    using System.Reflection;

    [Guid("F935DC21-1CF0-11D0-ADB9-00C04FD58A0B")]
    [TypeIdentifier]
    [ComImport]
    public interface IWshShell
    {
        [DispId(100)]
        IWshCollection SpecialFolders { [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// The _VtblGap1_3 name makes the runtime skip three vtable slots, so CreateShortcut lands
        /// on its real COM slot.
        /// </summary>
        void _VtblGap1_3();
        [DispId(1002)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateShortcut([In, MarshalAs(UnmanagedType.BStr)] string PathLink);
    }

    [Guid("F935DC27-1CF0-11D0-ADB9-00C04FD58A0B")]
    [TypeIdentifier]
    [DefaultMember("Item")]
    [ComImport]
    public interface IWshCollection
    {
        /// <summary>
        /// DispId 0 marks the default member, which is why the interface names Item as
        /// DefaultMember.
        /// </summary>
        [DispId(0)]
        object Item([In] ref object Index);
    }
}
