/*
 * Logs each HTTP exchange that passes through it. Before sending, it writes the cookie names and
 * paths for ApiService.commonUrl, the request headers and the body length. After the response
 * arrives, it writes the response headers and the full body. Long messages are split so that no
 * log entry holds more than 800 characters of message text.
 */
#nullable enable
using Microsoft.Extensions.Logging;
using System.Net;

namespace Torrivan.Services
{
    public class LoggingHandler : DelegatingHandler
    {
        private readonly ILogger _logger;

        private readonly CookieContainer _cookieContainer;

        private readonly bool outPutFlag = true;

        private readonly int maxLogSize = 800;

        public LoggingHandler(HttpMessageHandler innerHandler, CookieContainer cookieContainer, ILoggerFactory loggerFactory)
            : base(innerHandler)
        {
            _logger = loggerFactory.CreateLogger("LoggingHandler");
            _cookieContainer = cookieContainer;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // リクエスト前にリクエスト情報をログ出力
            var cookies = _cookieContainer.GetCookies(new Uri(ApiService.commonUrl));
            OutputLog("↓↓↓↓↓ Request Cookie ↓↓↓↓↓");
            foreach (Cookie cookie in cookies)
            {
                OutputLog($"Cookie: {cookie.Name}=***; Path={cookie.Path}");
            }
            var reqBody = request.Content != null ? await request.Content.ReadAsStringAsync() : "";
            OutputLog("↓↓↓↓↓ Request Header ↓↓↓↓↓");
            OutputLog(request.Headers.ToString() ?? "");
            OutputLog(request.Content?.Headers.ToString() ?? "");
            OutputLog("↓↓↓↓↓ Request Body ↓↓↓↓↓");
            // Only the length reaches the log, and the request body text itself is never written.
            OutputLog($"length={reqBody.Length}");

            // レスポンス返却前にレスポンス情報をログ出力
            var response = await base.SendAsync(request, cancellationToken);
            // The response body is read in full here and logged as is, before the response is
            // handed back up the chain.
            var resBody = await response.Content.ReadAsStringAsync();
            OutputLog("↓↓↓↓↓ Response Header ↓↓↓↓↓");
            OutputLog(response.Headers.ToString() ?? "");
            OutputLog(response.Content.Headers.ToString() ?? "");
            OutputLog("↓↓↓↓↓ Response Body ↓↓↓↓↓");
            OutputLog(resBody);

            return response;
        }

        private void OutputLog(string message)
        {
            // Empty messages, such as the "" fallbacks for missing headers or content, produce no
            // entry.
            if (string.IsNullOrEmpty(message)) return;

            if (outPutFlag)
            {
                // The loop runs Length / 800 + 1 times, each chunk starting at j * 800, and the
                // final pass takes whatever remains. For a 1700-character message, 1700 / 800 = 2,
                // so chunks of 800, 800 and 100 characters are logged, each prefixed with the
                // current local time.
                for (int j = 0; j <= message.Length / maxLogSize; j++)
                {
                    int startPosition = j * maxLogSize;
                    int chunkLength = maxLogSize;
                    if (j == message.Length / maxLogSize)
                    {
                        chunkLength = message.Length - j * maxLogSize;
                    }
                    _logger.LogInformation($"{DateTime.Now} {message.Substring(startPosition, chunkLength)}");
                }
            }
        }
    }
}
