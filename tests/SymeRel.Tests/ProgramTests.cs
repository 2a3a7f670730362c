/*
 * Covers the program's shared settings and the bench's event sequences. Settings are written,
 * saved, reloaded by Program.Init and compared. An event sequence is built with start times as
 * running sums of durations, and the test checks which steps start at a given second. Because
 * Program.Config is shared, the settings test deletes its saved file at the end.
 */
using System;
using System.Linq;

using SharpLib;
using Xunit;

namespace SymeRel.Tests
{
    /// <summary>
    /// Настройки программы (общий Program.Config) и последовательности событий стенда.
    /// </summary>
    public class ProgramTests
    {
        [Fact]
        public void SettingsRoundTripKeepsValuesAndSequences()
        {
            // Init runs before editing. The second Init after SaveConfig reloads the settings, and
            // that reloaded state is what the checks read.
            Program.Init();
            Program.Config.Host = "127.0.0.1";
            Program.Config.Port = 14099;
            Program.Config.AmountOfGroups = 3;
            EventSeqModel events = new EventSeqModel { Name = "Тревоги", Repeat = true };
            events.Items.Add(new EventSeqItem { Start = TimeSpan.FromSeconds(10), Duration = TimeSpan.FromSeconds(10), EventTyp = MsrvEventTyp.SEC_SHLEIF_ALARM, EventData = 3 });
            Program.Config.BenchEventSeq.Add(events);
            ClientSeqModel client = new ClientSeqModel { ConnLogin = "operator", ConnPort = 5001 };
            client.Items.Add(new ClientSeqItem { Duration = TimeSpan.FromSeconds(30), EventTyp = MsrvEventTyp.SEC_MODE_ON, EventData = 2 });
            Program.Config.BenchClientSeq.Add(client);

            Program.SaveConfig();
            Program.Init();

            Assert.Equal("127.0.0.1", Program.Config.Host);
            Assert.Equal(14099, Program.Config.Port);
            Assert.Equal(3u, Program.Config.AmountOfGroups);
            // The test never sets Version, yet after reload it must be 1.0.
            Assert.Equal("1.0", Program.Config.Version);
            EventSeqItem item = Program.Config.BenchEventSeq.Single(x => x.Name == "Тревоги").Items.Single();
            Assert.Equal(TimeSpan.FromSeconds(10), item.Start);
            Assert.Equal(MsrvEventTyp.SEC_SHLEIF_ALARM, item.EventTyp);
            ClientSeqModel loaded = Program.Config.BenchClientSeq.Single(x => x.ConnLogin == "operator");
            Assert.Equal(5001, loaded.ConnPort);
            Assert.Equal(TimeSpan.FromSeconds(30), loaded.Items.Single().Duration);

            // Removes the saved settings file so it does not carry over into later runs.
            System.IO.File.Delete(System.IO.Path.Combine(Program.DirName, "Application.xml"));
        }

        /// <summary>
        /// Начала шагов - нарастающая сумма длительностей, как их считает WindowEventSeq.
        /// </summary>
        [Fact]
        public void EventSequenceGivesItemsOfEachSecond()
        {
            EventSeqModel model = new EventSeqModel();
            TimeSpan start = TimeSpan.Zero;
            // Durations 5, 0 and 3 give start times 5, 5 and 8, with a total of 8 seconds.
            foreach (int seconds in new[] { 5, 0, 3 })
            {
                start += TimeSpan.FromSeconds(seconds);
                model.Items.Add(new EventSeqItem { Duration = TimeSpan.FromSeconds(seconds), Start = start });
            }

            // Second 5 matches both the 5-second step and the zero-length step that starts there.
            // Second 8 matches the last step. Second 6 matches nothing, because no step starts at
            // 6.
            Assert.Equal(2, model.GetCurrentItem(5).Count);
            Assert.Single(model.GetCurrentItem(8));
            Assert.Empty(model.GetCurrentItem(6));
            Assert.Equal(TimeSpan.FromSeconds(8), model.TotalTime);
        }
    }
}
