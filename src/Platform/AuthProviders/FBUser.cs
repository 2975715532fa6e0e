/*
 * Describes one Facebook profile. Json.NET fills the id and names from Graph API fields; the
 * friend flag and online state are set through setters, and the profile picture is fetched from
 * the Graph picture endpoint.
 */
using System;
using System.Collections.Generic;
using Facebook;
using Platform.Login;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Newtonsoft.Json;

namespace Platform.AuthProviders
{
  /// <summary>
  /// Opt-in serialization means only the three JsonProperty fields are read from JSON. The friend
  /// flag and state keep their defaults until set.
  /// </summary>
  [JsonObject(MemberSerialization.OptIn)]
  public class FBUser : SocialUser, IUserProfile
  {
    [JsonProperty("id")]
    private string m_id;
    [JsonProperty("first_name")]
    private string m_firstName;
    [JsonProperty("last_name")]
    private string m_lastName;
    private bool m_isFriend;
    private UserState m_state;

    public virtual string id
    {
      get
      {
        return this.m_id;
      }
    }

    public virtual Texture2D image
    {
      get
      {
        return this.CachedImage;
      }
    }

    public virtual bool isFriend
    {
      get
      {
        return this.m_isFriend;
      }
    }

    public virtual UserState state
    {
      get
      {
        return this.m_state;
      }
    }

    /// <summary>
    /// Returns the first name only; the last name is kept privately and only reset by Clear.
    /// </summary>
    public virtual string userName
    {
      get
      {
        return this.m_firstName;
      }
    }

    private string lastName
    {
      get
      {
        return this.m_lastName;
      }
      set
      {
        this.m_lastName = value;
      }
    }

    public void SetIsFriend(bool a_value)
    {
      this.m_isFriend = a_value;
    }

    public void SetState(UserState a_state)
    {
      this.m_state = a_state;
    }

    public void SetUserID(string a_id)
    {
      this.m_id = a_id;
    }

    public void SetUserName(string a_name)
    {
      this.m_firstName = a_name;
    }

    /// <summary>
    /// Resets the id to "0" and blanks both names, marking the user as not a friend and Offline.
    /// </summary>
    public override void Clear()
    {
      base.Clear();
      this.lastName = string.Empty;
      this.SetIsFriend(false);
      this.SetState(UserState.Offline);
      this.SetUserID("0");
      this.SetUserName(string.Empty);
    }

    /// <summary>
    /// The local user is addressed as "me", other users by their id. The Small size requests 64×64
    /// pixels, any other size 100×100. The callback gets null when the request reports an error.
    /// </summary>
    protected override void LoadImageFromAccount(SocialUser.ImageLoadParams a_params, Action<Texture2D> OnLoadedFromAccount)
    {
      string pictureOwnerID = !(this is ILocalUser) ? this.m_id : "me";
      int height = a_params.Size != SocialUser.ImageLoadParams.ImageSize.Small ? 100 : 64;
      int width = a_params.Size != SocialUser.ImageLoadParams.ImageSize.Small ? 100 : 64;
      FB.API(string.Format("{0}/picture?redirect=true&type=normal&height={1}&width={2}", pictureOwnerID, height, width), HttpMethod.GET, new FacebookDelegate((Action<FBResult>) (a_result =>
      {
        Texture2D picture = null;
        if (string.IsNullOrEmpty(a_result.Error))
          picture = a_result.Texture;
        OnLoadedFromAccount(picture);
      })), null);
    }
  }
}
