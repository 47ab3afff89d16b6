/*
 * Tests the MewVG OpenGL backend inside an EGL context that the constructor makes current and
 * Dispose releases around each test. Parallel runs are disabled for the whole assembly because the
 * context and GL loading are process-wide. ByName sorts tests ordinally by method name so the A_
 * initialization test runs before B_ and C_, which depend on its successful Initialize call.
 * Results are checked through raw GL entry points fetched with eglGetProcAddress, so the checks do
 * not rely on the wrapper under test.
 */
using Velmetia.MewVG.Example;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velmetia.MewVG.Tests;

/// <summary>GL is initialised once per process, so the initialisation rules run first.</summary>
public sealed class ByName : ITestCaseOrderer
{
    /// <summary>
    /// Ordinal ordering ignores culture, so the A_, B_, C_ prefixes alone fix the order.
    /// </summary>
    public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
        => testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
}

/// <summary>
/// The strings must match ByName's full type name and this test assembly's name for xUnit to find
/// the orderer.
/// </summary>
[TestCaseOrderer("Velmetia.MewVG.Tests.ByName", "Velmetia.MewVG.Tests")]
public sealed class MewVGTests : IDisposable
{
    public MewVGTests() => EglHost.MakeCurrent();

    public void Dispose() => EglHost.Release();

    [Fact]
    public void A_Initialize_rejects_a_missing_entry_point_then_accepts_only_its_first_profile()
    {
        // The resolver returns 0 for one entry point. Initialize must fail naming it and leave GL
        // unloaded, as EnsureLoaded confirms.
        var missing = Assert.Throws<InvalidOperationException>(() => MewVGGL.Initialize(
            n => n == "glGenFramebuffers" ? 0 : EglHost.eglGetProcAddress(n), MewVGGLProfile.Gl3Core));
        Assert.Contains("glGenFramebuffers", missing.Message);
        Assert.Throws<InvalidOperationException>(() => GL.EnsureLoaded());

        MewVGGL.Initialize(EglHost.eglGetProcAddress, MewVGGLProfile.Gl3Core);
        GL.EnsureLoaded();
        // Repeating the same profile is accepted, but a different profile throws and the first one
        // stays in effect.
        MewVGGL.Initialize(EglHost.eglGetProcAddress, MewVGGLProfile.Gl3Core);
        Assert.Throws<InvalidOperationException>(() => MewVGGL.Initialize(EglHost.eglGetProcAddress, MewVGGLProfile.Gles3));
        Assert.Equal(MewVGGLProfile.Gl3Core, GL.Profile);
    }

    [Fact]
    public unsafe void B_Image_flags_pick_filters_and_wrapping_and_DeleteImage_frees_the_texture()
    {
        var getTexParameter = (delegate* unmanaged<int, int, int*, void>)EglHost.eglGetProcAddress("glGetTexParameteriv");
        var isTexture = (delegate* unmanaged<int, byte>)EglHost.eglGetProcAddress("glIsTexture");
        // Param changes the current texture binding, which is reset to 0 after the checks.
        int Param(int texture, TextureParameterName name)
        {
            int value;
            GL.BindTexture(TextureTarget.Texture2D, texture);
            getTexParameter((int)TextureTarget.Texture2D, (int)name, &value);
            return value;
        }
        var vg = new MewVGGL();

        // A 2×2 RGBA image needs 16 bytes. Mipmaps with Nearest give NearestMipmapNearest
        // minification, and RepeatX repeats S only, leaving T clamped.
        int a = vg.CreateImageRGBA(2, 2, MewVGImageFlags.GenerateMipmaps | MewVGImageFlags.Nearest | MewVGImageFlags.RepeatX, new byte[16]);
        // Empty data is allowed, and without filter flags minification is Linear. RepeatY repeats
        // T only.
        int b = vg.CreateImageRGBA(2, 2, MewVGImageFlags.RepeatY, ReadOnlySpan<byte>.Empty);
        int ta = vg.ImageHandle(a), tb = vg.ImageHandle(b);

        Assert.True(a > 0 && b > 0 && a != b && ta != tb);
        Assert.Equal((int)TextureMinFilter.NearestMipmapNearest, Param(ta, TextureParameterName.TextureMinFilter));
        Assert.Equal((int)TextureMagFilter.Nearest, Param(ta, TextureParameterName.TextureMagFilter));
        Assert.Equal((int)TextureWrapMode.Repeat, Param(ta, TextureParameterName.TextureWrapS));
        Assert.Equal((int)TextureWrapMode.ClampToEdge, Param(ta, TextureParameterName.TextureWrapT));
        Assert.Equal((int)TextureMinFilter.Linear, Param(tb, TextureParameterName.TextureMinFilter));
        Assert.Equal((int)TextureWrapMode.ClampToEdge, Param(tb, TextureParameterName.TextureWrapS));
        Assert.Equal((int)TextureWrapMode.Repeat, Param(tb, TextureParameterName.TextureWrapT));
        GL.BindTexture(TextureTarget.Texture2D, 0);

        // Deleting an image frees its texture and unregisters its id, leaving the other image
        // untouched.
        vg.DeleteImage(a);
        Assert.Equal(0, isTexture(ta));
        Assert.Equal(0, vg.ImageHandle(a));
        Assert.Equal(tb, vg.ImageHandle(b));
        vg.DeleteImage(b);
    }

    [Fact]
    public unsafe void C_Framebuffer_is_complete_restores_the_binding_and_Dispose_frees_it_and_its_image()
    {
        var isFramebuffer = (delegate* unmanaged<int, byte>)EglHost.eglGetProcAddress("glIsFramebuffer");
        var isTexture = (delegate* unmanaged<int, byte>)EglHost.eglGetProcAddress("glIsTexture");
        var vg = new MewVGGL();
        // An outer framebuffer is bound first so the test can confirm that Create restores it.
        int outer = GL.GenFramebuffer();
        GL.BindFramebuffer(FramebufferTarget.Framebuffer, outer);

        var fb = GLNVGFramebuffer.Create(vg, 64, 32, MewVGImageFlags.Nearest);

        Assert.NotNull(fb);
        Assert.Equal(outer, GL.GetInteger(GetPName.FramebufferBinding));
        Assert.True(fb.Image > 0);
        Assert.Equal(fb.Texture, vg.ImageHandle(fb.Image));
        fb.Bind();
        Assert.Equal(fb.Framebuffer, GL.GetInteger(GetPName.FramebufferBinding));
        Assert.Equal(FramebufferErrorCode.FramebufferComplete, GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer));

        int framebuffer = fb.Framebuffer, texture = fb.Texture, image = fb.Image;
        // Dispose frees the framebuffer, its texture and its image id, and a later Bind leaves the
        // outer binding in place.
        fb.Dispose();
        Assert.Equal(0, isFramebuffer(framebuffer));
        Assert.Equal(0, isTexture(texture));
        Assert.Equal(0, vg.ImageHandle(image));
        fb.Bind();
        Assert.Equal(outer, GL.GetInteger(GetPName.FramebufferBinding));
        // The outer framebuffer belongs to the test and is deleted here.
        GL.DeleteFramebuffer(outer);
    }
}
