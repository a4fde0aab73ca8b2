/*
 * Contract for checking the setup before use; CymevexOptionsValidator returns false or throws
 * when it fails.
 */
namespace Cymevex.Alto.Plugins.Optimizely.Configuration;

public interface ICymevexOptionsValidator
{
    public bool IsValid();
}
