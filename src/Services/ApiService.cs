/*
 * Wraps one form-post endpoint whose requests and replies are XML. Each request method builds a
 * dictionary of numbered "parameter[n]" fields, some holding fixed codes and some holding request
 * objects serialized with ToXML, and posts it URL-encoded to commonUrl through the shared
 * HttpClient. Each reply is first read as an ErrorResponse. Depending on the method, a set ErrCode
 * or a non-"0" ErrLevel makes it an error passed through FilterServerError; otherwise the same
 * body is read again as the expected type. Exceptions are logged and swallowed, and they end in
 * defaultError just as non-success statuses do. GetUser chains GetUserSettings and, when a goal
 * exists, GetUserRecords.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Torrivan.Models.Api;
using Torrivan.Models.Ui;
using Torrivan.Utils;
using Microsoft.Extensions.Logging;
using SkiaSharp;

namespace Torrivan.Services;

/// <summary>
/// Implements IApiService; one HttpClient is created per instance in the constructor and reused by
/// every call made through that instance.
/// </summary>
public class ApiService : IApiService
{

    /// <summary>
    /// Read once when the type is first used: the TORRIVAN_API_URL environment variable wins,
    /// otherwise the built-in address is used; every method posts to this one URL and picks the
    /// operation only through the form parameters.
    /// </summary>
    static public readonly string commonUrl = Environment.GetEnvironmentVariable("TORRIVAN_API_URL") ?? "https://www.health-service.example/health/servlet/AjaxAdapter";
  
    /// <summary>
    /// Fallback error returned for non-success statuses, exceptions, unparsed card data and any
    /// server code not in errorCodeList; the same static instance is handed out every time, so
    /// changing its fields in one caller changes what every later failure reports.
    /// </summary>
    static public readonly ErrorResponse defaultError = new ErrorResponse { ErrMsg = "エラーが発生しました。大変お手数ですが時間を空けてお試しください。" };
    /// <summary>
    /// Server error codes whose own ErrorResponse reaches callers; any other code, including null,
    /// is replaced by defaultError. For example a reply with ErrCode "006" is returned as is, while
    /// "007" becomes defaultError.
    /// </summary>
    private readonly List<string> errorCodeList = new()
    {
        "006",
    };

    /// <summary>
    /// Every post in this class passes through the AuthorizationDelegatingHandler set up in the
    /// constructor.
    /// </summary>
    protected HttpClient _client;
    private readonly ILogger _logger;
    /// <summary>
    /// Used only by UpdateRecord and UpdateCardRecord, after a successful HTTP status.
    /// </summary>
    private readonly ILocalNotificationService _localNotificationService;

    public ApiService(ILocalNotificationService localNotificationService, ILoggerFactory loggerFactory)
    {
        // The logger category is the plain class name rather than the full type name.
        this._logger = loggerFactory.CreateLogger(nameof(ApiService));
        _client = new HttpClient(new AuthorizationDelegatingHandler(loggerFactory));
        _localNotificationService = localNotificationService;
    }

    /// <summary>
    /// Called only on replies already judged to be errors; a null error or an unlisted ErrCode
    /// yields defaultError, so callers see the server's own message only for listed codes.
    /// </summary>
    private ErrorResponse FilterServerError(ErrorResponse error)
    {
        return  error != null && errorCodeList.Contains(error.ErrCode) ? error : defaultError;
    }

    /// <summary>
    /// Sends the credentials as a LoginRequest with LoginKbn "1" in parameter[2]; returns the
    /// parsed LoginResponse, a filtered server error when ErrLevel is non-empty and not "0", or
    /// defaultError on a non-success status or any exception.
    /// </summary>
    public async Task<ApiResult<LoginResponse>> LoginAsync(string userId, string password)
    {
        try
        {
            Dictionary<string, string> parameter = new()
            {
                { "parameter[0]","S005000000" },
                { "parameter[1]","0000000002" }
            };
            var param2 = new LoginRequest
            {
                UserId = userId,
                Password = password,
                LoginKbn = "1"
            }.ToXML();
            // The XML string goes in as a plain form value; FormUrlEncodedContent escapes it, so
            // no manual encoding is needed.
            parameter.Add("parameter[2]", param2);

            var content = new FormUrlEncodedContent(parameter);
            // Sets the media type on the content headers; every request method repeats this step
            // before posting.
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            // A non-success status skips the block and falls through to the defaultError return at
            // the end; transport failures throw and land in the catch.
            HttpResponseMessage response = await _client.PostAsync(commonUrl, content);
            if (response.IsSuccessStatusCode)
            {
                string responseBody = await response.Content.ReadAsStringAsync();
                // The body is read first as an ErrorResponse; if the XML cannot be mapped to that
                // type the serializer throws and the call ends in defaultError.
                XmlSerializer serializerError = new XmlSerializer(typeof(ErrorResponse));
                TextReader readerError = new StringReader(responseBody);
                ErrorResponse? errorResponse = serializerError.Deserialize(readerError) as ErrorResponse;

                // Login judges errors by level rather than code: an ErrLevel of null, "" or "0"
                // goes on to the LoginResponse parse, while "1" or "2" returns the filtered error.
                if (errorResponse != null && !string.IsNullOrEmpty(errorResponse.ErrLevel) && errorResponse.ErrLevel != "0")
                {
                    return new ApiResult<LoginResponse>
                    {
                        Error = FilterServerError(errorResponse),
                        Data = null
                    };
                }
                
                // A second StringReader is needed because the first has already been read to its
                // end by the error parse.
                XmlSerializer serializer = new XmlSerializer(typeof(LoginResponse));
                TextReader reader = new StringReader(responseBody);
                // The as cast yields null if the serializer returns another type, leaving a result
                // with neither Error nor Data.
                LoginResponse? loginResponse = serializer.Deserialize(reader) as LoginResponse;
                return new ApiResult<LoginResponse>
                {
                    Error = null,
                    Data = loginResponse
                };
            }
        }
        catch (Exception ex)
        {
            // Only the message is logged and nothing is rethrown, so callers learn of the failure
            // only through the Error property.
            _logger.LogError(ex.Message);
        }
        // Reached both after an exception and after a non-success HTTP status.
        return new ApiResult<LoginResponse>
        {
            Error = defaultError,
            Data = null
        };
    }

    /// <summary>
    /// Builds a User from two calls in order: settings first, then records only when the settings
    /// hold a goal with both Mokuhyo and Vision filled in. The first error met is returned with
    /// Data left unset; there is no try block here, so exceptions from the settings data or the
    /// User methods reach the caller.
    /// </summary>
    public async Task<ApiResult<User>> GetUser()
    {
        var user = new User();
        var result = new ApiResult<User>();
        var userSettingsResult = await GetUserSettings();
        if (userSettingsResult.Error != null)
        {
            result.Error = userSettingsResult.Error;
            return result;
        }
        // The raw settings reply is kept on the user and also passed to ExtractSetting; Duration
        // is read further down, after this call.
        user.SettingsResponse = userSettingsResult.Data;
        user.ExtractSetting(userSettingsResult.Data);
        var goal = userSettingsResult.Data.KojinbetuProgramJouhou.MokuhyouJouhou;
        if (goal != null && !string.IsNullOrEmpty(goal.Mokuhyo) && !string.IsNullOrEmpty(goal.Vision))
        {
            // Requests at least 180 days of records: an Elapsed of 30 still asks for 180 days,
            // while an Elapsed of 400 asks for 400.
            int dayCount = Math.Max(user.Duration.Elapsed, 180);

            // dayCount is sent as ShuryouNissuu, with KaisiNissuu fixed at 1.
            var userRecordsResult = await GetUserRecords(dayCount);
            if (userRecordsResult.Error != null)
            {
                result.Error = userRecordsResult.Error;
                return result;
            }
            // Without a complete goal this step is skipped and the user is returned with settings
            // only.
            user.ExtractRecords(userRecordsResult.Data);
        }

        result.Data = user;
        return result;
    }

    /// <summary>
    /// Fetches the settings with a fixed request XML that carries an empty UserId. Only a reply
    /// that parses as ErrorResponse with a non-null ErrCode counts as an error; ErrLevel is not
    /// consulted here, unlike LoginAsync.
    /// </summary>
    public async Task<ApiResult<UserSettingsResponse>> GetUserSettings()
    {
        try
        {
            Dictionary<string, string> parameter = new()
            {
                { "parameter[0]","0000000020" },
                { "parameter[1]","0000000002" },
                { "parameter[2]", "<root><UserId></UserId><KinoId>0000000002</KinoId></root>" }
            };

            var content = new FormUrlEncodedContent(parameter);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            // Same status handling as LoginAsync: anything but a success status falls through to
            // defaultError.
            HttpResponseMessage response = await _client.PostAsync(commonUrl, content);
            if (response.IsSuccessStatusCode)
            {
                string responseBody = await response.Content.ReadAsStringAsync();
                XmlSerializer serializerError = new XmlSerializer(typeof(ErrorResponse));
                // Two readers over the same body are made up front because each StringReader can
                // be consumed only once; the second one feeds the settings parse.
                XmlSerializer serializer = new XmlSerializer(typeof(UserSettingsResponse));

                TextReader readerError = new StringReader(responseBody);
                TextReader readerSettings = new StringReader(responseBody);
                
                ErrorResponse? errorResponse = serializerError.Deserialize(readerError) as ErrorResponse;

                // With no ErrCode in the reply the body is treated as settings data, whatever
                // ErrLevel it carries.
                if (errorResponse == null || errorResponse.ErrCode == null)
                {
                    UserSettingsResponse? settingsResponse = serializer.Deserialize(readerSettings) as UserSettingsResponse;
                    return new ApiResult<UserSettingsResponse>
                    {
                        Error = null,
                        Data = settingsResponse
                    };
                }
                else
                {
                    // Here ErrCode is non-null, so FilterServerError keeps the server error only
                    // when its code is listed.
                    return new ApiResult<UserSettingsResponse>
                    {
                        Error = FilterServerError(errorResponse),
                        Data = null
                    };
                }
                
            }
        }
        catch (Exception ex)
        {
            // The exception is logged and swallowed; execution continues to the defaultError
            // return.
            _logger.LogError(ex.Message);
        }
        return new ApiResult<UserSettingsResponse>
        {
            Error = defaultError,
            Data = null
        };
    }

    /// <summary>
    /// Sends count as ShuryouNissuu together with KaisiNissuu 1 and fixed OutptFrmt, ZeroFlg and
    /// TodayFlg values; the ErrCode check and two-reader parse match GetUserSettings.
    /// </summary>
    public async Task<ApiResult<UserRecordsResponse>> GetUserRecords(int count)
    {
        try
        {
            Dictionary<string, string> parameter = new()
            {
                { "parameter[0]","0000000004" },
                { "parameter[1]","0000000005" }
            };
            string param2 = new GetUserRecordRequest
            {
                UserId = "",
                KaisiNissuu = 1,
                ShuryouNissuu = count,
                OutptFrmt = "1",
                ZeroFlg = "1",
                TodayFlg = "0"
            }.ToXML();
            // parameter[2] is added after the two fixed codes, giving the same three-field shape
            // as the other reads.
            parameter.Add("parameter[2]", param2);

            var content = new FormUrlEncodedContent(parameter);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            HttpResponseMessage response = await _client.PostAsync(commonUrl, content);
            if (response.IsSuccessStatusCode)
            {
                string responseBody = await response.Content.ReadAsStringAsync();
                XmlSerializer serializerError = new XmlSerializer(typeof(ErrorResponse));
                XmlSerializer serializer = new XmlSerializer(typeof(UserRecordsResponse));

                TextReader readerError = new StringReader(responseBody);
                TextReader reader = new StringReader(responseBody);
                
                ErrorResponse? errorResponse = serializerError.Deserialize(readerError) as ErrorResponse;

                
                // Same rule as GetUserSettings: a missing ErrCode means the body is parsed as
                // records.
                if (errorResponse == null || errorResponse.ErrCode == null)
                {
                    UserRecordsResponse? recordsResponse = serializer.Deserialize(reader) as UserRecordsResponse;
                    return new ApiResult<UserRecordsResponse>
                    {
                        Error = null,
                        Data = recordsResponse
                    };
                } else
                {
                    return new ApiResult<UserRecordsResponse>
                    {
                        Error = FilterServerError(errorResponse),
                        Data = null
                    };
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
        }
        return new ApiResult<UserRecordsResponse>
        {
            Error = defaultError,
            Data = null
        };
    }
    
    /// <summary>
    /// Saves one record for userId: parameter[2] carries the user id and parameter[3] the caller's
    /// UserRecordRequest after two of its fields are overwritten. A successful call returns an
    /// ApiResult whose Data is never set.
    /// </summary>
    public async Task<ApiResult<object>> UpdateRecord(string userId, UserRecordRequest userRecordRequest)
    {
        try
        {
            Dictionary<string, string> parameter = new()
            {
                { "parameter[0]","0000000004" },
                { "parameter[1]","0000000009" }
            };
            string param2 = new UpdateRecordRequest
            {
                UserId = userId
            }.ToXML();

            parameter.Add("parameter[2]", param2);
            // The caller's request is changed in place: CardJssJoho is replaced by one holding a
            // single empty card id and XNitime is cleared, so whatever the caller set in those
            // fields is neither sent nor kept on the object.
            var cardIds = new List<string>
                {
                    ""  
                };
            userRecordRequest.CardJssJoho = new CardJssJoho
            {
                CardId = cardIds
            };

            userRecordRequest.XNitime = "";

            // Serialized only after the two overwrites above, so the posted XML carries the
            // replaced values.
            string param3 = userRecordRequest.ToXML();
            parameter.Add("parameter[3]", param3);

            var content = new FormUrlEncodedContent(parameter);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            HttpResponseMessage response = await _client.PostAsync(commonUrl, content);
            if (response.IsSuccessStatusCode)
            {
                // The reschedule runs on any success status before the body is read, so it also
                // runs when the body then reports an error; an exception from it is caught and the
                // call returns defaultError even though the post already went through.
                await _localNotificationService.RescheduleNotification();

                string responseBody = await response.Content.ReadAsStringAsync();
                XmlSerializer serializer = new XmlSerializer(typeof(ErrorResponse));

                TextReader reader = new StringReader(responseBody);
                ErrorResponse? errorResponse = serializer.Deserialize(reader) as ErrorResponse;

                var result = new ApiResult<object>();
                // Only an ErrLevel of exactly "0" passes here, so a null or empty ErrLevel also
                // counts as an error, unlike LoginAsync; such an error becomes defaultError unless
                // its ErrCode is listed.
                if (errorResponse != null && errorResponse.ErrLevel != "0")
                {
                    result.Error = FilterServerError(errorResponse);
                }
                // When no error is found, Error and Data are both left unset on the new result.
                return result;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
        }
        return new ApiResult<object>
        {
            Error = defaultError,
            Data = null
        };
    }

    /// <summary>
    /// Same codes, parameters and reply handling as UpdateRecord, but the CardRecordRequest is sent
    /// unchanged in parameter[3].
    /// </summary>
    public async Task<ApiResult<object>> UpdateCardRecord(string userId, CardRecordRequest cardRecordRequest)
    {
        try
        {
            Dictionary<string, string> parameter = new()
            {
                { "parameter[0]","0000000004" },
                { "parameter[1]","0000000009" }
            };
            string param2 = new UpdateRecordRequest
            {
                UserId = userId
            }.ToXML();

            parameter.Add("parameter[2]", param2);

            string param3 = cardRecordRequest.ToXML();
            parameter.Add("parameter[3]", param3);

            var content = new FormUrlEncodedContent(parameter);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            HttpResponseMessage response = await _client.PostAsync(commonUrl, content);
            if (response.IsSuccessStatusCode)
            {
                // Same ordering as UpdateRecord: the reschedule happens before the reply body is
                // checked for an error.
                await _localNotificationService.RescheduleNotification();

                string responseBody = await response.Content.ReadAsStringAsync();
                XmlSerializer serializer = new XmlSerializer(typeof(ErrorResponse));

                TextReader reader = new StringReader(responseBody);
                ErrorResponse? errorResponse = serializer.Deserialize(reader) as ErrorResponse;

                var result = new ApiResult<object>();
                // Only an ErrLevel of exactly "0" counts as success, as in UpdateRecord.
                if (errorResponse != null && errorResponse.ErrLevel != "0")
                {
                    result.Error = FilterServerError(errorResponse);
                }
                return result;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
        }
        return new ApiResult<object>
        {
            Error = defaultError,
            Data = null
        };
    }

    /// <summary>
    /// Saves the user settings with a fixed parameter[2] and the request XML in parameter[3];
    /// replies are judged by ErrLevel as in UpdateRecord, with no notification step.
    /// </summary>
    public async Task<ApiResult<object>> UpdateUserSettings(UserSettingsRequest userSettingsRequest)
    {
        try
        {
            Dictionary<string, string> parameter = new()
            {
                { "parameter[0]","0000000009" },
                { "parameter[1]","0000000002" },
                { "parameter[2]","<root><UserId></UserId><MenuHnkoFlg>0</MenuHnkoFlg></root>" }
            };
            // When SokuteiJouhou is present its numeric strings are rewritten in place with
            // ParseUtil.FormatNumericString before serializing: the first four fields with a
            // second argument of 1 and the two Ketuatu fields with 0. The caller's object keeps
            // the rewritten values.
            if (userSettingsRequest.SokuteiJouhou != null)
            {
                userSettingsRequest.SokuteiJouhou.KaisiTaiju = ParseUtil.FormatNumericString(userSettingsRequest.SokuteiJouhou.KaisiTaiju, 1);
                userSettingsRequest.SokuteiJouhou.MokuhyoTaiju = ParseUtil.FormatNumericString(userSettingsRequest.SokuteiJouhou.MokuhyoTaiju, 1);
                userSettingsRequest.SokuteiJouhou.Sintyo = ParseUtil.FormatNumericString(userSettingsRequest.SokuteiJouhou.Sintyo, 1);
                userSettingsRequest.SokuteiJouhou.Fukui = ParseUtil.FormatNumericString(userSettingsRequest.SokuteiJouhou.Fukui, 1);
                userSettingsRequest.SokuteiJouhou.SaikouKetuatu = ParseUtil.FormatNumericString(userSettingsRequest.SokuteiJouhou.SaikouKetuatu, 0);
                userSettingsRequest.SokuteiJouhou.SaiteiKetuatu = ParseUtil.FormatNumericString(userSettingsRequest.SokuteiJouhou.SaiteiKetuatu, 0);
            }
            // Serialized after the rewriting above, so the posted XML carries the formatted
            // strings.
            string param3 = userSettingsRequest.ToXML();
            parameter.Add("parameter[3]", param3);

            var content = new FormUrlEncodedContent(parameter);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            HttpResponseMessage response = await _client.PostAsync(commonUrl, content);
            if (response.IsSuccessStatusCode)
            {
                string responseBody = await response.Content.ReadAsStringAsync();
                XmlSerializer serializer = new XmlSerializer(typeof(ErrorResponse));

                TextReader reader = new StringReader(responseBody);
                ErrorResponse? errorResponse = serializer.Deserialize(reader) as ErrorResponse;

                var result = new ApiResult<object>();
                // Same ErrLevel rule as UpdateRecord; a missing level counts as an error.
                if (errorResponse != null && errorResponse.ErrLevel != "0")
                {
                    result.Error = FilterServerError(errorResponse);
                }
                return result;
            }

        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
        }
        return new ApiResult<object>
        {
            Error = defaultError,
            Data = null
        };
    }

    /// <summary>
    /// Changes the password: parameter[2] holds the user id and a fixed KinoId, and parameter[3]
    /// holds the current password and the new one. Reply handling matches the other update methods.
    /// </summary>
    public async Task<ApiResult<object>> ChangePassword(string userId, string currentPassword, string newPassword)
    {
        try
        {
            Dictionary<string, string> parameter = new()
            {
                { "parameter[0]","0000000002" },
                { "parameter[1]","0000000003" }
            };
            string param2 = new ChangePasswordRequestParam2
            {
                UserId = userId,
                KinoId = "0000000018"
            }.ToXML();
            parameter.Add("parameter[2]", param2);

            // newPassword fills both Password2 and Password3, so the two new-password fields sent
            // always match.
            string param3 = new ChangePasswordRequestParam3
            {
                Password = currentPassword,
                Password2 = newPassword,
                Password3 = newPassword
            }.ToXML();

            parameter.Add("parameter[3]", param3);

            var content = new FormUrlEncodedContent(parameter);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            HttpResponseMessage response = await _client.PostAsync(commonUrl, content);
            if (response.IsSuccessStatusCode)
            {
                string responseBody = await response.Content.ReadAsStringAsync();
                XmlSerializer serializer = new XmlSerializer(typeof(ErrorResponse));

                TextReader reader = new StringReader(responseBody);
                ErrorResponse? errorResponse = serializer.Deserialize(reader) as ErrorResponse;

                var result = new ApiResult<object>();
                // Any server-reported error reaches the caller with its own ErrorResponse only if
                // its ErrCode is in errorCodeList.
                if (errorResponse != null && errorResponse.ErrLevel != "0")
                {
                    result.Error = FilterServerError(errorResponse);
                }
                return result;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
        }
        return new ApiResult<object>
        {
            Error = defaultError,
            Data = null
        };
    }

    /// <summary>
    /// Fetches events with an empty root element as parameter[2]; the ErrCode check and two-reader
    /// parse match GetUserSettings.
    /// </summary>
    public async Task<ApiResult<EventsResponse>> GetEvents()
    {
        try
        {
            Dictionary<string, string> parameter = new()
            {
                { "parameter[0]","0000000004" },
                { "parameter[1]","0000000007" },
                { "parameter[2]","<root></root>" }
            };

            var content = new FormUrlEncodedContent(parameter);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            HttpResponseMessage response = await _client.PostAsync(commonUrl, content);
            if (response.IsSuccessStatusCode)
            {
                string responseBody = await response.Content.ReadAsStringAsync();
                XmlSerializer serializerError = new XmlSerializer(typeof(ErrorResponse));
                XmlSerializer serializer = new XmlSerializer(typeof(EventsResponse));

                TextReader readerError = new StringReader(responseBody);
                TextReader reader = new StringReader(responseBody);
                
                ErrorResponse? errorResponse = serializerError.Deserialize(readerError) as ErrorResponse;
                
                // With no ErrCode in the reply the body is parsed as EventsResponse.
                if (errorResponse == null || errorResponse.ErrCode == null)
                {
                    EventsResponse? eventsResponse = serializer.Deserialize(reader) as EventsResponse;
                    return new ApiResult<EventsResponse>
                    {
                        Error = null,
                        Data = eventsResponse
                    };
                } else
                {
                    return new ApiResult<EventsResponse>
                    {
                        Error = FilterServerError(errorResponse),
                        Data = null
                    };
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
        }
        return new ApiResult<EventsResponse>
        {
            Error = defaultError,
            Data = null
        };
    }

    /// <summary>
    /// Fetches cards. The reply wraps two further XML documents as string fields: O0000000002 is
    /// read as card categories and O0000000003 as cards. Each is deserialized on its own, and the
    /// two lists are joined into one CardsResponse.
    /// </summary>
    public async Task<ApiResult<CardsResponse>> GetCards()
    {
        try
        {
            Dictionary<string, string> parameter = new()
            {
                { "parameter[0]","0000000009" },
                { "parameter[1]","0000000004" },
                { "parameter[2]","<root><I0000000001><KinoId>0000000007</KinoId><UserId></UserId></I0000000001><I0000000002><KinoId>0000000008</KinoId><UserId></UserId></I0000000002></root>" }
            };

            var content = new FormUrlEncodedContent(parameter);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            HttpResponseMessage response = await _client.PostAsync(commonUrl, content);
            if (response.IsSuccessStatusCode)
            {
                string responseBody = await response.Content.ReadAsStringAsync();
                XmlSerializer serializerError = new XmlSerializer(typeof(ErrorResponse));
                XmlSerializer serializer = new XmlSerializer(typeof(CardsRawResponse));

                TextReader readerError = new StringReader(responseBody);
                TextReader reader = new StringReader(responseBody);
                
                ErrorResponse? errorResponse = serializerError.Deserialize(readerError) as ErrorResponse;

                
                if (errorResponse == null || errorResponse.ErrCode == null)
                {
                    CardsRawResponse? cardsRawResponse = serializer.Deserialize(reader) as CardsRawResponse;
                    // If the raw response is null, reading these fields throws, and a null field
                    // makes the StringReader constructor throw; either case reaches the catch and
                    // returns defaultError.
                    string cardCategories = cardsRawResponse!.O0000000002;
                    string cards = cardsRawResponse!.O0000000003;

                    // Each inner string gets its own serializer and reader, since the two
                    // documents have different root types.
                    XmlSerializer cardCategoriesSerializer = new XmlSerializer(typeof(CardCategoryRootData));
                    XmlSerializer cardsSerializer = new XmlSerializer(typeof(CardRootData));

                    TextReader cardCategoriesReader = new StringReader(cardCategories);
                    TextReader cardsReader = new StringReader(cards);

                    CardCategoryRootData? parsedCardCategories = cardCategoriesSerializer.Deserialize(cardCategoriesReader) as CardCategoryRootData;
                    CardRootData? parsedCards = cardsSerializer.Deserialize(cardsReader) as CardRootData;

                    // If either inner parse casts to null, defaultError is returned rather than a
                    // partial result.
                    if (parsedCardCategories != null && parsedCards != null)
                    {
                        var result = new CardsResponse
                        {
                            CardCategories = parsedCardCategories.CardCategories,
                            Cards = parsedCards.Cards
                        };
                        return new ApiResult<CardsResponse>
                        {
                            Error = null,
                            Data = result
                        };
                    } else
                    {
                        return new ApiResult<CardsResponse>
                        {
                            Error = defaultError,
                            Data = null
                        };
                    }
                } else
                {
                    // Reached only when the outer reply carries an ErrCode; the inner documents
                    // are then not read at all.
                    return new ApiResult<CardsResponse>
                    {
                        Error = FilterServerError(errorResponse),
                        Data = null
                    };
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
        }
        return new ApiResult<CardsResponse>
        {
            Error = defaultError,
            Data = null
        };
    }

    /// <summary>
    /// Fetches the user's own cards with an empty root element as parameter[2]; the ErrCode check
    /// and two-reader parse match GetUserSettings.
    /// </summary>
    public async Task<ApiResult<MyCardsResponse>> GetMyCards()
    {
        try
        {
            Dictionary<string, string> parameter = new()
            {
                { "parameter[0]","0000000004" },
                { "parameter[1]","0000000008" },
                { "parameter[2]","<root></root>" }
            };

            var content = new FormUrlEncodedContent(parameter);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            HttpResponseMessage response = await _client.PostAsync(commonUrl, content);
            if (response.IsSuccessStatusCode)
            {
                string responseBody = await response.Content.ReadAsStringAsync();
                XmlSerializer serializerError = new XmlSerializer(typeof(ErrorResponse));
                XmlSerializer serializer = new XmlSerializer(typeof(MyCardsResponse));

                TextReader readerError = new StringReader(responseBody);
                TextReader reader = new StringReader(responseBody);
                
                ErrorResponse? errorResponse = serializerError.Deserialize(readerError) as ErrorResponse;
                
                // With no ErrCode in the reply the body is parsed as MyCardsResponse.
                if (errorResponse == null || errorResponse.ErrCode == null)
                {
                    MyCardsResponse? myCardsResponse = serializer.Deserialize(reader) as MyCardsResponse;
                    return new ApiResult<MyCardsResponse>
                    {
                        Error = null,
                        Data = myCardsResponse
                    };
                } else
                {
                    return new ApiResult<MyCardsResponse>
                    {
                        Error = FilterServerError(errorResponse),
                        Data = null
                    };
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
        }
        return new ApiResult<MyCardsResponse>
        {
            Error = defaultError,
            Data = null
        };
    }

    /// <summary>
    /// Records agreement to the terms by posting a fixed KykDoiFlg of 1. The dictionary holds
    /// parameter[0], [1] and [3] only. Replies are judged by ErrLevel as in the other update
    /// methods.
    /// </summary>
    public async Task<ApiResult<object>> UpdateTermsAgree()
    {
        try
        {
            Dictionary<string, string> parameter = new()
            {
                { "parameter[0]","0000000205" },
                { "parameter[1]","0000000001" },
                { "parameter[3]","<root><KykDoiFlg>1</KykDoiFlg></root>" }
            };

            var content = new FormUrlEncodedContent(parameter);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            HttpResponseMessage response = await _client.PostAsync(commonUrl, content);
            if (response.IsSuccessStatusCode)
            {
                string responseBody = await response.Content.ReadAsStringAsync();
                XmlSerializer serializer = new XmlSerializer(typeof(ErrorResponse));

                TextReader reader = new StringReader(responseBody);
                ErrorResponse? errorResponse = serializer.Deserialize(reader) as ErrorResponse;

                var result = new ApiResult<object>();
                // Same rule as UpdateRecord: only an ErrLevel of exactly "0" leaves Error unset.
                if (errorResponse != null && errorResponse.ErrLevel != "0")
                {
                    result.Error = FilterServerError(errorResponse);
                }
                return result;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
        }
        return new ApiResult<object>
        {
            Error = defaultError,
            Data = null
        };
    }

     /// <summary>
     /// Fetches instructors with an empty root element as parameter[2]; the ErrCode check and
     /// two-reader parse match GetUserSettings.
     /// </summary>
     public async Task<ApiResult<InstructorsResponse>> GetInstructors()
    {
        try
        {
            Dictionary<string, string> parameter = new()
            {
                { "parameter[0]","0000000005" },
                { "parameter[1]","0000000005" },
                { "parameter[2]","<root></root>" }
            };

            var content = new FormUrlEncodedContent(parameter);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            HttpResponseMessage response = await _client.PostAsync(commonUrl, content);
            if (response.IsSuccessStatusCode)
            {
                string responseBody = await response.Content.ReadAsStringAsync();
                XmlSerializer serializerError = new XmlSerializer(typeof(ErrorResponse));
                XmlSerializer serializer = new XmlSerializer(typeof(InstructorsResponse));

                TextReader readerError = new StringReader(responseBody);
                TextReader reader = new StringReader(responseBody);
                
                ErrorResponse? errorResponse = serializerError.Deserialize(readerError) as ErrorResponse;
                
                // With no ErrCode in the reply the body is parsed as InstructorsResponse.
                if (errorResponse == null || errorResponse.ErrCode == null)
                {
                    InstructorsResponse? instructorsResponse = serializer.Deserialize(reader) as InstructorsResponse;
                    return new ApiResult<InstructorsResponse>
                    {
                        Error = null,
                        Data = instructorsResponse
                    };
                } else
                {
                    return new ApiResult<InstructorsResponse>
                    {
                        Error = FilterServerError(errorResponse),
                        Data = null
                    };
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
        }
        // Reached both after an exception and after a non-success HTTP status.
        return new ApiResult<InstructorsResponse>
        {
            Error = defaultError,
            Data = null
        };
    }
}
