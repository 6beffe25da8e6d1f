/*
 * Declares a contract for models that report their version as a string.
 */
namespace Velvotro.Api
{
    public interface IVersionedModel
    {
        string Version { get; }
    }
}
