using System.Collections.Generic;
using Platform.Login;

/// <summary>
/// The friend manager as CoreManagers hands it out: judges and takes in gifts sent by friends.
/// </summary>
public interface IFriendManager
{
	bool IsGiftValid(SocialGift a_gift);

	void NotifyGiftsReceived(string a_title, string a_body, IEnumerable<SocialGift> a_gifts);
}
