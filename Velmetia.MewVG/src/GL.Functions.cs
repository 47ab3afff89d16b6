namespace Velmetia.MewVG;

/// <summary>
/// Entry points resolved once by <see cref="Load"/> into unmanaged function pointers, and their
/// wrappers.
/// </summary>
internal static unsafe partial class GL
{
    /// <summary>
    /// Each pointer is null until Load runs. The wrappers do not check this, so public callers call
    /// GL.EnsureLoaded first.
    /// </summary>
    private static delegate* unmanaged<int, int*, void> _getIntegerv;
    private static delegate* unmanaged<int, int*, void> _genFramebuffers;
    private static delegate* unmanaged<int, int, void> _bindFramebuffer;
    private static delegate* unmanaged<int, int, int, int, int, void> _framebufferTexture2D;
    private static delegate* unmanaged<int, int> _checkFramebufferStatus;
    private static delegate* unmanaged<int, int*, void> _deleteFramebuffers;
    private static delegate* unmanaged<int, int*, void> _genTextures;
    private static delegate* unmanaged<int, int, void> _bindTexture;
    private static delegate* unmanaged<int, int*, void> _deleteTextures;
    private static delegate* unmanaged<int, int, void> _pixelStorei;
    private static delegate* unmanaged<int, int, int, int, int, int, int, int, void*, void> _texImage2D;
    private static delegate* unmanaged<int, int, int, void> _texParameteri;
    private static delegate* unmanaged<int, void> _generateMipmap;

    /// <summary>
    /// If an entry point is missing, LoadProc throws at that name and the later pointers are not
    /// assigned.
    /// </summary>
    private static void Load()
    {
        _getIntegerv = (delegate* unmanaged<int, int*, void>)LoadProc("glGetIntegerv");
        _genFramebuffers = (delegate* unmanaged<int, int*, void>)LoadProc("glGenFramebuffers");
        _bindFramebuffer = (delegate* unmanaged<int, int, void>)LoadProc("glBindFramebuffer");
        _framebufferTexture2D = (delegate* unmanaged<int, int, int, int, int, void>)LoadProc("glFramebufferTexture2D");
        _checkFramebufferStatus = (delegate* unmanaged<int, int>)LoadProc("glCheckFramebufferStatus");
        _deleteFramebuffers = (delegate* unmanaged<int, int*, void>)LoadProc("glDeleteFramebuffers");
        _genTextures = (delegate* unmanaged<int, int*, void>)LoadProc("glGenTextures");
        _bindTexture = (delegate* unmanaged<int, int, void>)LoadProc("glBindTexture");
        _deleteTextures = (delegate* unmanaged<int, int*, void>)LoadProc("glDeleteTextures");
        _pixelStorei = (delegate* unmanaged<int, int, void>)LoadProc("glPixelStorei");
        _texImage2D = (delegate* unmanaged<int, int, int, int, int, int, int, int, void*, void>)LoadProc("glTexImage2D");
        _texParameteri = (delegate* unmanaged<int, int, int, void>)LoadProc("glTexParameteri");
        _generateMipmap = (delegate* unmanaged<int, void>)LoadProc("glGenerateMipmap");
    }

    /// <summary>
    /// Use this only for names that return a single value, because the buffer holds one int.
    /// </summary>
    public static int GetInteger(GetPName name)
    {
        int value;
        _getIntegerv((int)name, &value);
        return value;
    }

    /// <summary>
    /// Creates one name per call. The framebuffer object itself comes into being at its first bind.
    /// </summary>
    public static int GenFramebuffer()
    {
        int id;
        _genFramebuffers(1, &id);
        return id;
    }

    public static void BindFramebuffer(FramebufferTarget target, int framebuffer)
        => _bindFramebuffer((int)target, framebuffer);

    public static void FramebufferTexture2D(FramebufferTarget target, FramebufferAttachment attachment,
        TextureTarget textarget, int texture, int level)
        => _framebufferTexture2D((int)target, (int)attachment, (int)textarget, texture, level);

    public static FramebufferErrorCode CheckFramebufferStatus(FramebufferTarget target)
        => (FramebufferErrorCode)_checkFramebufferStatus((int)target);

    /// <summary>
    /// Taking the parameter's address is allowed because the parameter is a local.
    /// </summary>
    public static void DeleteFramebuffer(int framebuffer) => _deleteFramebuffers(1, &framebuffer);

    public static int GenTexture()
    {
        int id;
        _genTextures(1, &id);
        return id;
    }

    public static void BindTexture(TextureTarget target, int texture) => _bindTexture((int)target, texture);

    public static void DeleteTexture(int texture) => _deleteTextures(1, &texture);

    /// <summary>
    /// The setting stays in the context's state and affects every later upload.
    /// </summary>
    public static void PixelStore(PixelStoreParameter name, int value) => _pixelStorei((int)name, value);

    /// <summary>
    /// A non-empty span must hold the whole image, because its length is not checked. A 64×32 RGBA
    /// image with unsigned bytes needs 8192 bytes.
    /// </summary>
    public static void TexImage2D(TextureTarget target, PixelInternalFormat internalFormat, int width, int height,
        PixelFormat format, PixelType type, ReadOnlySpan<byte> pixels)
    {
        // An empty span pins to null, which allocates the texture without uploading pixels.
        fixed (byte* p = pixels)
        {
            // Level 0 is the base image, and the border must be 0.
            _texImage2D((int)target, 0, (int)internalFormat, width, height, 0, (int)format, (int)type, p);
        }
    }

    public static void TexParameter(TextureTarget target, TextureParameterName name, int value)
        => _texParameteri((int)target, (int)name, value);

    /// <summary>
    /// This acts on the texture currently bound to the target.
    /// </summary>
    public static void GenerateMipmap(GenerateMipmapTarget target) => _generateMipmap((int)target);
}
