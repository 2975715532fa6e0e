/*
 * Models mailbox messages and mission data. A `Message` is built from a server JSON object by
 * `CreateMessageFromJson`, which returns null on any failure. It is written back either as content
 * only (`GetJSONForSend`) or as content plus metadata (`GetFullJSON`), and both start from
 * `GetJSONBasic`. Push-notification templates are read once from the "MailboxContent" text
 * resource into a static cache that `GetContentCopy` serves, and a `Message` turns its attached
 * template into a message ID and a JSON replacement map. The mission types nest arcs, missions,
 * goals and dialogs as inspector-editable data, with `OnPreSave` renumbering IDs so that
 * `FindMission`/`FindGoal` and the ID-keyed `MissionProgress`/`GoalProgress` runtime records can
 * match them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using ServerShared;

namespace Platform.Mailbox
{
	public class Message
	{
		public const string AUTOMATIC_CATEGORY = "automatic";

		
		public string Category
		{
			get; set;
		}
		
		public bool Unread
		{
			get; set;
		}
		
		public bool HighPriority
		{
			get; set;
		}
		
		/// <summary>
		/// Holds a DeletionMode value as a plain int, so 0, 1 and 2 follow the enum's declaration
		/// order; IsClientOnly is true only for 2, DELETE_BY_CLIENT_REQUIRED.
		/// </summary>
		public int DeleteMode
		{
			get; set;
		}
		
		/// <summary>
		/// Kept as the raw string from "createTime" and written back unchanged; nothing here parses
		/// it.
		/// </summary>
		public string CreateTime
		{
			get; set;
		}
		
		public ulong ExpirationTime
		{
			get; set;
		}
		
		public int DaysUntilExpiration
		{
			get; set;
		}
		
		public string Key
		{
			get; set;
		}
		
		public string Sender
		{
			get; set;
		}
		
		public string Subject
		{
			get; set;
		}
		
		public string Body
		{
			get; set;
		}

		public string Icon
		{
			get; set;
		}		

		public List<Attachment> Attachments
		{
			get; set;
		}
		
		/// <summary>
		/// Arbitrary JSON passed through as-is from the "extra" field into GetFullJSON.
		/// </summary>
		public JObject Extra
		{
			get; set;
		}
		
		/// <summary>
		/// CreateMessageFromJson never sets this, so parsed messages have no push content until a
		/// caller assigns one; both push-notification getters check for null first.
		/// </summary>
		public PNContent PushNotificationContent
		{
			get; set;
		}

		public bool IsClientOnly()
		{
			return (DeleteMode == (int)DeletionMode.DELETE_BY_CLIENT_REQUIRED);
		}
		
		/// <summary>
		/// Builds the content part both serializers share. Sender, subject and body are always
		/// present, and a null value is written as JSON null. Icon and the "action" object made
		/// from the attachments are added only when they are non-null.
		/// </summary>
		private JObject GetJSONBasic()
		{
			JObject contentRoot = new JObject();
			contentRoot.Add( new JProperty("sender", Sender) );
			contentRoot.Add( new JProperty("subject", Subject) );
			contentRoot.Add( new JProperty("body", Body) );

			if(Icon != null) 
			{
				contentRoot.Add( new JProperty( "icon", Icon ) );
			}
			
			if(Attachments != null)
			{
				JObject actionJSON = Attachment.GetJSONForSend(Attachments);
				contentRoot.Add( new JProperty( "action", actionJSON ) );
			}
			return contentRoot;
		}
		
		/// <summary>
		/// Carries only the content fields, without category, unread flag, priority, times or key.
		/// </summary>
		public string GetJSONForSend()
		{
			JObject contentRoot = GetJSONBasic();
			return contentRoot.ToString();
		}

		/// <summary>
		/// Joins the template root, the app ID from the Client singleton and the template's content
		/// name. For example, app ID "abc" and content name "Reward" give "/Mobile Client
		/// PN/abc/Reward". Without push content the result is an empty string, not null.
		/// </summary>
		public string GetPushNotificationMessageID()
		{
			string mesgToSend = string.Empty;
			if(PushNotificationContent != null)
			{
				mesgToSend = PNContent.CONTENT_ROOT + Client.Instance().GetAppID() + "/" +  PushNotificationContent.m_contentName;
			}
			return mesgToSend;
		}

		/// <summary>
		/// Writes each replacement as a JSON property whose key is TOKEN_PREFIX plus the token.
		/// Tokens {player, gift} holding "Ann" and "Gold" give {"player":"Ann","gift":"Gold"}.
		/// Without push content this returns null, unlike GetPushNotificationMessageID. Tokens
		/// loaded by LoadContent start with empty values until a caller fills them in.
		/// </summary>
		public string GetPushNotificationReplacements()
		{
			if(PushNotificationContent != null)
			{
				JObject contentRoot = new JObject();
				foreach (KeyValuePair<string, string> keyValue in PushNotificationContent.m_contentReplacements)
				{
					contentRoot.Add (new JProperty(PNContent.TOKEN_PREFIX + keyValue.Key, keyValue.Value));
				}
				return contentRoot.ToString();
			}
			return null;
		}

		/// <summary>
		/// Adds the metadata to the basic content using the same key names CreateMessageFromJson
		/// reads. The unread flag is written with ToJavaBool to match TryParseJavaBool on input,
		/// and priority becomes "high" or "low".
		/// </summary>
		public string GetFullJSON()
		{
			JObject contentRoot = GetJSONBasic();
			contentRoot.Add( new JProperty( "category", Category ) );
			contentRoot.Add( new JProperty( "unread", Unread.ToJavaBool() ) );
			contentRoot.Add( new JProperty( "priority", HighPriority ? "high" : "low" ) );
			contentRoot.Add( new JProperty( "deleteMode", DeleteMode));
			contentRoot.Add( new JProperty( "createTime", CreateTime));
			contentRoot.Add( new JProperty( "expirationTime", ExpirationTime));
			contentRoot.Add( new JProperty( "daysUntilExpiration", DaysUntilExpiration));
			contentRoot.Add( new JProperty( "messageKey", Key));
			contentRoot.Add( new JProperty( "extra", Extra ) );
			return contentRoot.ToString();
		}

		
		/// <summary>
		/// Any exception thrown while reading fields is logged and turned into a null return, so
		/// callers must check for null. One such failure is a "deleteMode" or "expirationTime"
		/// value that cannot convert to int or ulong.
		/// </summary>
		public static Message CreateMessageFromJson(JObject a_response)
		{
			try
			{
				Message mesg = new Message();

				// Details about the if the message is automatic, unreads, priority, etc..
				mesg.Category = a_response.Value<string>("category");
				string unread = a_response.Value<string>("unread");
				mesg.Unread = unread.TryParseJavaBool();
				// Only the exact string "high" sets high priority; "low", any other value or a
				// missing field all give false.
				mesg.HighPriority = a_response.Value<string>("priority") == "high";
				mesg.DeleteMode = a_response.Value<int>("deleteMode");
				mesg.CreateTime = a_response.Value<string>("createTime");
				mesg.ExpirationTime = a_response.Value<ulong>("expirationTime");
				mesg.DaysUntilExpiration = a_response.Value<int>("daysUntilExpiration");
				mesg.Key = a_response.Value<string>("messageKey");

				// The actual message details.

				mesg.Sender = a_response.Value<string>("sender");
				mesg.Subject = a_response.Value<string>("subject");
				mesg.Body = a_response.Value<string>("body");
				mesg.Icon = a_response.Value<string>("icon");
				// Attachments are parsed from the whole response object rather than from one named
				// field.
				mesg.Attachments = Attachment.CreateAttachmentListFromJson(a_response);
				mesg.Extra = a_response.Value<JObject>("extra");
				return mesg;
			}
			catch(System.Exception theExpt)
			{
				Platform.Logging.Logger.LogError("Mailbox", "CreateMessageFromJson failed! - " + theExpt.Message);
			}

			return null;
		}

		/// <summary>
		/// DeleteMode stores these as ints, so their order defines the stored numbers.
		/// </summary>
		public enum DeletionMode
		{
			CLIENT_IGNORED_ALL,
			CLIENT_IGNORED_NONE,
			DELETE_BY_CLIENT_REQUIRED
		}

		/// <summary>
		/// A push-notification template: a lookup name, a content name used in the message ID, a
		/// title, a body and a set of replacement tokens. All templates live in one static cache
		/// keyed by name.
		/// </summary>
		public class PNContent
		{
			public static readonly string CONTENT_ROOT = "/Mobile Client PN/";
			public static readonly string TOKEN_PREFIX = string.Empty;

			/// <summary>
			/// Stays null until the first GetContentCopy or an explicit LoadContent call; each
			/// LoadContent call replaces the whole cache.
			/// </summary>
			private static Dictionary<string, PNContent> sm_content = null;

			public string m_name;
			public string m_contentName;
			public string m_contentTitle;
			public string m_contentBody;
			public Dictionary<string, string> m_contentReplacements;

			private PNContent(string a_name, string a_contentName, string a_contentTitle, string a_contentBody, Dictionary<string, string> a_contentReplacements)
			{
				m_name = a_name;
				m_contentName = a_contentName;
				m_contentTitle = a_contentTitle;
				m_contentBody = a_contentBody;
				m_contentReplacements = a_contentReplacements;
			}

			/// <summary>
			/// Copies the field references. The replacement dictionary is the same instance as the
			/// cached template's, so values written into a copy's replacements are seen by the
			/// cache and by later copies of that template.
			/// </summary>
			private PNContent(PNContent a_toCopy)
			{
				m_name = a_toCopy.m_name;
				m_contentName = a_toCopy.m_contentName;
				m_contentTitle = a_toCopy.m_contentTitle;
				m_contentBody = a_toCopy.m_contentBody;
				m_contentReplacements = a_toCopy.m_contentReplacements;
			}

			/// <summary>
			/// Loads the cache on first use. An unknown name returns null, and a known one returns
			/// a new PNContent instead of the cached object.
			/// </summary>
			public static PNContent GetContentCopy(string a_name)
			{
				if( sm_content == null )
				{
					LoadContent();
				}

				PNContent content = null;
				if( sm_content.TryGetValue(a_name, out content) )
				{
					return new PNContent(content);
				}

				return null;
			}

			/// <summary>
			/// Reads the "MailboxContent" text asset line by line. If the asset is missing the
			/// cache stays empty, and every lookup then returns null.
			/// </summary>
			public static void LoadContent()
			{
				sm_content = new Dictionary<string, PNContent>();

				Stream thestream = null;
				TextAsset textAsset = Resources.Load<TextAsset>("MailboxContent");
				if (textAsset != null)
				{
					thestream = new MemoryStream(textAsset.bytes);
				}
				
				if(thestream != null)
				{
					StreamReader sr = new StreamReader(thestream);
					while (sr.EndOfStream == false)
					{
						string theLine = sr.ReadLine();
						// Each line is colon-separated: name, content name, title, body, then any
						// number of token names. For example, "Gift:GiftPN:Title:Body:player"
						// yields name "Gift", content name "GiftPN" and one token "player". A
						// colon inside the title or body would shift every later field.
						string[] jsonData = theLine.Split(':');
						if(jsonData.Length < 4) //it's empty
						{
							continue;
						}

						Dictionary<string, string> values = new Dictionary<string, string>();
						// Every field from index 4 on becomes a token with an empty value. The
						// same token twice on one line makes Add throw, which stops the load with
						// the cache only partly filled.
						for( int i = 4; i < jsonData.Length; i++ )
						{
							values.Add( jsonData[i], string.Empty );
						}

						// When two lines share a name, the first one is kept and later ones are
						// ignored.
						if( !sm_content.ContainsKey(jsonData[0]) )
						{
							sm_content.Add( jsonData[0], new PNContent(jsonData[0], jsonData[1], jsonData[2], jsonData[3], values) );
						}
					}
					
					sr.Close();
					thestream.Close();
				}
			}
		}
	}
}

namespace Platform.MissionSystem
{
	/// <summary>
	/// Inspector data for one dialog choice. Only the resource ID can be changed from code; the
	/// label, count and results are read-only outside the serialized fields.
	/// </summary>
	[Serializable]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public class DialogButton
	{
		[SerializeField]
		private LocalizationText m_ButtonLabel = new LocalizationText("QuestButton", "Label");
		[Tooltip("ID of the resource to consume when this button is selected.")]
		[SerializeField]
		private string m_sResourceID;
		[Tooltip("Quantity of resources to consume when this button is selected.")]
		[SerializeField]
		private int m_nResourceCount = 1;
		[SerializeField]
		private ResultList m_Results = new ResultList();
		
		public LocalizationText buttonLabel
		{
			get
			{
				return m_ButtonLabel;
			}
		}
		public string resourceID
		{
			get
			{
				return m_sResourceID;
			}
			set
			{
				m_sResourceID = value;
			}
		}
		public int resourceCount
		{
			get
			{
				return m_nResourceCount;
			}
		}
		public ResultList results
		{
			get
			{
				return m_Results;
			}
		}
	}
	
	/// <summary>
	/// Inspector data for one dialog screen: a portrait, localized text and the buttons offered.
	/// </summary>
	[Serializable]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public class Dialog
	{
		[SerializeField]
		private Texture2D m_Portrait;
		[SerializeField]
		private LocalizationText m_DisplayText = new LocalizationText("QuestDialog", "DisplayText");
		[SerializeField]
		private DialogButton[] m_Buttons;
		
		public Texture2D portrait
		{
			get
			{
				return m_Portrait;
			}
		}
		public LocalizationText displayText
		{
			get
			{
				return m_DisplayText;
			}
		}
		public DialogButton[] buttons
		{
			get
			{
				return m_Buttons;
			}
		}
	}
	
	/// <summary>
	/// Groups dialogs under an event name together with requirements; nothing in this class
	/// evaluates either.
	/// </summary>
	[Serializable]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public class DialogSet
	{
		[SerializeField]
		private string m_DialogEvent;
		[SerializeField]
		private Dialog[] m_Dialog;
		[SerializeField]
		private RequirementList m_Requirements = new RequirementList();
		
		public string dialogEvent
		{
			get
			{
				return m_DialogEvent;
			}
		}
		public RequirementList requirements
		{
			get
			{
				return m_Requirements;
			}
		}
		public Dialog[] dialog
		{
			get
			{
				return m_Dialog;
			}
		}
	}
	
	// InGame Description of goal for UI widgets
	[Serializable]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public class Goal
	{		
		/// <summary>
		/// The value -1 marks the goal as unnumbered. Mission.OnPreSave replaces any ID of zero or
		/// below with a positive one, and the field is hidden from the inspector so that it is only
		/// set that way or through goalID.
		/// </summary>
		[HideInInspector]
		[SerializeField]
		private int m_nGoalID = -1;
		[SerializeField]
		private LocalizationText m_GoalDesc = new LocalizationText("Goal", "Desc");
		[SerializeField]
		private Texture2D m_Icon;
		[SerializeField]
		private string m_sEventID;
		[SerializeField]
		private int m_nEventCount;
		[SerializeField]
		private RequirementList m_Requirements = new RequirementList();

		public int goalID
		{
			get
			{
				return m_nGoalID;
			}
			set
			{
				m_nGoalID = value;
			}
		}
		public Texture2D icon
		{
			get
			{
				return m_Icon;
			}
		}
		public LocalizationText goalDesc
		{
			get
			{
				return m_GoalDesc;
			}
		}
		public RequirementList requirements
		{
			get
			{
				return m_Requirements;
			}
		}
		public string eventID
		{
			get
			{
				return m_sEventID;
			}
			set
			{
				m_sEventID = value;
			}
		}
		public int eventCount
		{
			get
			{
				return m_nEventCount;
			}
		}
	}
	
	// InGame Description of a mission and goals for UI Widgets
	[Serializable]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public class Mission
	{
		/// <summary>
		/// Starts at -1, meaning unassigned; MissionArc.OnPreSave gives it a positive ID unique
		/// within its arc.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected int m_nMissionID = -1;
		[SerializeField]
		protected LocalizationText m_DisplayName = new LocalizationText("Mission", "Name");
		[SerializeField]
		protected LocalizationText m_Description = new LocalizationText("Mission", "Desc");
		[SerializeField]
		protected GameObject m_Icon;
		[SerializeField]
		protected DialogSet[] m_DialogSets;
		[SerializeField]
		protected RequirementList m_Requirements = new RequirementList();
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public bool m_restoreable = true;
		[SerializeField]
		protected Goal[] m_Goals;
		[SerializeField]
		protected ResultList m_Results = new ResultList();

		public int missionID
		{
			get
			{
				return m_nMissionID;
			}
			set
			{
				m_nMissionID = value;
			}
		}
		public LocalizationText displayName
		{
			get
			{
				return m_DisplayName;
			}
		}
		public LocalizationText description
		{
			get
			{
				return m_Description;
			}
		}
		/// <summary>
		/// The icon is stored as a GameObject, and the sprite is taken from its UI Image component.
		/// The result is null when there is no object or it has no Image.
		/// </summary>
		public Sprite icon
		{
			get
			{
				if(m_Icon == null)
					return null;
				
				UnityEngine.UI.Image img = m_Icon.GetComponent<UnityEngine.UI.Image>();
				return img == null ? null : img.sprite;
			}
		}
		public DialogSet[] dialogSets
		{
			get
			{
				return m_DialogSets;
			}
		}
		public RequirementList requirements
		{
			get
			{
				return m_Requirements;
			}
		}
		public Goal[] goals
		{
			get
			{
				return m_Goals;
			}
		}
		public ResultList results
		{
			get
			{
				return m_Results;
			}
		}
		
		/// <summary>
		/// A linear search that returns the first goal with the ID, or null when there are no goals
		/// or none match. After OnPreSave the IDs are distinct, so the first match is the only
		/// match.
		/// </summary>
		public Goal FindGoal(int a_nGoalID)
		{
			if(m_Goals != null)
			{
				foreach(Goal goal in m_Goals)
				{
					if(goal.goalID == a_nGoalID)
					{
						return goal;
					}
				}
			}
			
			return null;
		}

		/// <summary>
		/// Gives every goal a distinct positive ID while keeping existing positive IDs where it
		/// can. nNextGoalID stays above every ID seen or handed out so far. Tracing [0, 3, 3, -1]:
		/// the first goal gets 1 (next 2); the second keeps 3 (next 4) and moves the third to 4
		/// (next 5); the third, now 4, keeps it; the last gets 5, giving [1, 3, 4, 5].
		/// </summary>
		protected void OnPreSave()
		{
			// Assign goal ids to goals lacking them
			if(m_Goals != null)
			{
				int nNextGoalID = 1;
				foreach(Goal goal in m_Goals)
				{
					if(goal.goalID > 0)
					{
						nNextGoalID = System.Math.Max(goal.goalID +1, nNextGoalID);
						// Any other goal holding this ID, earlier or later in the array, is given
						// the next ID straight away, so the goal being checked keeps its ID.
						foreach(Goal otherGoal in m_Goals)
						{
							if(otherGoal != goal && otherGoal.goalID == goal.goalID)
							{
								otherGoal.goalID = nNextGoalID++;
							}
						}
					}
					else
					{
						goal.goalID = nNextGoalID++;
					}
				}
			}		
		}
	}
	
	// InGame Description of mission arcs for UI widgets
	[Serializable]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public class MissionArc
	{
		/// <summary>
		/// A plain public field that nothing in this class assigns or checks.
		/// </summary>
		public int ArcID;
		[SerializeField]
		protected ArcType m_eArcType;
		[SerializeField]
		protected LocalizationText m_DisplayName = new LocalizationText("MissionArc", "Name");
		[SerializeField]
		protected LocalizationText m_Description = new LocalizationText("MissionArc", "Desc");
		[SerializeField]
		protected GameObject m_Icon;
		[SerializeField]
		protected RequirementList m_Requirements = new RequirementList();
		[SerializeField]
		protected Mission[] m_Missions;
		[SerializeField]
		protected ResultList m_Results = new ResultList();
		[SerializeField]
		protected RepeatType m_eRepeatType;
		[SerializeField]
		[Tooltip("Time limit in minutes, 0 for no limit.")]
		private int m_nTimeLimit;
		
		public ArcType arcType
		{
			get
			{
				return m_eArcType;
			}
			set
			{
				m_eArcType = value;
			}
		}
		public LocalizationText displayName
		{
			get
			{
				return m_DisplayName;
			}
			set
			{
				m_DisplayName = value;
			}
		}
		public LocalizationText description
		{
			get
			{
				return m_Description;
			}
			set
			{
				m_Description = value;
			}
		}
		public Sprite icon
		{
			get
			{
				if(m_Icon == null)
					return null;
				
				UnityEngine.UI.Image img = m_Icon.GetComponent<UnityEngine.UI.Image>();
				return img == null ? null : img.sprite;
			}
		}
		public RequirementList requirements
		{
			get
			{
				return m_Requirements;
			}
			set
			{
				m_Requirements = value;
			}
		}
		public Mission[] missions
		{
			get
			{
				return m_Missions;
			}
			set
			{
				m_Missions = value;
			}
		}
		public ResultList results
		{
			get
			{
				return m_Results;
			}
			set
			{
				m_Results = value;
			}
		}
		public RepeatType repeatType
		{
			get
			{
				return m_eRepeatType;
			}
			set
			{
				m_eRepeatType = value;
			}
		}
		public int timeLimit
		{
			get
			{
				return m_nTimeLimit;
			}
			set
			{
				m_nTimeLimit = value;
			}
		}
		
		/// <summary>
		/// A linear search that returns the first mission with the ID, or null when the array is
		/// null or nothing matches.
		/// </summary>
		public Mission FindMission(int a_nMissionID)
		{
			if(m_Missions != null)
			{
				foreach(Mission mission in m_Missions)
				{
					if(mission.missionID == a_nMissionID)
					{
						return mission;
					}
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Uses the same renumbering as Mission.OnPreSave. For example, [2, 0, 2] becomes [2, 3,
		/// 4]. The first mission keeps 2 (next 3) and at once moves the third to 3 (next 4). The
		/// second then gets 4, and the third keeps 3.
		/// </summary>
		protected virtual void OnPreSave()
		{
			// Assign mission ids to missions lacking them
			if(m_Missions != null)
			{
				int nNextMissionID = 1;
				foreach(Mission mission in m_Missions)
				{
					if(mission.missionID > 0)
					{
						nNextMissionID = System.Math.Max((mission.missionID + 1), nNextMissionID);
						// Any other mission holding this ID, earlier or later in the array, is
						// given the next ID straight away, so the mission being checked keeps it.
						foreach(Mission otherMission in m_Missions)
						{
							if(otherMission != mission && otherMission.missionID == mission.missionID)
							{
								otherMission.missionID = nNextMissionID++;
							}
						}
					}
					else
					{
						mission.missionID = nNextMissionID++;
					}
				}
			}
		}
	}
	
	[Serializable]
	public class MissionArcAsset : SerializedAsset<MissionArc> { }
	
	[Serializable]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public class MissionArcList
	{
		[SerializeField]
		private List<MissionArcAsset> m_MissionArcs = new List<MissionArcAsset>();
		
		public List<MissionArcAsset> missionArcs
		{
			get
			{
				return m_MissionArcs;
			}
		}
		
		/// <summary>
		/// Keeps the arcs whose asset resolves to a MissionArc and whose requirements pass for the
		/// participant, then picks one of them. The int overload of Random.Range excludes its upper
		/// bound, so with three candidates it returns 0, 1 or 2 with equal chance. The instance
		/// wraps the chosen asset, not the arc. The result is null when no arc qualifies.
		/// </summary>
		public MissionInstance PickRandomArc(EventParticipant a_pParticipant)
		{
			List<MissionArcAsset> vList = new List<MissionArcAsset>();
			foreach(MissionArcAsset pMissionArcAsset in m_MissionArcs)
			{
				MissionArc pMissionArc = pMissionArcAsset.GetAsset<MissionArc>();
				if(pMissionArc == null)
				{
					continue;
				}
				else if(pMissionArc.requirements.TestRequirement(a_pParticipant))
				{
					vList.Add(pMissionArcAsset);
				}
			}
			
			if(vList.Count == 0)
			{
				return null;
			}
			else return new MissionInstance(vList[UnityEngine.Random.Range(0, vList.Count)]);
		}
	}
	
	[Serializable]
	public class MissionArcListAsset : SerializedAsset<MissionArcList> { }
	
	// Container for all missions in a save file
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public class MissionContainer : MonoBehaviour
	{
		/// <summary>
		/// A private field without SerializeField, so Unity's own serializer does not store this
		/// list.
		/// </summary>
		private List<MissionInstance> m_Missions = new List<MissionInstance>();

		public List<MissionInstance> missions
		{
			get
			{
				return m_Missions;
			}
		}
		
		/// <summary>
		/// Passes the event to each mission instance in list order. Adding or removing instances
		/// during this loop makes the foreach throw InvalidOperationException.
		/// </summary>
		public void ProcessEvent(IMissionEvent a_pEvent, EventParticipant a_pParticipant)
		{
			foreach(MissionInstance mission in m_Missions)
			{
				mission.ProcessEvent(a_pEvent, a_pParticipant);
			}
		}
	}
	
	/// <summary>
	/// This and the three event classes below it differ only in the name GetEventName returns.
	/// </summary>
	public class MissionStart : IMissionEvent {
		public string GetEventName()
		{
			return "MissionStart";
		}
	}
	
	public class MissionCompleted : IMissionEvent {
		public string GetEventName()
		{
			return "MissionCompleted";
		}
	}
	
	public class MissionIncomplete : IMissionEvent {
		public string GetEventName()
		{
			return "MissionIncomplete";
		}
	}
	
	public class MissionFinished : IMissionEvent {
		public string GetEventName()
		{
			return "MissionFinished";
		}
	}
	
	
	/// <summary>
	/// Runtime state for one goal, linked to its Goal by goalID. The direct goal reference is
	/// flagged PF_NONE rather than PF_SAVE, and it stays null unless set through the constructor or
	/// the goal setter.
	/// </summary>
	[Serializable]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public class GoalProgress
	{
		[SerializeField]
		private int m_nGoalID;
		[SerializeField]
		private int m_nEventCount;
		[SerializeField]
		private bool m_bCompleted = false;
		[SerializeField]
		private bool m_bUpdated = false;
		[SerializeField]
		[PropertyFlags(PropertyFlags.PF_NONE)]
		private Goal m_pGoal;
		
		/// <summary>
		/// Leaves the ID at 0 and the goal reference null for a serializer or caller to fill in.
		/// </summary>
		public GoalProgress()
		{
			
		}
		
		public GoalProgress(Goal a_pGoal)
		{
			m_nGoalID = a_pGoal.goalID;
			m_pGoal = a_pGoal;
		}
		public delegate void OnGoalProgress(GoalProgress a_pProgress);
		/// <summary>
		/// A static event, so every handler receives changes from all GoalProgress objects. A
		/// handler stays referenced until it is removed.
		/// </summary>
		public static event OnGoalProgress sm_OnGoalProgress;
		public int goalID
		{
			get
			{
				return m_nGoalID;
			}
		}
		public int eventCount
		{
			get
			{
				return m_nEventCount;
			}
			// Only a real change counts: the value is stored, updated is set, and then handlers
			// are called, so they already see the new count. Setting the same value does nothing,
			// and updated stays true until a caller clears it.
			set
			{
				if(m_nEventCount != value)
				{
					m_nEventCount = value;
					m_bUpdated = true;
					
					// Dispatch progress event
					if(sm_OnGoalProgress != null)
					{
						sm_OnGoalProgress(this);
					}
				}
			}
		}
		public bool completed
		{
			get
			{
				return m_bCompleted;
			}
			set
			{
				m_bCompleted = value;
			}
		}
		public bool updated
		{
			get
			{
				return m_bUpdated;
			}
			set
			{
				m_bUpdated = value;
			}
		}
		public Goal goal
		{
			get
			{
				return m_pGoal;
			}
			set
			{
				m_pGoal = value;
			}
		}
	}
	
	/// <summary>
	/// Carries one GoalProgress as EventData; both constructors allow the progress to be set now or
	/// later through the property.
	/// </summary>
	public class GoalProgressData : EventData
	{
		private GoalProgress m_pProgress;
		
		public GoalProgressData()
		{
		}
		
		public GoalProgressData(GoalProgress a_pProgress)
		{
			m_pProgress = a_pProgress;
		}
		
		public GoalProgress progress
		{
			get
			{
				return m_pProgress;
			}
			set
			{
				m_pProgress = value;
			}
		}
	}
	
	/// <summary>
	/// Runtime state for one mission, linked by mission ID, with one GoalProgress per goal.
	/// </summary>
	[Serializable]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public class MissionProgress
	{
		[SerializeField]
		private int m_nMissionID;
		[SerializeField]
		private bool m_bStarted;
		[SerializeField]
		private bool m_bCompleted;
		[SerializeField]
		private bool m_bFinished;
		[SerializeField]
		private List<GoalProgress> m_GoalProgress = new List<GoalProgress>();
		[SerializeField]
		[PropertyFlags(PropertyFlags.PF_NONE)]
		private Mission m_pMission;
		
		public MissionProgress()
		{
		}
		
		/// <summary>
		/// Creates goal progress records in the same order as the mission's goal array; a mission
		/// with no goal array gets an empty list.
		/// </summary>
		public MissionProgress(Mission a_pMission)
		{
			m_pMission = a_pMission;
			m_nMissionID = a_pMission.missionID;
			
			if(a_pMission.goals != null)
			{
				foreach(Goal goal in a_pMission.goals)
				{
					m_GoalProgress.Add(new GoalProgress(goal));
				}
			}
		}
		
		public int missionID
		{
			get
			{
				return m_nMissionID;
			}
		}
		public bool started
		{
			get
			{
				return m_bStarted;
			}
			set
			{
				m_bStarted = value;
			}
		}
		public bool completed
		{
			get
			{
				return m_bCompleted;
			}
			set
			{
				m_bCompleted = value;
			}
		}
		/// <summary>
		/// Exposes the m_bFinished field under the name collected.
		/// </summary>
		public bool collected
		{
			get
			{
				return m_bFinished;
			}
			set
			{
				m_bFinished = value;
			}
		}
		public List<GoalProgress> goalProgress
		{
			get
			{
				return m_GoalProgress;
			}
		}
		public Mission mission
		{
			get
			{
				return m_pMission;
			}
			set
			{
				m_pMission = value;
			}
		}
	}
}
