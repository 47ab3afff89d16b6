using Velmetia.MewVG;
using Velmetia.MewVG.Example;

// Host part: a GL context, then the library's own calls.
EglHost.MakeCurrent();
// This must follow MakeCurrent, because the entry points are looked up while the context is
// current.
MewVGGL.Initialize(EglHost.eglGetProcAddress, MewVGGLProfile.Gl3Core);

var vg = new MewVGGL();
using var fb = GLNVGFramebuffer.Create(vg, 64, 32, MewVGImageFlags.None)
    ?? throw new InvalidOperationException("framebuffer incomplete");
// Both the clear and the read act on the framebuffer that is bound, so they hit the image's
// texture.
fb.Bind();

unsafe
{
    var clearColor = (delegate* unmanaged<float, float, float, float, void>)EglHost.eglGetProcAddress("glClearColor");
    var clear = (delegate* unmanaged<uint, void>)EglHost.eglGetProcAddress("glClear");
    var readPixels = (delegate* unmanaged<int, int, int, int, int, int, byte*, void>)EglHost.eglGetProcAddress("glReadPixels");
    clearColor(1f, 0.5f, 0f, 1f);
    clear(0x4000); // GL_COLOR_BUFFER_BIT
    byte* px = stackalloc byte[4];
    // After the clear, the pixel should read as opaque orange: 255, about 128, 0, 255.
    readPixels(10, 10, 1, 1, 0x1908, 0x1401, px); // GL_RGBA, GL_UNSIGNED_BYTE
    Console.WriteLine($"pixel (10,10) of the 64x32 framebuffer: RGBA {px[0]} {px[1]} {px[2]} {px[3]}");
}
