namespace Velmetia.MewVG;

/// <summary>
/// Options for an image created through <see cref="MewVGGL.CreateImageRGBA"/>; members combine with |.
/// </summary>
[Flags]
public enum MewVGImageFlags
{
    None = 0,
    GenerateMipmaps = 1,
    RepeatX = 2,
    RepeatY = 4,
    FlipY = 8,
    Premultiplied = 16,
    Nearest = 32
}
