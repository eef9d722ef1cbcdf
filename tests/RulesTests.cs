/*
 * Checks two rules: the CSV reader keeps commas, doubled quotes and newlines that sit inside
 * quotes, and the input locker locks any input outside its allowed set.
 */
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using Xunit;

namespace Lannodex.Tests
{
    public class RulesTests
    {
        [Fact]
        public void CsvReaderKeepsQuotedSeparatorsAndDoubledQuotes()
        {
            var rows = new List<List<string>>();
            // The header line counts as a row too, which gives 3 rows. Inside quotes, "" becomes
            // one quote and a bare \n stays in the field.
            fgCSVReader.LoadFromString("id,English\r\nHELLO,\"Hi, \"\"you\"\"\"\r\nBYE,\"two\nlines\"\r\n", (i, line) => rows.Add(new List<string>(line)));
            Assert.Equal(3, rows.Count);
            Assert.Equal(new[] { "HELLO", "Hi, \"you\"" }, rows[1]);
            Assert.Equal(new[] { "BYE", "two\nlines" }, rows[2]);
        }

        [Fact]
        public void InputLockerLocksOnlyWhatIsNotAllowed()
        {
            // InputLocker state lives on the type itself, so it is reset before the test and again
            // after it. Otherwise other tests would start with inputs locked.
            InputLocker.Reset();
            Assert.True(InputLocker.AllInputAllowed);
            InputLocker.allowedInputs = InputLocker.Inputs.PAUSE;
            Assert.True(InputLocker.IsLocked(InputLocker.Inputs.SHOOT));
            Assert.False(InputLocker.IsLocked(InputLocker.Inputs.PAUSE));
            Assert.False(InputLocker.AllInputAllowed);
            InputLocker.Reset();
        }
    }
}
