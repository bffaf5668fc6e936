/*
 * Declares the server calls as async methods that each return an ApiResult. Login, the user,
 * events and cards come back as typed responses, while the updates, the password change and the
 * terms agreement give ApiResult<object>. Some calls take the user id as an argument; GetUser and
 * the Get calls take none.
 */
using Torrivan.Models.Api;
using Torrivan.Models.Ui;

namespace Torrivan.Services;

/// <summary>
/// The server calls the view models make; ApiService carries them out.
/// </summary>
public interface IApiService
{
    Task<ApiResult<LoginResponse>> LoginAsync(string userId, string password);
    Task<ApiResult<User>> GetUser();
    Task<ApiResult<object>> UpdateRecord(string userId, UserRecordRequest userRecordRequest);
    Task<ApiResult<object>> UpdateCardRecord(string userId, CardRecordRequest cardRecordRequest);
    Task<ApiResult<object>> UpdateUserSettings(UserSettingsRequest userSettingsRequest);
    Task<ApiResult<object>> ChangePassword(string userId, string currentPassword, string newPassword);
    Task<ApiResult<EventsResponse>> GetEvents();
    Task<ApiResult<CardsResponse>> GetCards();
    Task<ApiResult<MyCardsResponse>> GetMyCards();
    Task<ApiResult<object>> UpdateTermsAgree();
}
