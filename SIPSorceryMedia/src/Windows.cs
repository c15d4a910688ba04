/*
 * Wraps native media and security resources (DTLS, SRTP, VPX codecs, swscale contexts and a Media
 * Foundation source reader) in managed classes whose public Dispose calls Dispose(true) and then
 * suppresses finalization, so native pointers are released only on an explicit dispose. It also
 * maps a video subtype enum to Media Foundation GUIDs and FFmpeg pixel formats, which must stay in
 * step with each other. Marshalling helpers own unmanaged strings and buffers until they are
 * disposed. A module uninitializer runs registered handlers when the domain unloads or the process
 * exits. Fixed-size field-less structs reserve native layouts that are reached only through
 * pointers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
namespace SIPSorceryMedia {
   public unsafe partial class DtlsManaged : IDisposable {
      DtlsNativeContext* _k;
      static int VerifyPeer(int ok, x509_store_ctx_st* ctx)
      {
         return 1;
      }
      /// <summary>
      /// Only the disposing path releases anything; a call with false does nothing, so native state
      /// left undisposed is never freed here.
      /// </summary>
      protected virtual void Dispose(bool disposing)
      {
         if (disposing)
            ReleaseResources();
      }
      public void Dispose()
      {
         // Releasing first and then suppressing finalization means that if ReleaseResources
         // throws, the object stays registered for finalization.
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }   
}
namespace SIPSorceryMedia {
   public class VideoSubTypesHelper {

        /// <summary>
        /// Translates the subtype enum to the Media Foundation format GUID used when negotiating
        /// media types. For example, I420 yields MFVideoFormat_I420. Any enum value without a case,
        /// including one added later, throws ApplicationException, so a new subtype needs a case
        /// here and in GetPixelFormatForVideoSubType.
        /// </summary>
        public static _GUID GetGuidForVideoSubType(VideoSubTypesEnum videoModeEnum)
        {
            switch (videoModeEnum)
            {
                case VideoSubTypesEnum.I420:
                    return Module1.MFVideoFormat_I420;
                case VideoSubTypesEnum.RGB24:
                    return Module1.MFVideoFormat_RGB24;
                case VideoSubTypesEnum.RGB32:
                    return Module1.MFVideoFormat_RGB32;
                case VideoSubTypesEnum.YUY2:
                    return Module1.MFVideoFormat_YUY2;
                case VideoSubTypesEnum.BGR24:
                    return Module1.MFVideoFormat_RGB24;
                default:
                    throw new ApplicationException("Video mode not recognised in GetGuidForVideoSubType.");
            }
        }

        /// <summary>
        /// Gives the FFmpeg pixel format for the same enum so frames can be converted with swscale.
        /// RGB32 maps to AV_PIX_FMT_BGRA because 32-bit RGB frames hold blue in the lowest byte of
        /// each pixel. Unknown values throw ApplicationException, just as the GUID mapping does.
        /// </summary>
        public static AVPixelFormat GetPixelFormatForVideoSubType(VideoSubTypesEnum videoModeEnum)
        {
            switch (videoModeEnum)
            {
                case VideoSubTypesEnum.I420:
                    return AVPixelFormat.AV_PIX_FMT_YUV420P;
                case VideoSubTypesEnum.RGB24:
                    return AVPixelFormat.AV_PIX_FMT_RGB24;
                case VideoSubTypesEnum.RGB32:
                    return AVPixelFormat.AV_PIX_FMT_BGRA;
                case VideoSubTypesEnum.YUY2:
                    return AVPixelFormat.AV_PIX_FMT_YUYV422;
                case VideoSubTypesEnum.BGR24:
                    return AVPixelFormat.AV_PIX_FMT_BGR24;
                default:
                    throw new ApplicationException("Video mode not recognised in GetPixelFormatForVideoSubType.");
            }
        }

   } 
}
namespace SIPSorceryMedia {
   /// <summary>
   /// Holds one swscale context for each conversion direction; both are released together on
   /// dispose.
   /// </summary>
   public unsafe class ImageConvert : IDisposable {
      SwsContext* _swsContextRGBToYUV;
      SwsContext* _swsContextYUVToRGB;
      public ImageConvert()
      {
         // Starting both contexts at null keeps FreeContexts valid even if no conversion ever ran,
         // because sws_freeContext does nothing for a null context.
         _swsContextRGBToYUV = null;
         _swsContextYUVToRGB = null;
      }
      /// <summary>
      /// Frees both contexts unconditionally and leaves the fields holding their old pointer
      /// values.
      /// </summary>
      void FreeContexts()
      {
         Module1.sws_freeContext(_swsContextRGBToYUV);
         Module1.sws_freeContext(_swsContextYUVToRGB);
      }
      protected virtual void Dispose(bool disposing)
      {
         if (disposing)
            FreeContexts();
      }
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }    
}
namespace SIPSorceryMedia {
    /// <summary>
    /// Plain data record describing one capture device mode: which device, its frame dimensions and
    /// the subtype GUID together with a display name. It does no validation, and callers fill every
    /// field.
    /// </summary>
    public class VideoMode {
      public string DeviceFriendlyName;
      public int DeviceIndex;
      public uint Width;
      public uint Height;
      public Guid VideoSubType;
      public string VideoSubTypeFriendlyName;
   }
}
namespace SIPSorceryMedia {
   public unsafe partial class MFVideoSampler : IDisposable {
      IMFSourceReader* _videoReader;
      IMFMediaSink* _audioSink;
      /// <summary>
      /// Static, so every sampler instance shares this one flag.
      /// </summary>
      static int _isInitialised = 0;
      uint videoStreamIndex;
      /// <summary>
      /// Public and writable, unlike Width and Height, which expose only their backing fields.
      /// </summary>
      public int Stride;
      int _width;
      int _height;
      public int Width
      {
         get { return _width; }
      }
      public int Height
      {
         get { return _height; }
      }
      protected virtual void Dispose(bool disposing)
      {
         if (disposing)
            ReleaseResources();
      }
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }    
}
namespace msclr.interop {
    internal class context_node_base {
        public context_node_base() { }
        /// <summary>
        /// Static flag shared by every context node type and set to true when the class is first
        /// used.
        /// </summary>
        public static bool _Needs_Context = true;
    }
    /// <summary>
    /// Collects the objects created during marshalling so they can all be released at once when the
    /// context is disposed.
    /// </summary>
    internal class marshal_context : IDisposable {
        internal readonly LinkedList<object> _clean_up_list =
            new LinkedList<object>();
        public marshal_context() { }
        /// <summary>
        /// Walks the list in insertion order and disposes each entry that implements IDisposable,
        /// skipping the rest. The list is not cleared afterwards.
        /// </summary>
        void CleanUp()
        {
            foreach (object o in _clean_up_list)
            {
                System.IDisposable d = (o as IDisposable);
                if (d != null)
                    d.Dispose();
            }
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                CleanUp();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Owns a native byte buffer whose pointer is passed to Module1.aos when it is released.
    /// </summary>
    internal unsafe class NativeBuffer : context_node_base, IDisposable {
        sbyte* _ptr;
        void FreeBuffer()
        {
            Module1.aos((void*)_ptr);
        }
        /// <summary>
        /// On the .NET Framework this attribute lets corrupted-state exceptions raised during the
        /// native call reach handlers inside the method instead of tearing down the process.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // Both branches end in the same Module1.aos call on _ptr, either directly or through
            // FreeBuffer, so the buffer is handed over whichever way disposal arrives.
            if (disposing)
                Module1.aos((void*)_ptr);
            else
                FreeBuffer();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
    internal unsafe class UnmanagedStringHolder : context_node_base, IDisposable {
        IntPtr _ip;
        /// <summary>
        /// Copies the managed string into an HGlobal UTF-16 buffer and writes that address through
        /// the caller's char** pointer. The caller's native pointer therefore stays valid only
        /// until this holder is disposed. A null string gives IntPtr.Zero, so the caller receives a
        /// null pointer.
        /// </summary>
        public UnmanagedStringHolder(char** _to_object, string _from_object)
        {
            IntPtr h = Marshal.StringToHGlobalUni(_from_object);
            _ip = h;
            *((void**)_to_object) = _ip.ToPointer();
        }
        /// <summary>
        /// The zero check covers the null-string case, where no buffer was allocated.
        /// </summary>
        void FreeString()
        {
            if (_ip != IntPtr.Zero)
                Marshal.FreeHGlobal(_ip);
        }
      
        /// <summary>
        /// Both paths free the string, so the HGlobal memory is released whether or not the call
        /// comes from Dispose.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                FreeString();
            else
                FreeString();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
namespace SIPSorceryMedia {
   public unsafe class SRTPManaged : IDisposable {
      /// <summary>
      /// Native session handle; ReleaseSession deletes it only when it is non-null.
      /// </summary>
      srtp_ctx_t_** _session;
      string _key;
      static int SRTP_MASTER_KEY_KEY_LEN;
      static int SRTP_MASTER_KEY_SALT_LEN;
      /// <summary>
      /// Copies the field to a local before testing and deleting it. The field keeps its old value
      /// afterwards.
      /// </summary>
      void ReleaseSession()
      {
         srtp_ctx_t_** session = _session;
         if (session != null)
            Module1.delete(session);
      }
      protected virtual void Dispose(bool disposing)
      {
         if (disposing)
            ReleaseSession();
      }
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
      /// <summary>
      /// Sets the SRTP master key to 16 bytes and the master salt to 14 bytes, so a full keying
      /// block is 16 + 14 = 30 bytes.
      /// </summary>
      static SRTPManaged()
      {
         SRTP_MASTER_KEY_KEY_LEN = 16;
         SRTP_MASTER_KEY_SALT_LEN = 14;
      }
   }
}
namespace std {
    /// <summary>
    /// Reserves 32 opaque bytes for a native object that managed code reaches only by pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=32)]
    [NativeCppClass]
    [UnsafeValueType]
    unsafe struct OpaqueLongBlock32 {
        /// <summary>
        /// Hands the block to Module1.ajx with true and zero; SpecialName marks the method for
        /// special handling by the runtime.
        /// </summary>
        [SpecialName]
        public static void InitializeNative(OpaqueLongBlock32* block)
        {
            Module1.ajx(block, true, 0UL);
        }
    }
}

namespace SIPSorceryMedia {
   public unsafe class VPXEncoder : IDisposable {
        vpx_codec_ctx* _vpxCodec;
        vpx_codec_ctx* _vpxDecoder;
        vpx_image* _rawImage;
        int _width;
        int _height;
        /// <summary>
        /// Null pointers and zero dimensions mark the encoder as unconfigured, and ReleaseCodecs
        /// skips every null pointer.
        /// </summary>
        public VPXEncoder()
        {
            _vpxCodec = null;
            _vpxDecoder = null;
            _rawImage = null;
            _width = 0;
            _height = 0;
        }
        /// <summary>
        /// Frees the raw image buffer first and then destroys the encoder and decoder contexts,
        /// each only if non-null. The fields are not reset, so the pointers remain set after
        /// release.
        /// </summary>
        void ReleaseCodecs()
        {
            vpx_codec_ctx* vpxCodec;
            vpx_image* rawImage = (_rawImage);
            if (rawImage != null)
                Module1.vpx_img_free(rawImage);
            vpxCodec = _vpxCodec;
            if (vpxCodec != null)
                Module1.vpx_codec_destroy(vpxCodec);
            vpxCodec = _vpxDecoder;
            if (vpxCodec != null)
                Module1.vpx_codec_destroy(vpxCodec);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                ReleaseCodecs();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
namespace b {
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.ConstrainedExecution;
    using System.Security;
    using System.Threading;
    // The class handles uninitialization of the C++/CLI DLL for the default domains.
    internal class ModuleUninitializer : Stack {
        /// <summary>
        /// Guards the handler stack during both registration and invocation, so adding a handler
        /// cannot interleave with a run of the handlers.
        /// </summary>
        static object @lock;
        internal static ModuleUninitializer _ModuleUninitializer;
        /// <summary>
        /// The lockTaken flag with Monitor.Enter(ref) releases the lock in finally only if it was
        /// actually acquired, even when an asynchronous exception interrupts Enter.
        /// </summary>
        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                // Prepares the delegate ahead of time so it can run inside the constrained region
                // at unload without first needing JIT compilation.
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            } finally {
                if (lockTaken) Monitor.Exit(@lock);
            }
        }
        /// <summary>
        /// Creates the lock before the singleton so that the lock exists before any AddHandler call
        /// can reach the instance.
        /// </summary>
        [SecurityCritical]
        static ModuleUninitializer()
        {
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }
        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler handler = new EventHandler(SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }
        [SecurityCritical]
        [PrePrepareMethod]
        void SingletonDomainUnload(Object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                foreach (EventHandler handler in this)
                {
                    handler(source, arguments);
                }
            } finally {
                if (lockTaken) Monitor.Exit(@lock);
            }
        }
   }
}
namespace b {
   /// <summary>
   /// The protected constructor taking SerializationInfo is needed for the Serializable exception
   /// to be deserialized.
   /// </summary>
   [Serializable]
   internal class OpenMPWithMultipleAppdomainsException : Exception {
      protected OpenMPWithMultipleAppdomainsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
         : base(info, context)
      {
      }
      public OpenMPWithMultipleAppdomainsException()
      {
      }
   }
}

/// <summary>
/// Each OpaqueLongBlock struct has no fields and exists only to reserve the exact native byte size
/// named in its layout, so pointer arithmetic and stack copies match the native object.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=130)]
[UnsafeValueType]
[NativeCppClass]
unsafe struct OpaqueLongBlock130
{
}

[StructLayout(LayoutKind.Sequential, Size=134)]
[UnsafeValueType]
[NativeCppClass]
unsafe struct OpaqueLongBlock134
{
}

[StructLayout(LayoutKind.Sequential, Size=35)]
[UnsafeValueType]
[NativeCppClass]
unsafe struct OpaqueLongBlock35
{
}

[StructLayout(LayoutKind.Sequential, Size=36)]
[UnsafeValueType]
[NativeCppClass]
unsafe struct OpaqueLongBlock36
{
}

[StructLayout(LayoutKind.Sequential, Size=37)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueLongBlock37
{
}

[StructLayout(LayoutKind.Sequential, Size=38)]
[UnsafeValueType]
[NativeCppClass]
unsafe struct OpaqueLongBlock38
{
}

[StructLayout(LayoutKind.Sequential, Size=39)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueLongBlock39
{
}

[StructLayout(LayoutKind.Sequential, Size=40)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueLongBlock40
{
}

[StructLayout(LayoutKind.Sequential, Size=41)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueLongBlock41
{
}

[StructLayout(LayoutKind.Sequential, Size=42)]
[UnsafeValueType]
[NativeCppClass]
unsafe struct OpaqueLongBlock42
{
}

[StructLayout(LayoutKind.Sequential, Size=43)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueLongBlock43
{
}

[StructLayout(LayoutKind.Sequential, Size=47)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueLongBlock47
{
}

[StructLayout(LayoutKind.Sequential, Size=49)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueLongBlock49
{
}

[StructLayout(LayoutKind.Sequential, Size=50)]
[UnsafeValueType]
[NativeCppClass]
unsafe struct OpaqueLongBlock50
{
}

[StructLayout(LayoutKind.Sequential, Size=51)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueLongBlock51
{
}

[StructLayout(LayoutKind.Sequential, Size=62)]
[UnsafeValueType]
[NativeCppClass]
unsafe struct OpaqueLongBlock62
{
}

[StructLayout(LayoutKind.Sequential, Size=66)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueLongBlock66
{
}

[StructLayout(LayoutKind.Sequential, Size=68)]
[UnsafeValueType]
[NativeCppClass]
unsafe struct OpaqueLongBlock68
{
}

[StructLayout(LayoutKind.Sequential, Size=90)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueLongBlock90
{
}

/// <summary>
/// Same technique as the OpaqueLongBlock structs, but without UnsafeValueType; these are sized
/// blocks with no managed fields.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=20)]
[NativeCppClass]
unsafe struct OpaqueIntBlock20
{
}

[StructLayout(LayoutKind.Sequential, Size=44)]
[NativeCppClass]
unsafe struct OpaqueIntBlock44
{
}

[StructLayout(LayoutKind.Sequential, Size=20)]
[NativeCppClass]
unsafe struct OpaqueIntBlock20B
{
}

[StructLayout(LayoutKind.Sequential, Size=28)]
[NativeCppClass]
unsafe struct OpaqueIntBlock28
{
}

[StructLayout(LayoutKind.Sequential, Size=36)]
[NativeCppClass]
unsafe struct OpaqueIntBlock36
{
}

[StructLayout(LayoutKind.Sequential, Size=44)]
[NativeCppClass]
unsafe struct OpaqueIntBlock44B
{
}

[StructLayout(LayoutKind.Sequential, Size=12)]
[NativeCppClass]
unsafe struct OpaqueIntBlock12
{
}

/// <summary>
/// FFmpeg structures are declared only by size; their members are read and written by native code
/// through pointers.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=640)]
[UnsafeValueType]
[NativeCppClass]
struct AVFrame
{
}

[StructLayout(LayoutKind.Sequential, Size=192)]
[NativeCppClass]
struct AVIOContext
{
}

[StructLayout(LayoutKind.Sequential, Size=96)]
[UnsafeValueType]
[NativeCppClass]
struct AVPicture
{
}

/// <summary>
/// Eight bytes hold the rational's two 32-bit integers, numerator and denominator.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
struct AVRational
{
}

/// <summary>
/// The nested 32-byte parameter block is likewise opaque and has no fields.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=64)]
[NativeCppClass]
struct EHExceptionRecord
{
    [StructLayout(LayoutKind.Sequential, Size=32)]
    [CLSCompliant(false)]
    [NativeCppClass]
    public struct EHParameters
    {
    }
}

/// <summary>
/// Handle types are four-byte placeholders; code passes pointers to them and never reads their
/// contents.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
struct HDC__
{
}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
struct HINSTANCE__
{
}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
struct HWND__
{
}

/// <summary>
/// Eight bytes is one 64-bit pointer, which is all a COM interface object begins with (its vtable
/// pointer). Methods are reached through that pointer in native code, not through fields here.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
struct IAudioClient
{
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
struct IAudioRenderClient
{
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
struct ICLRRuntimeHost
{
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
struct ICorRuntimeHost
{
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
struct IMFActivate
{
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
struct IMFAttributes
{
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
struct IMFMediaBuffer
{
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
struct IMFMediaSink
{
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
struct IMFMediaSource
{
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
public unsafe struct IMFMediaType
{
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
struct IMFMediaTypeHandler
{
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
struct IMFSample
{
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
struct IMFSinkWriter
{
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
public unsafe struct IMFSourceReader
{
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
struct IMFSourceResolver
{
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
struct IMFStreamSink
{
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
struct IMMDevice
{
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
struct IMMDeviceEnumerator
{
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
struct IPropertyStore
{
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
struct IUnknown
{
}

[StructLayout(LayoutKind.Sequential, Size=32)]
[NativeCppClass]
struct SwsFilter
{
}

[StructLayout(LayoutKind.Sequential, Size=16)]
[NativeCppClass]
struct _Collvec
{
}

[StructLayout(LayoutKind.Sequential, Size=32)]
[NativeCppClass]
struct _Ctypevec
{
}

[StructLayout(LayoutKind.Sequential, Size=44)]
[UnsafeValueType]
[NativeCppClass]
struct _Cvtvec
{
}

/// <summary>
/// Explicit layout with no fields keeps the 16-byte size without declaring any overlapping members.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size=16)]
[UnsafeValueType]
[NativeCppClass]
unsafe struct _Dconst
{
}

[StructLayout(LayoutKind.Sequential, Size=16)]
[NativeCppClass]
struct _EXCEPTION_POINTERS
{
}

/// <summary>
/// A GUID occupies exactly 16 bytes, so values returned by GetGuidForVideoSubType can be copied
/// byte for byte to native code.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=16)]
[NativeCppClass]
[UnsafeValueType]
public unsafe struct _GUID
{
}

[StructLayout(LayoutKind.Sequential, Size=24)]
[NativeCppClass]
struct _SECURITY_ATTRIBUTES
{
}

[StructLayout(LayoutKind.Sequential, Size=64)]
[NativeCppClass]
struct _TP_CALLBACK_ENVIRON_V1
{
}

[StructLayout(LayoutKind.Sequential, Size=72)]
[NativeCppClass]
struct _TP_CALLBACK_ENVIRON_V3
{
}

/// <summary>
/// Another 32-byte opaque block belonging to the Media Foundation object declarations, used only by
/// size.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=32)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct __MIDL___MIDL_itf_mfobjects_0000_0008_0003
{
}
