using System.Collections;

namespace Modding
{
    /// <summary>
    /// One mod asset bundle: loaded from disk (ConcreteModContainer) or from a workshop download
    /// (WorkshopModContainer). The server writes each shared mod's dependency id and build number
    /// so clients can fetch and load the same set.
    /// </summary>
    public interface IModContainer
    {
        bool IsLoading { get; }

        void Load(ModLoadState state);

        IEnumerator LoadAsync(ModLoadState state);

        void Unload();

        bool IsSharedEnvironment();

        void WriteDependencyID(uLink.BitStream bitStream);

        ushort GetBuildNumber();

        string GetDependancyName();
    }
}
