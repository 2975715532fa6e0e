using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform;
using Platform.Logging;
using System.Runtime.Serialization;

public class DailyReward
{
    /// <summary>
    /// local variable of Factory for client.
    /// Need to be static to prevent from serialized into json 
    /// </summary>
    private static Factory m_factory;

	/// <summary>
	/// required for instantiation from json.
	/// </summary>
	public DailyReward() { }

    /// <summary>
    /// TemplateId for reward.
    /// It could be DmrItem or player's item
    /// </summary>
    [JsonProperty("templateId")]
	public string TemplateId { get; set; }

    /// <summary>
    /// reward amount
    /// </summary>
    [JsonProperty("quantity")]
	public int Quantity { get; set; }

    /// <summary>
    /// Factory creator for the reward. Could be null if no creator found in Factory.
    /// Need to check null when use it.
    /// </summary>
    public Factory.ICreator Creator { get; set; }

    /// <summary>
    /// init static variables. Need to call before use
    /// </summary>
    public static void InitFactory()
    {
        //initialize factory for client.
        if (m_factory == null)
        {
            m_factory = Factory.CreateFactory("DailyRewardClient");
        }

    }

    //initialize Factory and get Creator
    public static DailyReward CreateRewardFromJson(JObject a_jsonObj)
    { 
        try
        {
            InitFactory();

            DailyReward reward = new DailyReward();
            //Populate with server's fields
            reward.TemplateId = a_jsonObj.Value<string>("templateId");
            // A missing or non-integer field throws, or yields the default, and any exception
            // turns into a null return below.
            reward.Quantity = a_jsonObj.Value<int>("quantity");

            // This uses the Factory's implicit bool conversion, unlike the explicit null check in
            // OnDeserializedFromJSON.
            if (m_factory)
            {
                // Creator stays null when no creator matches TemplateId, so callers must check it.
                reward.Creator = m_factory.GetCreator<Factory.ICreator>(reward.TemplateId);
            }
            return reward;
        }
        catch (Exception e)
        {
            Logger.LogError("DailyRewardClient", "CreateRewardFromJson failed! - " + e.Message);
        }

        // This is reached only after an exception. Callers get null rather than a partial reward.
        return null;
    }

    /// <summary>
    /// Json.NET calls this after populating the fields, so TemplateId is already set when the
    /// creator is looked up.
    /// </summary>
    [OnDeserialized]
    private void OnDeserializedFromJSON(StreamingContext a_context)
    {
        InitFactory();
        
        if (m_factory != null)
        {
            Creator = m_factory.GetCreator<Factory.ICreator>(TemplateId);
        }
    }

}
