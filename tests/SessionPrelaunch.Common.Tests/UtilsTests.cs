/*
 * Tests the Utils schedule helpers against the real clock. Now waits while the clock's second is
 * 55 or more, so each test builds its times and calls the helpers within the same minute the
 * helpers read. Member makes a user member from a time formatted as HH:mm, dropping seconds, which
 * is why results are compared as HH:mm strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace SessionPrelaunch.Common.Tests
{
    /// <summary>
    /// The schedule rules, which compare times of day with the clock's minute.
    /// </summary>
    public class UtilsTests
    {
        /// <summary>
        /// Now, far enough from the next minute that the rules see the same minute.
        /// </summary>
        private static DateTime Now()
        {
            // Polls every half second, so at most about ten times before the minute turns over.
            while (DateTime.Now.Second >= 55)
            {
                Thread.Sleep(500);
            }
            return DateTime.Now;
        }

        private static SessionPrelaunchMember Member(string name, DateTime time, bool alwaysPrelaunch = false)
        {
            return new SessionPrelaunchMember(name, MemberType.User, time.ToString("HH:mm"), alwaysPrelaunch);
        }

        /// <summary>
        /// Each row gives a time relative to now and a window in minutes. The time counts as near
        /// when its minutes ahead of now, counted forward round the day, stay within the window,
        /// except that zero minutes ahead never does. For example, a minute back is 1439 minutes
        /// ahead: inside 1439, outside 1438.
        /// </summary>
        [Theory]
        [InlineData(0, 1440, false)] // the same minute is never near
        [InlineData(5, 5, true)]
        [InlineData(6, 5, false)]
        [InlineData(-1, 1439, true)] // a minute ago is 23 h 59 away, across midnight
        [InlineData(-1, 1438, false)]
        public void IsNearBeginPrelaunchBeforeCountsMinutesAhead(int minutesFromNow, int beginPrelaunchBefore, bool expected)
        {
            Assert.Equal(expected, Utils.IsNearBeginPrelaunchBefore(Now().AddMinutes(minutesFromNow), beginPrelaunchBefore));
        }

        [Fact]
        public void NearestPrelaunchUsersShareTheNextTimeWithTheAlwaysPrelaunchUsers()
        {
            DateTime now = Now();
            var members = new List<SessionPrelaunchMember>
            {
                Member("later", now.AddMinutes(5)), Member("first", now.AddMinutes(2)),
                Member("second", now.AddMinutes(2)), Member("always", now.AddMinutes(-30), true)
            };

            var nearest = Utils.GetNearestPrelaunchBeforeUsers(members, out DateTime nearestPrelaunchBefore);

            // The nearest time ahead, two minutes on, is shared by two members, and they keep
            // their list order. The always-prelaunch member joins them although its time passed
            // half an hour ago. The five-minute member is left out.
            Assert.Equal(new[] { "first", "second", "always" }, nearest.Select(m => Utils.GetUserName(m.DomainName)));
            Assert.Equal(now.AddMinutes(2).ToString("HH:mm"), nearestPrelaunchBefore.ToString("HH:mm"));
        }

        [Fact]
        public void NearestPrelaunchUsersWrapToTheFirstTimeOfTheDayOnceAllHavePassed()
        {
            DateTime now = Now();
            var members = new List<SessionPrelaunchMember> { Member("now", now), Member("midnight", now.Date) };

            // With one member at the current minute and one at midnight, no time lies ahead today,
            // so the earliest time of the day, 00:00, is taken.
            var nearest = Utils.GetNearestPrelaunchBeforeUsers(members, out DateTime nearestPrelaunchBefore);

            Assert.Equal("00:00", nearestPrelaunchBefore.ToString("HH:mm"));
            // Members are matched by minutes of the day rather than by name, so a run during 00:00
            // expects the current-minute member as well.
            Assert.Equal(members.Where(m => m.PrelaunchTime.Hour * 60 + m.PrelaunchTime.Minute == 0), nearest);
        }

        [Fact]
        public void OnlyAlwaysPrelaunchUsersArePrelaunchedNow()
        {
            DateTime now = Now();
            var members = new List<SessionPrelaunchMember> { Member("always", now.AddHours(3), true) };

            // With only an always-prelaunch member, that member is returned and the reported time
            // is the current minute, not its own time three hours on.
            Assert.Equal(members, Utils.GetNearestPrelaunchBeforeUsers(members, out DateTime nearestPrelaunchBefore));
            Assert.Equal(now.ToString("HH:mm"), nearestPrelaunchBefore.ToString("HH:mm"));
        }

        [Theory]
        [InlineData(1, 0, 60)]
        [InlineData(-1, 86400 - 120, 86400 - 60)] // already passed today: until tomorrow
        public void TimeLeftBeforePrelaunchDateWrapsPastMidnight(int minutesFromNow, int fromSeconds, int toSeconds)
        {
            TimeSpan timeLeft = Utils.GetTimeLeftBeforePrelaunchDate(Now().AddMinutes(minutesFromNow));

            // For a minute ahead the answer lies above one second and up to a minute. For a minute
            // back it is the time until that minute tomorrow, between 23 h 58 min and 23 h 59 min.
            Assert.InRange(timeLeft.TotalSeconds, fromSeconds + 1, toSeconds);
        }
    }
}
