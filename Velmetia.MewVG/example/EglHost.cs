using System.Runtime.InteropServices;

namespace Velmetia.MewVG.Example;

/// <summary>
/// The host part: an OpenGL 3.3 core context on Mesa through EGL's surfaceless platform, with no
/// window and no surface.
/// </summary>
public static partial class EglHost
{
    private const string Lib = "libEGL.so.1";
    private const int PlatformSurfacelessMesa = 0x31DD;
    private const int OpenGlApi = 0x30A2;
    private const int ContextMajorVersion = 0x3098;
    private const int ContextMinorVersion = 0x30FB;
    private const int ContextOpenGlProfileMask = 0x30FD;
    private const int ContextOpenGlCoreProfileBit = 0x1;
    private const int None = 0x3038;

    private static nint _display;
    private static nint _context;

    [LibraryImport(Lib)] private static partial nint eglGetPlatformDisplay(int platform, nint nativeDisplay, nint[]? attribs);
    [LibraryImport(Lib)] private static partial int eglInitialize(nint display, out int major, out int minor);
    [LibraryImport(Lib)] private static partial int eglBindAPI(int api);
    [LibraryImport(Lib)] private static partial nint eglCreateContext(nint display, nint config, nint share, int[] attribs);
    [LibraryImport(Lib)] private static partial int eglMakeCurrent(nint display, nint draw, nint read, nint context);
    [LibraryImport(Lib)] private static partial int eglGetError();
    [LibraryImport(Lib, StringMarshalling = StringMarshalling.Utf8)] public static partial nint eglGetProcAddress(string name);

    /// <summary>Makes the context current on the calling thread, creating it on first use.</summary>
    public static void MakeCurrent()
    {
        if (_context == 0)
        {
            // The surfaceless platform takes no native display, so the native display and the
            // attribute list are both null.
            _display = eglGetPlatformDisplay(PlatformSurfacelessMesa, 0, null);
            // The checks short-circuit, so eglGetError reports the first call that failed. A throw
            // leaves _context at 0, so the next call tries the whole setup again.
            if (_display == 0 || eglInitialize(_display, out _, out _) == 0 || eglBindAPI(OpenGlApi) == 0)
                throw new InvalidOperationException($"EGL setup failed (0x{eglGetError():X})");
            // Key/value pairs ending with None: a 3.3 core-profile context.
            int[] attribs = [ContextMajorVersion, 3, ContextMinorVersion, 3,
                ContextOpenGlProfileMask, ContextOpenGlCoreProfileBit, None];
            // Config 0 asks for a context with no config, and share 0 shares with no other
            // context.
            _context = eglCreateContext(_display, 0, 0, attribs);
            if (_context == 0)
                throw new InvalidOperationException($"eglCreateContext failed (0x{eglGetError():X})");
        }
        // With no draw or read surface, the context has no usable default framebuffer, so drawing
        // needs a bound framebuffer object.
        if (eglMakeCurrent(_display, 0, 0, _context) == 0)
            throw new InvalidOperationException($"eglMakeCurrent failed (0x{eglGetError():X})");
    }

    /// <summary>Releases the context from the calling thread.</summary>
    public static void Release() => eglMakeCurrent(_display, 0, 0, 0);
}
