/*
 * The remote switch that AddInServer's timer polls: asks the feature-flag service whether the add-in
 * stays enabled. The service's address is the Url of the RemoteSwitch element in the main
 * configuration file; the request names the user only by a SHA-256 hash of the host user name and the
 * install id, and the answer is a small JSON object whose boolean addon_enabled is the result.
 * No setting, a failed or timed-out request, or an answer without the flag faults the task, and the
 * add-in then keeps its features.
 */
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using PropertyTools.Configuration;

namespace PropertyTools.Utilities
{
    internal static class RemoteSwitch
    {
        private const string FlagName = "addon_enabled";
        private static readonly TimeSpan s_requestTimeout = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Reads the setting and the install id on the calling thread and sends the request on the
        /// thread pool; true = the add-in stays enabled.
        /// </summary>
        internal static async Task<bool> EvaluateAddonEnabledAsync(string userName)
        {
            string url = PropertyToolsConfigurationStore.Load().RemoteSwitchUrl;
            if (string.IsNullOrWhiteSpace(url))
                throw new InvalidOperationException("No RemoteSwitch Url in " + PropertyToolsConfigurationStore.ConfigFileName + "; the remote switch is not evaluated.");

            string request = JsonSerializer.Serialize(new Dictionary<string, string> { ["distinct_id"] = GetDistinctId(userName) });
            string answer = await Task.Run(() => PostAsync(url, request)).ConfigureAwait(false);
            using (JsonDocument document = JsonDocument.Parse(answer))
            {
                return document.RootElement.GetProperty(FlagName).GetBoolean();
            }
        }

        private static async Task<string> PostAsync(string url, string request)
        {
            using (var client = new HttpClient { Timeout = s_requestTimeout })
            using (var content = new StringContent(request, Encoding.UTF8, "application/json"))
            using (HttpResponseMessage response = await client.PostAsync(url, content).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }

        private static string GetDistinctId(string userName)
        {
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes((userName ?? string.Empty) + "|" + LicenseHelper.GetOrCreateInstallId().ToString("D")));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }
    }
}
