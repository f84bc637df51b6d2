/*
 * Declares upload, download by key to a file, and enqueueing a message with an optional delay,
 * each returning bool.
 */
namespace Zalmeto.Core.Plugins.MeFinderAwsService
{
    public interface IMeFinderAwsService
    {
        bool Upload(string file);
        bool Download(string key, string file);
        bool EnqueueMessage(string message, int delay = 0);
    }
}
