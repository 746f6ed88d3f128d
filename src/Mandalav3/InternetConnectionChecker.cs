/*
 * Reports whether the remote asset site answers a GET with a success status, giving up after five
 * seconds.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Mandalav3
{
    public class InternetConnectionChecker
    {
        public static async Task<bool> CheckInternetConnectionAsync()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(5); // Set a timeout for the request
                    var response = await client.GetAsync("https://assets.example/mandalav3/utility/index.html");
                    return response.IsSuccessStatusCode;
                }
            }
            catch
            {
                // Timeouts, DNS or connection failures and any other exception all count as
                // offline instead of propagating.
                return false;
            }
        }
    }
}
