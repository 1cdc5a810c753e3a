/*
 * Declares the COM interop types for reading a capture device's frame size: a device enumerator, a
 * property bag, filter and pin enumeration, and a stream-config format query. It also declares the
 * media-type layout and the offsets for reading width and height out of its format block.
 */
using System;
using System.Runtime.InteropServices;

namespace MM.COMMON
{
    /// <summary>
    /// The capture devices' COM interfaces (DirectShow) that the Vision transport asks for a
    /// device's source frame size; each interface is declared up to the last method called.
    /// </summary>
    internal static class MMDirectShow
    {
        /// <summary>
        /// Guid cannot be const in C#, so these are static readonly fields.
        /// </summary>
        public static readonly Guid CLSID_SystemDeviceEnum = new Guid("62BE5D10-60EB-11d0-BD3B-00A0C911CE86");
        public static readonly Guid CLSID_VideoInputDeviceCategory = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
        public static readonly Guid FORMAT_VideoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a");

        /// <summary>
        /// VIDEOINFOHEADER: two RECTs, two DWORDs and a REFERENCE_TIME come before bmiHeader,
        /// whose biWidth and biHeight follow its biSize.
        /// </summary>
        public const int VIDEOINFO_WIDTH_OFFSET = 52;
        /// <summary>
        /// Two 16-byte RECTs, two 4-byte DWORDs and an 8-byte REFERENCE_TIME take 48 bytes, and the
        /// 4-byte biSize brings biWidth to 52; the 4-byte biWidth then puts biHeight at 56.
        /// </summary>
        public const int VIDEOINFO_HEIGHT_OFFSET = 56;

        /// <summary>
        /// Sequential layout in exactly this field order matches the native struct. pbFormat points
        /// to cbFormat bytes, which are a VIDEOINFOHEADER only when formattype equals
        /// FORMAT_VideoInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct AM_MEDIA_TYPE
        {
            public Guid majortype;
            public Guid subtype;
            public int bFixedSizeSamples;
            public int bTemporalCompression;
            public int lSampleSize;
            public Guid formattype;
            public IntPtr pUnk;
            public int cbFormat;
            public IntPtr pbFormat;
        }

        [ComImport, Guid("29840822-5B84-11D0-BD3B-00A0C911CE86"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface ICreateDevEnum
        {
            /// <summary>
            /// PreserveSig returns the HRESULT instead of throwing, so a success code other than
            /// zero, such as an empty category with a null enumerator, can be checked.
            /// </summary>
            [PreserveSig]
            int CreateClassEnumerator([In] ref Guid type, out System.Runtime.InteropServices.ComTypes.IEnumMoniker enumMoniker, int flags);
        }

        [ComImport, Guid("55272A00-42CB-11CE-8135-00AA004BB851"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IPropertyBag
        {
            [PreserveSig]
            int Read([MarshalAs(UnmanagedType.LPWStr)] string propName, out object value, IntPtr errorLog);
        }

        /// <summary>
        /// COM calls go by vtable slot, so every method before EnumPins must stay declared and in
        /// this order, or EnumPins would call the wrong slot.
        /// </summary>
        [ComImport, Guid("56a86895-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IBaseFilter
        {
            [PreserveSig] int GetClassID(out Guid classID);
            [PreserveSig] int Stop();
            [PreserveSig] int Pause();
            [PreserveSig] int Run(long start);
            [PreserveSig] int GetState(int msTimeout, out int state);
            [PreserveSig] int SetSyncSource(IntPtr clock);
            [PreserveSig] int GetSyncSource(out IntPtr clock);
            [PreserveSig] int EnumPins(out IEnumPins enumPins);
        }

        [ComImport, Guid("56a86892-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IEnumPins
        {
            /// <summary>
            /// fetched is an IntPtr so zero can be passed when asking for one pin. SizeParamIndex
            /// ties the array's length to cPins.
            /// </summary>
            [PreserveSig]
            int Next(int cPins, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.IUnknown, SizeParamIndex = 0)] object[] pins, IntPtr fetched);
        }

        [ComImport, Guid("C6E13340-30AC-11d0-A18C-00A0C9118956"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IAMStreamConfig
        {
            /// <summary>
            /// SetFormat must stay declared ahead of GetFormat, because that order fixes
            /// GetFormat's slot.
            /// </summary>
            [PreserveSig] int SetFormat(IntPtr pmt);
            [PreserveSig] int GetFormat(out IntPtr pmt);
        }
    }
}
