/*
 * Mirrors part of the OpenGL enumerations as C# enums, each member set to the OpenGL API constant
 * of the same name, plus the public profile selector. Each enum holds only the members listed, a
 * small part of the matching OpenGL set.
 */
namespace Velmetia.MewVG;

internal enum All
{
    True = 1
}

internal enum BlendEquationMode
{
    Max = 32776,
    FuncAdd = 32774
}

/// <summary>
/// Source and destination factors carry identical values, since OpenGL accepts the same constant
/// set on both sides of the blend function; the two types keep the two arguments apart at compile
/// time.
/// </summary>
internal enum BlendingFactorDest
{
    OneMinusSrcColor = 769,
    OneMinusDstColor = 775,
    OneMinusSrcAlpha = 771,
    OneMinusDstAlpha = 773,
    Zero = 0,
    One = 1,
    SrcColor = 768,
    DstColor = 774,
    SrcAlpha = 770,
    DstAlpha = 772,
    SrcAlphaSaturate = 776
}

internal enum BlendingFactorSrc
{
    OneMinusSrcColor = 769,
    OneMinusDstColor = 775,
    OneMinusSrcAlpha = 771,
    OneMinusDstAlpha = 773,
    Zero = 0,
    One = 1,
    SrcColor = 768,
    DstColor = 774,
    SrcAlpha = 770,
    DstAlpha = 772,
    SrcAlphaSaturate = 776
}

internal enum BufferTarget
{
    ArrayBuffer = 34962
}

internal enum BufferUsageHint
{
    StreamDraw = 35040
}

/// <summary>
/// Declared as flags over uint so several buffer bits can be OR-combined into one mask for a clear.
/// </summary>
[Flags]
internal enum ClearBufferMask : uint
{
    ColorBufferBit = 16384u
}

internal enum CullFaceMode
{
    Back = 1029
}

internal enum EnableCap
{
    Blend = 3042,
    CullFace = 2884,
    DepthTest = 2929,
    ScissorTest = 3089
}

internal enum FramebufferAttachment
{
    ColorAttachment0 = 36064
}

internal enum FramebufferErrorCode
{
    FramebufferComplete = 36053
}

internal enum FramebufferTarget
{
    Framebuffer = 36160
}

internal enum FrontFaceDirection
{
    Ccw = 2305
}

/// <summary>
/// Shares 3553 with TextureTarget.Texture2D, because OpenGL uses one constant for both roles.
/// </summary>
internal enum GenerateMipmapTarget
{
    Texture2D = 3553
}

internal enum GetPName
{
    MaxTextureSize = 3379,
    Viewport = 2978,
    MaxRenderbufferSize = 34024,
    FramebufferBinding = 36006
}

internal enum GetProgramParameterName
{
    LinkStatus = 35714
}

/// <summary>
/// Selects the native OpenGL profile used by <see cref="MewVGGL"/>.
/// </summary>
public enum MewVGGLProfile
{
    Gl3Core,
    Gles3
}

internal enum PixelFormat
{
    Rgba = 6408,
    Red = 6403,
    Bgra = 32993
}

/// <summary>
/// Rgba has the same value as PixelFormat.Rgba, but here it names how the texture is stored; R8
/// stores a single 8-bit channel, whose upload data is described by PixelFormat.Red.
/// </summary>
internal enum PixelInternalFormat
{
    Rgba = 6408,
    R8 = 33321
}

internal enum PixelStoreParameter
{
    UnpackAlignment = 3317,
    UnpackRowLength = 3314,
    UnpackSkipPixels = 3316,
    UnpackSkipRows = 3315
}

internal enum PixelType
{
    UnsignedByte = 5121,
    UnsignedInt_8_8_8_8_Rev = 33639
}

internal enum PrimitiveType
{
    TriangleFan = 6,
    TriangleStrip = 5,
    Triangles = 4
}

internal enum ShaderParameter
{
    CompileStatus = 35713
}

internal enum ShaderType
{
    VertexShader = 35633,
    FragmentShader = 35632
}

internal enum TextureMagFilter
{
    Nearest = 9728,
    Linear = 9729
}

/// <summary>
/// Only minification lists mipmap modes, because OpenGL never samples mipmaps when magnifying, so
/// TextureMagFilter offers just Nearest and Linear.
/// </summary>
internal enum TextureMinFilter
{
    NearestMipmapNearest = 9984,
    LinearMipmapLinear = 9987,
    Nearest = 9728,
    Linear = 9729
}

internal enum TextureParameterName
{
    TextureMinFilter = 10241,
    TextureMagFilter = 10240,
    TextureWrapS = 10242,
    TextureWrapT = 10243
}

internal enum TextureTarget
{
    Texture2D = 3553
}

/// <summary>
/// Unit constants are consecutive, so unit n is Texture0 + n, for example 33984 + 2 = 33986 for
/// Texture2.
/// </summary>
internal enum TextureUnit
{
    Texture0 = 33984,
    Texture1 = 33985,
    Texture2 = 33986
}

internal enum TextureWrapMode
{
    ClampToEdge = 33071,
    Repeat = 10497
}

internal enum VertexAttribPointerType
{
    Float = 5126
}
