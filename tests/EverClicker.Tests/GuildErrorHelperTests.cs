/*
 * Checks how GuildErrorHelper maps a server status and message to a GuildErrorCode, and that a
 * response built from them keeps the raw status and message only when no code matches.
 */
using Core.Common;
using Xunit;

namespace EverClicker.Tests
{
    public class GuildErrorHelperTests
    {
        [Fact]
        public void ServerStatusAndMessageMapToGuildErrorCodes()
        {
            Assert.Equal(GuildErrorCode.NameTaken, GuildErrorHelper.GetGuildErrorCode(2500, "taken"));
            Assert.Equal(GuildErrorCode.PlayerBanned, GuildErrorHelper.GetGuildErrorCode(2511, null));
            // Status 106 alone does not settle the code: the message picks DescriptionTooLong or
            // NameTooLong, and a null message leaves it Unknown.
            Assert.Equal(GuildErrorCode.DescriptionTooLong, GuildErrorHelper.GetGuildErrorCode(106, "description is too long"));
            Assert.Equal(GuildErrorCode.NameTooLong, GuildErrorHelper.GetGuildErrorCode(106, "name and description too long"));
            Assert.Equal(GuildErrorCode.Unknown, GuildErrorHelper.GetGuildErrorCode(106, null));
            Assert.Equal(GuildErrorCode.Unknown, GuildErrorHelper.GetGuildErrorCode(2507, "reserved"));
        }

        [Fact]
        public void ResponseKeepsTheRawStatusOnlyWhenTheCodeIsUnknown()
        {
            GuildBaseResponse known = GuildErrorHelper.GetGuildResponse(2512, "full");
            Assert.Equal(GuildErrorCode.GuildFull, known.ErrorCode);
            // A matched code leaves StatusCode at 0, so ToString prints the code alone.
            Assert.Equal(0, known.StatusCode);
            Assert.Equal("GuildErrorCode: GuildFull", known.ToString());

            GuildBaseResponse unknown = GuildErrorHelper.GetGuildResponse(9999, "odd");
            Assert.Equal(GuildErrorCode.Unknown, unknown.ErrorCode);
            Assert.Equal("GuildErrorCode: Unknown, StatusCode: 9999, StatusMessage: odd", unknown.ToString());
        }
    }
}
