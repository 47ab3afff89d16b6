namespace Velmetia.MewVG;

/// <summary>
/// Entry to the OpenGL back end: initialises GL once per process and owns the RGBA images
/// (textures) created through it.
/// </summary>
public sealed class MewVGGL
{
    private readonly Dictionary<int, (int Texture, MewVGImageFlags Flags)> _images = new();
    private int _nextImage = 1;

    /// <summary>
    /// Resolves the GL entry points through <paramref name="getProcAddress"/>; a GL context must
    /// be current.
    /// </summary>
    public static void Initialize(Func<string, nint> getProcAddress, MewVGGLProfile profile)
        => GL.Initialize(getProcAddress, profile);

    /// <summary>
    /// Creates an RGBA texture; an empty <paramref name="data"/> uploads no pixels. Returns the
    /// image id (&gt; 0).
    /// </summary>
    public int CreateImageRGBA(int width, int height, MewVGImageFlags flags, ReadOnlySpan<byte> data)
    {
        GL.EnsureLoaded();
        int tex = GL.GenTexture();
        GL.BindTexture(TextureTarget.Texture2D, tex);
        GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
        GL.TexImage2D(TextureTarget.Texture2D, PixelInternalFormat.Rgba, width, height,
            PixelFormat.Rgba, PixelType.UnsignedByte, data);

        bool mipmaps = (flags & MewVGImageFlags.GenerateMipmaps) != 0;
        bool nearest = (flags & MewVGImageFlags.Nearest) != 0;
        var min = mipmaps
            ? (nearest ? TextureMinFilter.NearestMipmapNearest : TextureMinFilter.LinearMipmapLinear)
            : (nearest ? TextureMinFilter.Nearest : TextureMinFilter.Linear);
        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)min);
        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter,
            (int)(nearest ? TextureMagFilter.Nearest : TextureMagFilter.Linear));
        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS,
            (int)((flags & MewVGImageFlags.RepeatX) != 0 ? TextureWrapMode.Repeat : TextureWrapMode.ClampToEdge));
        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT,
            (int)((flags & MewVGImageFlags.RepeatY) != 0 ? TextureWrapMode.Repeat : TextureWrapMode.ClampToEdge));
        if (mipmaps)
        {
            GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
        }
        GL.BindTexture(TextureTarget.Texture2D, 0);

        int id = _nextImage++;
        _images[id] = (tex, flags);
        return id;
    }

    /// <summary>The GL texture name behind an image, or 0 for an unknown id.</summary>
    public int ImageHandle(int image) => _images.TryGetValue(image, out var img) ? img.Texture : 0;

    public void DeleteImage(int image)
    {
        if (_images.Remove(image, out var img))
        {
            GL.DeleteTexture(img.Texture);
        }
    }
}
