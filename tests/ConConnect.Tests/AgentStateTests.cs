/*
 * Checks that AgentState looks up status text, giving empty text for an unlisted state, and that
 * OFFLINE yields no icon URI.
 */
using ConConnect.Services;
using NLog;
using Xunit;

namespace ConConnect.Tests
{
    public class AgentStateTests
    {
        [Theory]
        [InlineData(AgentState.ON_CALL, "On Call")]
        [InlineData(1003, "On a Break")]
        [InlineData(999, "")]
        public void StatusTextComesFromUIStrings(long state, string expected)
        {
            // The null logger discards anything the lookup logs.
            Assert.Equal(expected, AgentState.GetAgentStatusText(state, LogManager.CreateNullLogger()));
        }

        [Fact]
        public void AStateWithoutATrayIconGivesNoIconUri()
        {
            Assert.Null(AgentState.SetIconForAgentStatus(AgentState.OFFLINE));
        }
    }
}
