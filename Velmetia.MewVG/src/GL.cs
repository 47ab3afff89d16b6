/*
 * Keeps process-wide OpenGL loader state. Initialize stores the resolver and profile, runs Load,
 * then sets the flag; repeat calls with the same profile do nothing, and a different profile
 * throws. EnsureLoaded throws until that has happened.
 */
namespace Velmetia.MewVG;

internal static partial class GL
{
    private static bool _initialized;
    private static MewVGGLProfile _profile;
    private static Func<string, nint>? _getProcAddress;

    public static MewVGGLProfile Profile => _profile;

    public static bool SupportsBgraUpload => _profile == MewVGGLProfile.Gl3Core;

    public static void Initialize(Func<string, nint> getProcAddress, MewVGGLProfile profile)
    {
        if (_initialized)
        {
            if (profile != _profile)
            {
                throw new InvalidOperationException($"MewVGGL is already initialized with profile {_profile}; it cannot be re-initialized with {profile}.");
            }

            return;
        }

        _getProcAddress = getProcAddress ?? throw new ArgumentNullException(nameof(getProcAddress));
        _profile = profile;
        // The flag is set only after Load returns, so if Load throws the flag stays false and
        // Initialize can be called again.
        Load();
        _initialized = true;
    }

    public static void EnsureLoaded()
    {
        if (!_initialized)
        {
            throw new InvalidOperationException("OpenGL is not initialized. Call MewVGGL.Initialize(...) after creating a GL context.");
        }
    }

    private static nint LoadProc(string name)
    {
        // A zero pointer means the entry point is absent, so it throws with that name.
        nint ptr = _getProcAddress!(name);
        if (ptr == nint.Zero)
        {
            throw new InvalidOperationException("Missing GL entry point: " + name);
        }

        return ptr;
    }
}
