/*
 * Fills a user model from two server responses. ExtractSetting copies identity, personal,
 * measurement, reward, registered-card and duration data from a settings response. ExtractRecords
 * turns each entry of a records response into a Record with readings, a comment, event ids and
 * per-card counts, using ExtractCards to count repeated card ids. The two public methods set
 * disjoint properties, so either may run first, and each replaces the lists it builds instead of
 * appending to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrivan.Models.Api;
using Torrivan.Utils;

namespace Torrivan.Models.Ui
{
    public class User
    {
        public string Id { get; set; }
        public Duration Duration { get; set; }
        public List<Card> Cards { get; set; }
        public PersonalInfo PersonalInfo { get; set; }
        public MeasurementInfo MeasurementInfo { get; set; }
        public RewardInfo RewardInfo { get; set; }
        public double? CurrentWeight { get; set; }
        public List<Record> Records { get; set; }
        public UserSettingsResponse SettingsResponse { get; set; }

        /// <summary>
        /// Every nested section (KihonJouhou, SokuteiJouhou, and KojinbetuProgramJouhou with its
        /// MokuhyouJouhou and CardTourokuJouhou) is read without a null check and must be present;
        /// only the card data list may be null or empty.
        /// </summary>
        public void ExtractSetting(UserSettingsResponse setting)
        {
            Id = setting.KihonJouhou.UserId;
            PersonalInfo = new PersonalInfo();
            PersonalInfo.Name = setting.KihonJouhou.UserKanjiSimei;
            PersonalInfo.Kana = setting.KihonJouhou.UserKanaSimei;
            PersonalInfo.Organization = setting.KihonJouhou.SankasyaKinmusaki;
            PersonalInfo.Tel = setting.KihonJouhou.Denwabangou;
            PersonalInfo.Birthday = setting.KihonJouhou.UserSeinengappi;
            PersonalInfo.Sex = setting.KihonJouhou.UserSeibetu;
            PersonalInfo.Email1 = setting.KihonJouhou.Mailaddr1;
            PersonalInfo.Email2 = setting.KihonJouhou.Mailaddr2;
            PersonalInfo.Email3 = setting.KihonJouhou.Mailaddr3;
            // A receive flag is true only for the exact string "1"; null, "0" or any other text
            // gives false.
            PersonalInfo.ReceiveEmail1 = string.Equals(setting.KihonJouhou.MailaddrJusinflg1, "1");
            PersonalInfo.ReceiveEmail2 = string.Equals(setting.KihonJouhou.MailaddrJusinflg2, "1");
            PersonalInfo.ReceiveEmail3 = string.Equals(setting.KihonJouhou.MailaddrJusinflg3, "1");
            PersonalInfo.MenuId = setting.KihonJouhou.MenuId;
            PersonalInfo.InstructorId = setting.KihonJouhou.SidosyaId;

            MeasurementInfo = new MeasurementInfo();
            MeasurementInfo.DurationStart = ParseUtil.TryParseDate(setting.SokuteiJouhou.GenryoKaisiHiduke);
            string durationDiet = setting.SokuteiJouhou.GenryoJissiKikan;
            // Empty or missing periods fall back to the text "90" and "95". These defaults reach
            // MeasurementInfo only, because Duration.Diet below parses the raw GenryoJissiKikan
            // instead.
            MeasurementInfo.DurationDiet = string.IsNullOrEmpty(durationDiet) ? "90" : durationDiet;
            string durationKeep = setting.SokuteiJouhou.GenryoIjiKikan;
            MeasurementInfo.DurationKeep = string.IsNullOrEmpty(durationKeep) ? "95" : durationKeep;

            MeasurementInfo.WeightStart = setting.SokuteiJouhou.KaisiTaiju;
            MeasurementInfo.WeightGoal = setting.SokuteiJouhou.MokuhyoTaiju;
            MeasurementInfo.Height = setting.SokuteiJouhou.Sintyo;
            MeasurementInfo.Waist = setting.SokuteiJouhou.Fukui;
            MeasurementInfo.MinBloodPressure = setting.SokuteiJouhou.SaiteiKetuatu;
            MeasurementInfo.MaxBloodPressure = setting.SokuteiJouhou.SaikouKetuatu;

            RewardInfo = new RewardInfo();
            RewardInfo.Reward = setting.KojinbetuProgramJouhou.MokuhyouJouhou.Vision;
            RewardInfo.Goal = setting.KojinbetuProgramJouhou.MokuhyouJouhou.Mokuhyo;

            // Cards is always a fresh list, so it is empty rather than null when no cards are
            // registered.
            Cards = new List<Card>();
            var cards = setting.KojinbetuProgramJouhou.CardTourokuJouhou.CardTourokuJouhouDataList;
            if (cards != null && cards.Any())
            {
                foreach (var cardData in cards)
                {
                    var card = new Card();
                    card.Id = cardData.CdId;
                    card.Quantity = ParseUtil.TryParseInt(cardData.Kaizenryo, 0);
                    card.Division = cardData.ZogenKbn;
                    Cards.Add(card);
                }
            }

            Duration = new Duration();
            // Start and Elapsed are set only when the start date parses; otherwise they stay as a
            // new Duration leaves them.
            if (DateTime.TryParse(setting.SokuteiJouhou.GenryoKaisiHiduke, out DateTime start))
            {
                Duration.Start = start;
                // Elapsed counts the start day as day 1: a start of yesterday gives 1 + 1 = 2,
                // today gives 1, and tomorrow gives 0. Days truncates, so a start string carrying
                // a time of day can count one day fewer.
                var elapsed = DateTime.Today.Subtract(start);
                Duration.Elapsed = elapsed.Days + 1;
            }
            Duration.Diet = ParseUtil.TryParseInt(setting.SokuteiJouhou.GenryoJissiKikan, 0);
            // The comparison is inclusive: with Diet 90, day 90 is on the diet and day 91 is not.
            Duration.IsOnDiet = Duration.Elapsed <= Duration.Diet;
        }

        /// <summary>
        /// RecordDatas must be present, and so must, in each entry, C000000001 with Asa and Yoru,
        /// C000000002, C000000003 with Hyakukcalcardlist, and C000000004 to C000000007, since none
        /// of them is null-checked. Only the event list and the hyakukcalcard list inside them may
        /// be missing.
        /// </summary>
        public void ExtractRecords(UserRecordsResponse recordsResponse)
        {
            CurrentWeight = ParseUtil.TryParseDouble(recordsResponse.GenzaiTaiju);
            // Records is rebuilt, so a second call discards earlier records rather than merging
            // them.
            Records = new List<Record>();
            foreach (var recordData in recordsResponse.RecordDatas)
            {
                var fit = new Fit();
                fit.MorningWeight = recordData.C000000001.Asa.Asataijuu;
                fit.MorningTime = recordData.C000000001.Asa.Asazikoku;
                fit.NightWeight = recordData.C000000001.Yoru.Yorutaijuu;
                fit.NightTime = recordData.C000000001.Yoru.Yoruzikoku;
                // Steps and blood pressures go through ParseUtil.TryParseInt, while weights, times
                // and waist are copied as given.
                fit.StepCount = ParseUtil.TryParseInt(recordData.C000000002.Hosuu);
                fit.MinBloodPressure = ParseUtil.TryParseInt(recordData.C000000007.Saiteiketuatu);
                fit.MaxBloodPressure = ParseUtil.TryParseInt(recordData.C000000007.Saikouketuatu);
                fit.Waist = recordData.C000000006.Hukui;

                var record = new Record();
                record.Date = ParseUtil.TryParseDate(recordData.DataNyuryokuBi);
                record.Fit = fit;
                record.Comment = recordData.C000000005.Comment;

                var eventIds = new List<string>();
                var eventList = recordData.C000000004.Eventlist;
                // With no eventlist or no event children, EventIds is an empty list, never null.
                if (eventList?.Event != null && eventList.Event.Any())
                {
                    foreach (var @event in eventList.Event)
                    {
                        eventIds.Add(@event.Eventid);
                    }
                }
                record.EventIds = eventIds;
                record.CardAchievementRate = recordData.C000000003.Jissido;

                var hyakukcalcards = recordData.C000000003.Hyakukcalcardlist.Hyakukcalcard;
                record.Cards = ExtractCards(hyakukcalcards);

                Records.Add(record);
            }
        }

        /// <summary>
        /// Counts entries per card id, keeping first-appearance order: ids A, B, A give A with
        /// Quantity 2, then B with Quantity 1. Each entry scans the list built so far, so the cost
        /// grows with entries times distinct ids.
        /// </summary>
        private List<Card> ExtractCards(List<Hyakukcalcard> hyakukcalcards)
        {
            var cards = new List<Card>();
            if (hyakukcalcards == null)
            {
                return cards;
            }
            foreach (var hyakukcalcard in hyakukcalcards)
            {
                // Ids compare with string ==, so two null ids count as the same card. Since cards
                // never holds an id twice, at most one i can match.
                int index = -1;
                for (var i = 0; i < cards.Count; i++)
                {
                    if (hyakukcalcard.Hyakukcalcardid == cards[i].Id)
                    {
                        index = i;
                    }
                }
                if (index == -1)
                {
                    var card = new Card
                    {
                        Id = hyakukcalcard.Hyakukcalcardid,
                        Quantity = 1
                    };
                    cards.Add(card);
                }
                else
                {
                    cards[index].Quantity++;
                }
            }
            return cards;
        }
    }
}
