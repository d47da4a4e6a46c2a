/*
 * Talks to a networked camera over HTTP with digest authentication, using the address and
 * credentials from an AppConfig. Capture and HideTimeDisplay each build a CGI URL from the
 * configured address and send a blocking GET through a shared HttpClient. They fail on a
 * non-success status, and they log and rethrow any exception. Clients sit in a static,
 * lock-guarded dictionary keyed by host name, so all instances with the same host name share one
 * client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Imaging.Plugin.Test.Host.IPro;

public class IProCommunicator
{
    private const string Protocol = "http://";
    private const string CGI = "cgi-bin";
    private const string AuthType = "Digest";
    private const string CaptureCommand = "camera";
    private const string TimeDisplayOffCommand = "time_display=off";
    /// <summary>
    /// Request timeout in milliseconds; 180000 ms is three minutes, applied to each newly created
    /// HttpClient.
    /// </summary>
    private const int DefaultTimeout = 180000;

    private static readonly Dictionary<string, HttpClient> HttpClients = new();
    private static readonly object LockHttpClients = new();

    private readonly AppConfig AppConfig;
    private readonly string HostName;

    private string IpAddress => AppConfig.IpAddress;
    private string UserName => AppConfig.UserName;
    private string Password => AppConfig.Password;

    public IProCommunicator(AppConfig appConfig, string hostName)
    {
        AppConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
        HostName = hostName;
    }

    public byte[] Capture()
    {
        try
        {
            var url = $"{Protocol}{IpAddress}/{CGI}/{CaptureCommand}";
            // .Result blocks the calling thread until the response arrives; the body is then read
            // as raw bytes.
            using var response = GetHttpClient(HostName, url, UserName, Password).GetAsync(url).Result;
            response.EnsureSuccessStatusCode();

            var result = response.Content.ReadAsByteArrayAsync().Result;
            return result;
        }
        catch (Exception ex)
        {
            LogManager.Logger.Error("撮像画像の取得異常。", ex);
            throw;
        }
    }

    /// <summary>
    /// The dictionary is static, so this disposes every cached client, including ones other
    /// instances obtained.
    /// </summary>
    public void Terminate()
    {
        if (HttpClients?.Any() ?? false)
        {
            foreach (var client in HttpClients.Values)
            {
                client.Dispose();
            }
        }
    }

    public void HideTimeDisplay()
    {
        try
        {
            var url = $"{Protocol}{IpAddress}/{CGI}/set_basic?{TimeDisplayOffCommand}";

            using var response = GetHttpClient(HostName, url, UserName, Password).GetAsync(url).Result;
            response.EnsureSuccessStatusCode();
        }
        catch (Exception ex)
        {
            LogManager.Logger.Error("時刻非表示設定処理異常。", ex);
            throw;
        }
    }

    /// <summary>
    /// Returns the client cached under hostName. The first call for a name creates it with a digest
    /// credential bound to that call's url, userName and password. Later calls with the same name
    /// get the existing client, and their url and credentials are ignored. The lock stops two
    /// threads from both adding the same key.
    /// </summary>
    private static HttpClient GetHttpClient(string hostName, string url, string userName, string password)
    {
        lock (LockHttpClients)
        {
            if (!HttpClients.ContainsKey(hostName))
            {
                var cache = new CredentialCache { { new(url), AuthType, new(userName, password) } };

                var client = new HttpClient(new HttpClientHandler { Credentials = cache })
                {
                    Timeout = TimeSpan.FromMilliseconds(DefaultTimeout)
                };

                HttpClients.Add(hostName, client);
            }

            return HttpClients[hostName];
        }
    }
}
