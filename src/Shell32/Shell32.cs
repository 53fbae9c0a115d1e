/*
 * Declares COM interfaces for the shell's folder objects, each matched to its COM type by GUID
 * rather than by a referenced type library. The calls form a chain: Folder.ParseName returns the
 * FolderItem for a file name, FolderItem.Verbs returns that item's verb collection, and each
 * FolderItemVerb exposes its display name and a DoIt call that invokes it. Members are bound by
 * the dispatch IDs given on each one.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Shell32 {
    
    
    [ComImport()]
    [Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
    [TypeIdentifier()]
    [DefaultMember("Title")]
    public interface Folder {
        [DispId(1610743813)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        FolderItem ParseName([In] [MarshalAs(UnmanagedType.BStr)] string bName);
    }
    
    [ComImport()]
    [Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
    [TypeIdentifier()]
    [DefaultMember("Name")]
    public interface FolderItem {        
        [DispId(1610743823)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        FolderItemVerbs Verbs();
    }
    
    [ComImport()]
    [Guid("08EC3E00-50B0-11CF-960C-0080C7F4EE85")]
    [TypeIdentifier()]
    [DefaultMember("Name")]
    public interface FolderItemVerb {
        string Name {
            // Dispatch ID 0 makes Name the object's default value.
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1610743811)]
        void DoIt();
    }
    
    [ComImport()]
    [Guid("1F8352C0-50B0-11CF-960C-0080C7F4EE85")]
    [TypeIdentifier()]
    public interface FolderItemVerbs : System.Collections.IEnumerable {

        /// <summary>
        /// Dispatch ID -4 is the standard enumerator member, and the custom marshaler turns the
        /// returned COM enumerator into a .NET IEnumerator so the collection works with foreach.
        /// </summary>
        [DispId(-4)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();
    }
}
