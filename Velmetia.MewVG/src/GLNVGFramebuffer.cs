/*
 * Wraps an OpenGL framebuffer whose color attachment is an image created in a MewVGGL context, for
 * offscreen drawing. Create restores the prior framebuffer binding before it returns, Bind
 * switches to this framebuffer, and Dispose frees the framebuffer and the image once.
 */
namespace Velmetia.MewVG;

public sealed class GLNVGFramebuffer : IDisposable
{
    private readonly MewVGGL _ctx;
    private bool _disposed;

    public int Framebuffer { get; private set; }
    public int Texture { get; private set; }
    public int Image { get; private set; }

    /// <summary>
    /// -1 means not yet captured; the first Bind records the current binding and uses it once
    /// Dispose has reset Framebuffer to 0.
    /// </summary>
    private int _defaultFbo = -1;

    private GLNVGFramebuffer(MewVGGL ctx)
    {
        _ctx = ctx;
    }

    public static GLNVGFramebuffer? Create(MewVGGL ctx, int width, int height, MewVGImageFlags imageFlags)
    {
        GL.EnsureLoaded();
        var fb = new GLNVGFramebuffer(ctx);
        int prevFbo = GL.GetInteger(GetPName.FramebufferBinding);
        // FlipY and Premultiplied are always added to the caller's flags, and no pixel data is
        // passed.
        fb.Image = ctx.CreateImageRGBA(width, height,
            imageFlags | MewVGImageFlags.FlipY | MewVGImageFlags.Premultiplied,
            ReadOnlySpan<byte>.Empty);
        fb.Texture = ctx.ImageHandle(fb.Image);
        fb.Framebuffer = GL.GenFramebuffer();
        GL.BindFramebuffer(FramebufferTarget.Framebuffer, fb.Framebuffer);
        GL.FramebufferTexture2D(FramebufferTarget.Framebuffer,FramebufferAttachment.ColorAttachment0, TextureTarget.Texture2D, fb.Texture, 0);
        // On an incomplete framebuffer the prior binding is restored before Dispose deletes the
        // framebuffer and image, and the caller gets null.
        if (GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer) != FramebufferErrorCode.FramebufferComplete)
        {
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, prevFbo);
            fb.Dispose();
            return null;
        }
        GL.BindFramebuffer(FramebufferTarget.Framebuffer, prevFbo);
        return fb;
    }

    public void Bind()
    {
        GL.EnsureLoaded();
        if (_defaultFbo == -1)
        {
            _defaultFbo = GL.GetInteger(GetPName.FramebufferBinding);
        }
        GL.BindFramebuffer(FramebufferTarget.Framebuffer, Framebuffer != 0 ? Framebuffer : _defaultFbo);
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        _disposed = true;
        if (Framebuffer != 0)
        {
            GL.DeleteFramebuffer(Framebuffer);
        }
        // Image is -1 after disposal; the texture belongs to the image, so it gets no separate
        // delete here.
        if (Image > 0)
        {
            _ctx.DeleteImage(Image);
        }
        Framebuffer = 0;
        Texture = 0;
        Image = -1;
    }
}
