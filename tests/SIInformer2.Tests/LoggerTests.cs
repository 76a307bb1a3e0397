/*
 * Checks that MainFilteredLogger sorts messages by their bracketed prefix and counts errors.
 */
using NLog;
using SIInformer2.Utils;
using Xunit;

namespace SIInformer2.Tests
{
    public class LoggerTests
    {
        private static LogEventInfo Event(string message)
        {
            return new LogEventInfo(LogLevel.Info, "test", message);
        }

        [Fact]
        public void MessagesGoToTheirListsAndErrorsAreCounted()
        {
            var logger = new MainFilteredLogger();
            logger.Add(Event("[l1]Первое"));
            logger.Add(Event("[L1,EX]Ошибка"));
            logger.Add(Event("[l2]Добавление"));
            logger.Add(Event("Без параметров"));

            // The test expects the prefix stripped and the newest message first.
            Assert.Equal(new[] {"Ошибка", "Первое"}, new[] {logger.L1Messages[0].Message, logger.L1Messages[1].Message});
            Assert.Equal("Ошибка", logger.L1LastMessage);
            Assert.Equal(1, logger.L1ExceptionsCount);
            Assert.True(logger.L1Exceptions[0].IsError);
            Assert.Equal("Добавление", logger.L2Messages[0].Message);

            // Resetting clears the errors only; the L1 messages stay, and the count of two shows
            // the l2 and unprefixed messages never joined L1.
            logger.ResetL1Exceptions();
            Assert.Equal(0, logger.L1ExceptionsCount);
            Assert.Empty(logger.L1Exceptions);
            Assert.Equal(2, logger.L1Messages.Count);
        }
    }
}
