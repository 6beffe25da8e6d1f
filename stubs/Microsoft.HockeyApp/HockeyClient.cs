/*
 * Stand-in for the HockeyApp crash-report client, which no registry serves and whose service is
 * not rebuilt: configuring does nothing and no crash report is ever sent.
 */
using System.Threading.Tasks;

namespace Microsoft.HockeyApp
{
    public class HockeyClient
    {
        public static HockeyClient Current { get; } = new HockeyClient();

        public void Configure(string appId)
        {
        }

        public Task<bool> SendCrashesAsync(bool sendAutomatically)
        {
            return Task.FromResult(false);
        }
    }
}
