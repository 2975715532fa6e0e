/*
 * Maps numeric status codes and messages onto GuildErrorCode values and builds a base guild
 * response from them. GetGuildResponse calls GetGuildErrorCode and copies the raw code and message
 * into the response only when the result is Unknown.
 */
using System;
using Platform;

namespace Core.Common
{
	public class GuildErrorHelper
	{
		public GuildErrorHelper()
		{
		}

		public static GuildErrorCode GetGuildErrorCode(int a_statusCode, string a_statusMessage)
		{
            // Replacing null with an empty string lets the Contains checks for code 106 run
            // without throwing.
            if (a_statusMessage == null) a_statusMessage = string.Empty;

			GuildErrorCode result = GuildErrorCode.Unknown;
			switch (a_statusCode)
			{
				case 2500:
					result = GuildErrorCode.NameTaken;
					break;
				case 2501:
					result = GuildErrorCode.InvalidGuildName;
					break;
				case 2502:
					result = GuildErrorCode.InvalidGuildDescription;
					break;
				case 2503:
					result = GuildErrorCode.InvalidGuildMotD;
					break;
				case 2504:
					result = GuildErrorCode.UnknownBannerImage;
					break;
				case 2505:
					result = GuildErrorCode.NoNewMembers;
					break;
				case 2506:
					result = GuildErrorCode.CreateAlreadyInGuild;
					break;
				// These codes fall through with result still Unknown.
				case 2507:
				case 2509:
				case 2513:
				case 2515:
				case 2517:
				case 2518:
					break;
				case 2508:
					result = GuildErrorCode.GuildDisabled;
					break;
				case 2510:
				case 2511:
					result = GuildErrorCode.PlayerBanned;
					break;
				case 2512:
					result = GuildErrorCode.GuildFull;
					break;
				case 2514:
					result = GuildErrorCode.Griefing;
					break;
				case 2516:
					result = GuildErrorCode.OfficerRequired;
					break;
				case 2519:
					result = GuildErrorCode.AlreadyInGuild;
					break;
				// Codes matched by no case above are checked here, and anything unlisted, for
				// example 2520 or 500, stays Unknown.
				default:
					switch (a_statusCode)
					{
						case 104:
							result = GuildErrorCode.InvalidGuildName;
							break;
						case 106:
							// The checks run in order and are case-sensitive, so a message holding
							// both "name" and "description" gives NameTooLong, and a message
							// matching none of them leaves Unknown.
							if (a_statusMessage.Contains("name")) result = GuildErrorCode.NameTooLong;
							else if (a_statusMessage.Contains("description")) result = GuildErrorCode.DescriptionTooLong;
							else if (a_statusMessage.Contains("bannerImageKey")) result = GuildErrorCode.BannerImageKeyTooLong;
							else if (a_statusMessage.Contains("message")) result = GuildErrorCode.DescriptionTooLong;
							break;
						case 201:
							result = GuildErrorCode.InvalidDataSentToPELLETIX;
							break;
						case 202:
							result = GuildErrorCode.UnknownGuild;
							break;
						case 222:
							result = GuildErrorCode.SystemDisabled;
							break;
						case 1025:
							result = GuildErrorCode.ModerationSystemDown;
							break;
					}
					break;
			}

			return result;
		}

		public static GuildBaseResponse GetGuildResponse(int a_statusCode, string a_statusMessage)
		{
			GuildErrorCode code = GetGuildErrorCode(a_statusCode, a_statusMessage);

			GuildBaseResponse response = new GuildBaseResponse(code);
			if (code == GuildErrorCode.Unknown)
			{
				// The message passed here is the caller's original and may be null, because the
				// empty-string substitution happens only inside GetGuildErrorCode.
				response.SetStatus(a_statusCode, a_statusMessage);
			}

			return response;
		}
	}
}
