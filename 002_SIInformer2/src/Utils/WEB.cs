using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using NLog;

namespace SIInformer2.Utils
{
    public class WEB : ISyncDownload, IAsyncDownload
    {
        #region Fields (2) 

        private readonly ProxySetting _proxySetting;

        /// <summary>
        /// Shared instance created on the first GetInstance call.
        /// </summary>
        private static WEB _web;

        #endregion Fields 

        #region Public Methods (5) 

        public static WEB GetInstance()
        {
            return _web ?? (_web = new WEB(Setting.GetInstance()));
        }

        /// <summary>
        /// The proxy settings object is kept by reference, so later changes to that same object
        /// apply to later downloads.
        /// </summary>
        public WEB(IWebSetting setting)
        {
            _proxySetting = setting.ProxySetting;
        }

        public byte[] DownloadData(string url, DownloadProgressChangedEventHandler progress, DownloadDataCompletedEventHandler complete)
        {
            Logger log = LogManager.GetCurrentClassLogger();
            url = NormalizeURL(url);
            var client = new WebClient();

            try
            {
                if (_proxySetting.UseProxy)
                {
                    IPAddress address;
                    // The address must be an IP literal or a valid host name; otherwise the thrown
                    // error is logged and the client goes on without a proxy.
                    if (!IPAddress.TryParse(_proxySetting.Address, out address) && Uri.CheckHostName(_proxySetting.Address) == UriHostNameType.Unknown)
                    {
                        throw new ArgumentException("Некорректный адрес прокси сервера");
                    }

                    client.Proxy = _proxySetting.UseAuthentification ? new WebProxy("http://" + _proxySetting.Address + ":" + _proxySetting.Port, false, new string[] { }, new NetworkCredential(_proxySetting.UserName, _proxySetting.Password)) : new WebProxy("http://" + _proxySetting.Address + ":" + _proxySetting.Port);
                }
            }
            catch (Exception ex)
            {
                log.WarnException("Ошибка конструктора прокси", ex);
            }

            int attempt = 0;
            // Without a completion handler the call is synchronous.
            if (complete == null) // Синхронная загрузка
            {
                byte[] data;
                // Up to three attempts, each failure logged with its attempt number. After all
                // fail, null is returned rather than an exception.
                while (attempt < 3)
                {
                    try
                    {
                        // Headers are reset before every attempt.
                        SetHttpHeaders(client, null);
                        data = client.DownloadData(url);
                    }
                    catch (Exception ex)
                    {
                        log.WarnException(("Ошибка загрузки страницы {0}. Попытка {1}").Fmt(url, attempt + 1), ex);
                        ++attempt;
                        continue;
                    }
                    client.Dispose();
                    return data;
                }
                client.Dispose();
                return null;
            }

            // Асинхронная загрузка 
            client.DownloadProgressChanged += progress;
            // On the asynchronous path the call returns null at once and the data arrive through
            // complete; this client is not disposed here.
            client.DownloadDataCompleted += complete;
            SetHttpHeaders(client, null);
            client.DownloadDataAsync(new Uri(url));
            return null;
        }

        /// <summary>
        /// Synchronous shortcut. Normalizing again in the overload leaves an already prefixed URL
        /// unchanged.
        /// </summary>
        public byte[] DownloadData(string url)
        {
            url = NormalizeURL(url);
            return DownloadData(url, null, null);
        }

        #endregion Public Methods 

        #region Private Methods (3) 

        private static string NormalizeURL(string url)
        {
            string lowerUrl = url.ToLowerInvariant();
            return ((!lowerUrl.StartsWith("http://") && !lowerUrl.StartsWith("https://") && !lowerUrl.StartsWith("ftp://")) ? ("http://" + url) : url);
        }

        private static void SetHttpHeaders(WebClient client, string referer)
        {
            // Clearing first keeps repeated attempts on the same client from adding header values
            // twice.
            client.Headers.Clear();

            client.Headers.Add("User-Agent",
                               "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1;)");
            client.Headers.Add("Accept-Charset", "windows-1251");
            if (!string.IsNullOrEmpty(referer))
            {
                client.Headers.Add("Referer", referer);
            }

        }

        /// <summary>
        /// Process.Start runs on a background thread so the caller does not wait, and that thread
        /// does not keep the application alive.
        /// </summary>
        public static void OpenURL(string url)
        {
            LogManager.GetCurrentClassLogger().Trace("Открывается адрес {0}", url);
            var thread = new Thread(obj => Process.Start((string)obj)) { IsBackground = true };
            thread.Start(url);
        }

        #endregion Private Methods
    }
}
