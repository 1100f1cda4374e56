/*
 * Declares the COM interface of the Windows Script Host shortcut object. Managed code uses it to
 * read and set a shortcut's arguments, description, icon location and target path, and then to
 * write them out. Every member is dispatched by DISPID, and strings cross the boundary as BSTRs.
 * The getters and setters have no managed body, so each call goes straight to the COM object.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// TypeIdentifier together with the Guid makes this an embedded, type-equivalent interop
    /// interface, so it matches the same interface from the IWshRuntimeLibrary interop assembly at
    /// run time. DefaultMember makes FullName the default property.
    /// </summary>
    [ComImport]
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [TypeIdentifier]
    [DefaultMember("FullName")]
    public interface IWshShortcut
    {
        /// <summary>
        /// FullName is read-only: it is the path of the shortcut file the object was created for.
        /// </summary>
        [DispId(0)]
        string FullName
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(1000)]
        string Arguments
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1000)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1000)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(1001)]
        string Description
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1001)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            [DispId(1001)]
            set;
        }

        [DispId(1003)]
        string IconLocation
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1003)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [param: In, MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1003)]
            set;
        }

        [DispId(1005)]
        string TargetPath
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1005)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1005)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Property setters only change the object in memory; Save writes them to the shortcut
        /// file, so it must be called after the last set.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2001)]
        void Save();
    }
}
