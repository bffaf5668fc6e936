/*
 * Wraps HTTP calls so that an expired session is renewed and the call repeated. The constructor
 * builds a chain of this handler, then LoggingHandler, then an HttpClientHandler, and the last two
 * share one cookie container. SendAsync reads every successful response as an ErrorResponse. On
 * error code 004 it copies the request, posts a login with the saved credentials to the same URI,
 * and unless the login is rejected, restores the original body and sends the request again.
 */
#nullable enable
using System.Net;
using System.Xml.Serialization;
using Torrivan.Models.Api;
using Microsoft.Extensions.Logging;
using Torrivan.Utils;

namespace Torrivan.Services
{
    public class AuthorizationDelegatingHandler : DelegatingHandler
    {
        private readonly ILogger _logger;

        public AuthorizationDelegatingHandler(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger("AuthorizationDelegatingHandler");

            // The same container goes to HttpClientHandler, which stores the session cookies, and
            // to LoggingHandler, which only reads them for its log, so both see one cookie set.
            CookieContainer cookieContainer = new CookieContainer();
            InnerHandler = new LoggingHandler(new HttpClientHandler()
            {
                CookieContainer = cookieContainer
            }, cookieContainer, loggerFactory);
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // リクエスト
            var response = await base.SendAsync(request, cancellationToken);

            // リクエストが成功した場合
            if (response.IsSuccessStatusCode)
            {
                // レスポンスXMLを取得する
                var responseStr = await response.Content.ReadAsStringAsync();

                // エラーメッセージなのかを判断するシリアライザ
                var errorSerializer = new XmlSerializer(typeof(ErrorResponse));
                // Successful responses are parsed with the error schema first. A null result or
                // any other code leaves the response untouched.
                var errorResponse = errorSerializer.Deserialize(new StringReader(responseStr)) as ErrorResponse;

                if (errorResponse != null && errorResponse.ErrCode == "004")
                {
                    _logger.LogInformation($"session timeout error = {errorResponse}");
                    // The body must be copied before request.Content is replaced with the login
                    // form, because the replay later needs the original content.
                    var originalRequest = await CopyHttpRequestMessage(request);

                    // ログインリクエスト
                    var parameter = new Dictionary<string, string>();
                    parameter.Add("parameter[0]", "S005000000");
                    parameter.Add("parameter[1]", "0000000002");
                    var userId = await PreferencesUtil.GetUserId();
                    var password = await PreferencesUtil.GetPassword();
                    var loginRequest = new LoginRequest
                    {
                        UserId = userId,
                        Password = password,
                        LoginKbn = "1"
                    };
                    parameter.Add("parameter[2]", loginRequest.ToXML());
                    request.Content = new FormUrlEncodedContent(parameter);

                    // The login form is sent on the same request object, so it goes to the
                    // original URI with the original method.
                    var retryResponse = await base.SendAsync(request, cancellationToken);
                    // レスポンスXMLを取得する
                    string retryResponseStr = await retryResponse.Content.ReadAsStringAsync();
                    var retryErrorResponse = errorSerializer.Deserialize(new StringReader(retryResponseStr)) as ErrorResponse;
                    // Only a non-empty ErrLevel other than "0" counts as a failed login. In that
                    // case the login response, not a response to the original call, goes back to
                    // the caller.
                    if (retryErrorResponse != null && !string.IsNullOrEmpty(retryErrorResponse.ErrLevel) && retryErrorResponse.ErrLevel != "0")
                    {
                        return retryResponse;
                    }

                    // ボディを再セット
                    request.Content = originalRequest.Content;

                    // ログインに成功した場合は再度リクエスト
                    response = await base.SendAsync(request, cancellationToken);
                }
            }

            // 通常のレスポンスは何もせず返却
            return response;
        }

        /// <summary>
        /// Builds a new message with the same method, URI, version, options and headers. The
        /// content is buffered into a memory stream, rewound to position 0 and wrapped with its
        /// content headers copied, so it no longer depends on the original content object.
        /// </summary>
        private async Task<HttpRequestMessage> CopyHttpRequestMessage(HttpRequestMessage request)
        {
            var result = new HttpRequestMessage(request.Method, request.RequestUri);

            var ms = new MemoryStream();
            if (request.Content != null)
            {
                await request.Content.CopyToAsync(ms).ConfigureAwait(false);
                ms.Position = 0;
                result.Content = new StreamContent(ms);

                foreach (var h in request.Content.Headers)
                    result.Content.Headers.Add(h.Key, h.Value);
            }

            result.Version = request.Version;

            foreach (var option in request.Options)
                result.Options.Set(new HttpRequestOptionsKey<object>(option.Key), option.Value);

            foreach (var header in request.Headers)
                result.Headers.TryAddWithoutValidation(header.Key, header.Value);

            return result;
        }
    }
}
