/*
 * Edits the morning and night weight and their times, the step count, the waist and the upper and
 * lower blood pressure for the date given in the "date" query parameter, and saves them for the
 * shell's user. Load copies the matching record into the text properties with validation switched
 * off. Update switches validation on, checks every field, builds a request holding only the groups
 * that have input, posts it, then refetches the user and calls Load again. Once needValidate is
 * set, each validated setter reruns ValidateInput so the error properties change as the user
 * types. Times are kept as separate hour and minute strings and sent as one four-digit hhmm
 * string.
 */
using System.Globalization;
using Torrivan.Services;
using Torrivan.Models.Api;
using Torrivan.Models.Ui;
using Microsoft.Extensions.Logging;
using Torrivan.Utils;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Torrivan.ViewModels
{
    [QueryProperty(nameof(InputDate), "date")]
    public partial class InputWeightStepViewModel : ObservableObject
    {
        /// <summary>
        /// Picker choices from 0 to 47 and from 0 to 59 as unpadded strings. The constructor puts
        /// an empty entry first so a time can be left unset.
        /// </summary>
        private readonly IList<string> _hourList = Enumerable.Range(0, 48).Select(i => i.ToString()).ToList();
        private readonly IList<string> _minuteList = Enumerable.Range(0, 60).Select(i => i.ToString()).ToList();
        private readonly ILogger _logger;
        private IApiService? _apiService;
        private string? morningWeight;
        [ObservableProperty]
        private string? morningWeightError;
        private string? morningHour;
        private string? morningMinute;
        

        private string? nightWeight;
        [ObservableProperty]
        private string? nightWeightError;
        private string? nightHour;
        private string? nightMinute;

        private string? stepCount;
        [ObservableProperty]
        private string? stepCountError;

        private string? waist;
        [ObservableProperty]
        private string? waistError;
        
        private string? maxBloodPressure;
        [ObservableProperty]
        private string? maxBloodPressureError;

        private string? minBloodPressure;
        [ObservableProperty]
        private string? minBloodPressureError;

        [ObservableProperty]
        private bool isLoading;

        protected AppShell? _myAppShell;
        /// <summary>
        /// False during Load so that assigning stored values doesn't validate. Update sets it to
        /// true, and it stays on until the next Load.
        /// </summary>
        private bool needValidate = false;
        public IList<string> HourItemsSource => _hourList;
        public IList<string> MinuteItemsSource => _minuteList;
        public string? InputDate { get; set; }
        public string? MorningWeight
        {
            get
            {
                return morningWeight;
            }
            set
            {
                // An unchanged value returns early, so neither the change notice nor validation
                // runs.
                if (morningWeight == value)
                    return;
                morningWeight = value;
                OnPropertyChanged(nameof(MorningWeight));
                // Validation runs only after the first Update attempt. The same pattern repeats in
                // the step, waist and pressure setters.
                if (!needValidate) return;
                ValidateInput();
            }
        }
        public string? MorningHour
        {
            get
            {
                return morningHour;
            }
            set
            {
                // The hour and minute setters never trigger validation. The time rules are checked
                // only when a validated field changes or Update runs.
                if (string.Equals(morningHour, value))
                    return;
                morningHour = value;
                OnPropertyChanged(nameof(MorningHour));
            }
        }
        public string? MorningMinute
        {
            get
            {
                return morningMinute;
            }
            set
            {
                if (string.Equals(morningMinute, value))
                    return;
                morningMinute = value;
                OnPropertyChanged(nameof(MorningMinute));
            }
        }
        public string? NightWeight
        {
            get
            {
                return nightWeight;
            }
            set
            {
                if (nightWeight == value)
                    return;
                nightWeight = value;
                OnPropertyChanged(nameof(NightWeight));
                if (!needValidate) return;
                ValidateInput();
            }
        }
        public string? NightHour
        {
            get
            {
                return nightHour;
            }
            set
            {
                if (string.Equals(nightHour, value))
                    return;
                nightHour = value;
                OnPropertyChanged(nameof(NightHour));
            }
        }
        public string? NightMinute
        {
            get
            {
                return nightMinute;
            }
            set
            {
                if (string.Equals(nightMinute, value))
                    return;
                nightMinute = value;
                OnPropertyChanged(nameof(NightMinute));
            }
        }
        public string? StepCount
        {
            get
            {
                return stepCount;
            }
            set
            {
                if (stepCount == value)
                    return;
                stepCount = value;
                OnPropertyChanged(nameof(StepCount));
                if (!needValidate) return;
                ValidateInput();
            }
        }
        public string? Waist
        {
            get
            {
                return waist;
            }
            set
            {
                if (waist == value)
                    return;
                waist = value;
                OnPropertyChanged(nameof(Waist));
                if (!needValidate) return;
                ValidateInput();
            }
        }
        public string? MaxBloodPressure
        {
            get
            {
                return maxBloodPressure;
            }
            set
            {
                if (maxBloodPressure == value)
                    return;
                maxBloodPressure = value;
                OnPropertyChanged(nameof(MaxBloodPressure));
                if (!needValidate) return;
                ValidateInput();
            }
        }
        public string? MinBloodPressure
        {
            get
            {
                return minBloodPressure;
            }
            set
            {
                if (minBloodPressure == value)
                    return;
                minBloodPressure = value;
                OnPropertyChanged(nameof(MinBloodPressure));
                if (!needValidate) return;
                ValidateInput();
            }
        }
        public AppShell? MyAppShell
        {
            get
            {
                if (_myAppShell != null) return _myAppShell;
                return Shell.Current as AppShell;
            }
        }
        public InputWeightStepViewModel(IApiService service, ILoggerFactory loggerFactory)
        {
            _apiService = service;
            _logger = loggerFactory.CreateLogger(GetType().FullName!);
            // Index 0 makes the empty choice, meaning no time, the first picker item. The lists
            // are readonly fields but are still changed here.
            _hourList.Insert(0, "");
            _minuteList.Insert(0, "");
        }
        public void Load()
        {
            _logger.LogInformation("Page URI: " + MyAppShell!.CurrentState.Location.OriginalString);

            // Cleared before the setters below so that copying stored values doesn't run
            // ValidateInput.
            needValidate = false;
            Record record = MyAppShell!.User!.Records.Find(i => string.Equals(i.Date?.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture), InputDate));
            // With no record for the date, every property keeps its current value.
            if (record != null)
            {
                LoadWeight(record);
                // Waist is assigned as stored, while the step count and pressures are turned into
                // text with ToString.
                StepCount = record.Fit.StepCount.ToString();
                Waist = record.Fit.Waist;
                MaxBloodPressure = record.Fit.MaxBloodPressure.ToString();
                MinBloodPressure = record.Fit.MinBloodPressure.ToString();
            }
        }
        private void LoadWeight(Record record)
        {
            MorningWeight = record.Fit.MorningWeight;
            string? morningHourMinute = record.Fit.MorningTime;
            // A stored time is read only when it has exactly four characters: the first two are
            // the hour and the last two the minute, each passed through ParseUtil.TryParseInt and
            // back to text to fit the picker strings. Any other length clears both pickers.
            if (morningHourMinute != null && morningHourMinute.Length == 4)
            {
                MorningHour = ParseUtil.TryParseInt(morningHourMinute.Substring(0, 2)).ToString();
                MorningMinute = ParseUtil.TryParseInt(morningHourMinute.Substring(2, 2)).ToString();
            }
            else
            {
                MorningHour = "";
                MorningMinute = "";
            }
            NightWeight = record.Fit.NightWeight;
            string? nightHourMinute = record.Fit.NightTime;
            if (nightHourMinute != null && nightHourMinute.Length == 4)
            {
                NightHour = ParseUtil.TryParseInt(nightHourMinute.Substring(0, 2)).ToString();
                NightMinute = ParseUtil.TryParseInt(nightHourMinute.Substring(2, 2)).ToString();
            }
            else
            {
                NightHour = "";
                NightMinute = "";
            }
        }
        public async Task Update()
        {
            // Live validation stays on for later edits even when this attempt fails.
            needValidate = true;
            // Any out-of-range field, or a form with nothing entered, stops the save. The error
            // properties or an alert give the reason.
            if (!ValidateInput()) return;

            IsLoading = true;

            string userId = MyAppShell!.User!.Id;
            var request = new UserRecordRequest();
            request.DataNyuryokuBi = InputDate;
            // Null when no weight and no complete time were entered, in which case C000000001 is
            // left off the request.
            var weight = FillWeight();
            if (weight != null)
            {
                request.C000000001 = weight;
            }
            // Each optional group is sent only when its field has text. The step count is
            // formatted with 0 decimals and the waist with 1.
            if (!string.IsNullOrEmpty(StepCount))
            {
                request.C000000002 = new C000000002()
                {
                    Hosuu = ParseUtil.FormatNumericString(StepCount, 0),
                };
            }
            if (!string.IsNullOrEmpty(Waist))
            {
                request.C000000006 = new C000000006()
                {
                    Hukui = ParseUtil.FormatNumericString(Waist, 1),
                };
            }
            // Both pressures go in one group when either is given, so the other may reach
            // FormatNumericString empty or null.
            if (!string.IsNullOrEmpty(MaxBloodPressure) || !string.IsNullOrEmpty(MinBloodPressure))
            {
                request.C000000007 = new C000000007()
                {
                    Saikouketuatu = ParseUtil.FormatNumericString(MaxBloodPressure, 0),
                    Saiteiketuatu = ParseUtil.FormatNumericString(MinBloodPressure, 0),
                };
            }
            var result = await _apiService!.UpdateRecord(userId, request);
            if (result.Error != null)
            {
                IsLoading = false;
                Application.Current?.MainPage?.DisplayAlert("エラー", result.Error.ErrMsg, "OK");
            }
            else
            {
                // Refetches the user so that Load reads the saved values from MyAppShell.User.
                var result2 = await _apiService.GetUser();
                IsLoading = false;
                if (result2.Error != null)
                {
                    Application.Current?.MainPage?.DisplayAlert("エラー", result2.Error.ErrMsg, "OK");
                    return;
                }
                // グローバルにユーザーを再セット
                MyAppShell.User = result2.Data;

                // 再描画
                Load();

                Application.Current?.MainPage?.DisplayAlert("完了", "更新しました。", "OK");
            }
        }
        private C000000001? FillWeight()
        {
            // A time counts only when both its hour and minute are chosen. A weight, or such a
            // time on either side, creates the group, and then both Asa and Yoru are filled, one
            // side possibly with empty values.
            if (!string.IsNullOrEmpty(MorningWeight) || !string.IsNullOrEmpty(NightWeight) || ((!string.IsNullOrEmpty(MorningHour) && !string.IsNullOrEmpty(MorningMinute)) || (!string.IsNullOrEmpty(NightHour) && !string.IsNullOrEmpty(NightMinute))))
            {
                return new C000000001()
                {
                    Asa = FillWeightAsa(),
                    Yoru = FillWeightYoru(),
                };
            }
            else
            {
                return null;
            }
        }
        private Asa FillWeightAsa()
        {
            var result = new Asa();
            result.Asataijuu = ParseUtil.FormatNumericString(MorningWeight, 1);
            if (!string.IsNullOrEmpty(MorningHour) && !string.IsNullOrEmpty(MorningMinute))
            {
                // Single-digit parts are padded to two digits, so hour "7" and minute "5" give
                // "0705". Picker hours up to 47 are already two digits when 10 or more.
                var hour = MorningHour.Length == 2 ? MorningHour : ("0" + MorningHour);
                var minute = MorningMinute.Length == 2 ? MorningMinute : ("0" + MorningMinute);
                result.Asazikoku = hour + minute;
            } else
            {
                // An incomplete time is sent as an empty string rather than left unset.
                result.Asazikoku = "";
            }
            return result;
        }
        private Yoru FillWeightYoru()
        {
            var result = new Yoru();
            result.Yorutaijuu = ParseUtil.FormatNumericString(NightWeight, 1);
            if (!string.IsNullOrEmpty(NightHour) && !string.IsNullOrEmpty(NightMinute))
            {
                var hour = NightHour.Length == 2 ? NightHour : ("0" + NightHour);
                var minute = NightMinute.Length == 2 ? NightMinute : ("0" + NightMinute);
                result.Yoruzikoku = hour + minute;
            } else
            {
                result.Yoruzikoku = "";
            }
            return result;
        }
        /// <summary>
        /// Every check runs without stopping at the first failure, so each field's error text is
        /// refreshed. The result is false if any check failed.
        /// </summary>
        private bool ValidateInput()
        {
            var ret = true;

            if (!ValidateWeight())
            {
                ret = false;
            }

            if (!string.IsNullOrEmpty(StepCount))
            {
                var value = ParseUtil.TryParseFloat(StepCount);
                // A null parse result fails the same way as an out-of-range value. The bounds are
                // inclusive, so 99999 passes and 100000 fails; because the value is parsed as a
                // float, a fraction such as 12.5 also passes here.
                if (value == null || value < 0 || value > 99999)
                {
                    StepCountError = "0〜99999 の範囲で入力して下さい";
                    ret = false;
                }
                else
                {
                    StepCountError = null;
                }
            }
            else
            {
                // Empty fields are optional, so their error text is cleared rather than set.
                StepCountError = null;
            }

            if (!string.IsNullOrEmpty(Waist))
            {
                var value = ParseUtil.TryParseFloat(Waist);
                // The inclusive waist range is 40 to 250, with the same null-parse rule as the
                // step count.
                if (value == null || value < 40 || value > 250)
                {
                    WaistError = "40〜250 の範囲で入力して下さい";
                    ret = false;
                }
                else
                {
                    WaistError = null;
                }
            }
            else
            {
                WaistError = null;
            }

            if (!ValidateBloodPressure())
            {
                ret = false;
            }

            if (!ValidateCombination())
            {
                ret = false;
            }

            return ret;
        }
        private bool ValidateWeight()
        {
            var ret = true;

            if (!string.IsNullOrEmpty(MorningWeight))
            {
                var value = ParseUtil.TryParseFloat(MorningWeight);
                // The bounds are inclusive: 20 and 250 pass, while 19.9 and 250.1 fail. The night
                // weight uses the same range.
                if (value == null || value < 20 || value > 250)
                {
                    MorningWeightError = "20〜250 の範囲で入力して下さい";
                    ret = false;
                }
                else
                {
                    MorningWeightError = null;
                }
            }
            else
            {
                MorningWeightError = null;
            }

            if (!string.IsNullOrEmpty(NightWeight))
            {
                var value = ParseUtil.TryParseFloat(NightWeight);
                if (value == null || value < 20 || value > 250)
                {
                    NightWeightError = "20〜250 の範囲で入力して下さい";
                    ret = false;
                }
                else
                {
                    NightWeightError = null;
                }
            }
            else
            {
                NightWeightError = null;
            }

            return ret;
        }
        private bool ValidateBloodPressure()
        {
            var ret = true;

            if (!string.IsNullOrEmpty(MaxBloodPressure))
            {
                var value = ParseUtil.TryParseFloat(MaxBloodPressure);
                // The upper pressure (60 to 300) and the lower pressure (30 to 150) are checked
                // separately. No rule compares the two, so an upper value below the lower one
                // passes.
                if (value == null || value < 60 || value > 300)
                {
                    MaxBloodPressureError = "60〜300 の範囲で入力して下さい";
                    ret = false;
                }
                else
                {
                    MaxBloodPressureError = null;
                }
            }
            else
            {
                MaxBloodPressureError = null;
            }

            if (!string.IsNullOrEmpty(MinBloodPressure))
            {
                var value = ParseUtil.TryParseFloat(MinBloodPressure);
                if (value == null || value < 30 || value > 150)
                {
                    MinBloodPressureError = "30〜150 の範囲で入力して下さい";
                    ret = false;
                }
                else
                {
                    MinBloodPressureError = null;
                }
            }
            else
            {
                MinBloodPressureError = null;
            }

            return ret;
        }
        /// <summary>
        /// いずれも空値でないことをチェックします
        /// </summary>
        private bool ValidateCombination()
        {
            var ret = true;

            // The nesting comes down to this: fail only when neither weight is entered, neither
            // time has both parts, and the step count, waist and both pressures are all empty. A
            // single field such as the step count, or just a morning hour with its minute, is
            // enough to pass.
            if (string.IsNullOrEmpty(MorningWeight))
            {
                if (string.IsNullOrEmpty(MorningHour) || string.IsNullOrEmpty(MorningMinute))
                {
                    if (string.IsNullOrEmpty(NightWeight))
                    {
                        if (string.IsNullOrEmpty(NightHour) || string.IsNullOrEmpty(NightMinute))
                        {
                            if (string.IsNullOrEmpty(StepCount) && string.IsNullOrEmpty(Waist) && string.IsNullOrEmpty(MaxBloodPressure) && string.IsNullOrEmpty(MinBloodPressure))
                            {
                                // Unlike the other checks, this one reports through an alert
                                // instead of an error property.
                                Application.Current?.MainPage?.DisplayAlert("エラー", "値を入力してください", "OK");
                                ret = false;
                            }
                        }
                    }
                }
            }

            return ret;
        }
    }
}
