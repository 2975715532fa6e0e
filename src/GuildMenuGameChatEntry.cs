/*
 * Game-event chat entry that, after the base refresh, loads the local guild's banner image as its
 * icon, skipping this when there is no guild info.
 */
using Core.Common;
using UnityEngine;

public class GuildMenuGameChatEntry : GuildMenuChatEntry
{
    public override void RefreshView(Platform.Chat.Message a_data)
    {
        base.RefreshView(a_data);
        if (EverGuildManager.Instance().LocalGuildInfo != null)
        {
            EverGuildManager.Instance().LoadBannerImage(EverGuildManager.Instance().LocalGuildInfo.BannerImageUrl, OnImageLoaded);
        }
    }

    protected void OnImageLoaded(Texture2D a_texture)
    {
        SetIcon(a_texture);
    }
}
