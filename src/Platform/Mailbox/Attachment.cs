/*
 * Converts attachments to and from one JSON shape: an object whose "consumed" member maps each
 * action name to its flag, plus one member per action that holds either a single object or an
 * array of objects. GetJSONForSend writes that shape from a list. CreateAttachmentListFromJson
 * reads it back from a response's "action" node, joining each action's data to its flag by name
 * through CreateAttachmentFromJson.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using Platform.Logging;

namespace Platform.Mailbox
{
	public class Attachment
	{
		public string			Action								{ get; set; }
		public bool				Consumed							{ get; set; }
		public List<JObject>	JSON								{ get; set; }
		
		public Attachment() {}

		static public JObject GetJSONForSend(List<Attachment> a_attachments)
		{
			if (a_attachments == null)
				return null;
			
			JObject attachmentJson = new JObject();
			
			JObject consumedJson = new JObject();
			foreach (Attachment attachment in a_attachments)
			{
				// Every attachment gets a flag entry, even one whose JSON is null; JObject.Add
				// throws if two attachments share an Action name.
				consumedJson.Add(new JProperty(attachment.Action, attachment.Consumed));
			}
			attachmentJson.Add(new JProperty("consumed", consumedJson));
			
			foreach (Attachment attachment in a_attachments)
			{
				if (attachment.JSON != null)
				{
					// A single object is written bare and any other count as an array, so two
					// objects give "name": [ {...}, {...} ] and an empty list gives "name": [].
					if (attachment.JSON.Count == 1)
					{
						attachmentJson.Add(new JProperty(attachment.Action, attachment.JSON[0]));
					}
					else
					{
						JArray array = new JArray();
						foreach (JObject jo in attachment.JSON)
						{
							array.Add(jo);
						}
						attachmentJson.Add(new JProperty(attachment.Action, array));
					}	
				}
			}
			
			return attachmentJson;
		}

		/// <summary>
		/// Create an Attachment from JSON representing a mailbox attachment
		/// </summary>
		/// <param name="a_action">attachment "Action" text</param>
		/// <param name="a_consumed">attachment "Consumed" flag</param>
		/// <param name="a_actions">attachment "JSON" message information</param>
		static public Attachment CreateAttachmentFromJson(string a_action, List<JObject> a_actions, bool a_consumed)
		{
			try
			{
				Attachment attachment = new Attachment();
				attachment.Action = a_action;
				attachment.Consumed = a_consumed;
				// The caller's list is stored as is, so later changes to it show up in the
				// attachment.
				attachment.JSON = a_actions;
				return attachment;
			}
			catch (Exception e)
			{
				Logger.LogError("Mailbox", "CreateAttachmentFromJson failed! - " + e.Message);
			}
			return null;
		}

		/// <summary>
		/// Create an Attachment list from JSON representing a mailbox attachment list
		/// </summary>
		/// <param name="a_response">the JObject to parse</param>
		static public List<Attachment> CreateAttachmentListFromJson(JObject a_response)
		{
			try
			{
				// get the outer action node
				JObject actionNode = a_response.Value<JObject>("action");
				if (actionNode == null)
					return null;
				
				Dictionary<string, bool> parsedConsumedList = new Dictionary<string, bool>();
				Dictionary<string, List<JObject>> parsedActionList = new Dictionary<string, List<JObject>>();
				foreach (JProperty actionParams in actionNode.Properties())
				{
					// Holds null when the value is an array, which is why the array branch below
					// is tried next.
					JObject actionObject = actionParams.Value as JObject;
					// The "consumed" member carries only the flags; every other member is one
					// action's data.
					if (actionParams.Name == "consumed")
					{
						// parse out the consumed flags
						foreach (JProperty consumedProperty in actionObject.Properties())
						{
						  parsedConsumedList.Add(consumedProperty.Name, consumedProperty.Value.Convert<JToken,bool>());
						}
					}
					else
					{
						// parse out the action data
						List<JObject> objects = new List<JObject>();
						// A bare object becomes a one-item list, and an array adds each element.
						// Any other value leaves the list empty.
						if (actionObject != null)
						{
							objects.Add(actionObject);
						}
						else if (actionParams.Value is JArray actionArray)
						{
							// An array element that is not an object throws here, and the catch
							// then returns null for the whole list.
							foreach (JObject item in actionArray.Children())
							{
								objects.Add(item);
							}
						}
				
						parsedActionList.Add(actionParams.Name, objects);
					}
				}
			
				// create the attachment list from the parsed parameters
				List<Attachment> attachments = new List<Attachment>();
				foreach (var actionData in parsedActionList)
				{
					bool consumed;
					// Action data with no matching flag in "consumed" is dropped rather than given
					// a default.
					if (parsedConsumedList.TryGetValue(actionData.Key, out consumed))
					{
						Attachment attachment = CreateAttachmentFromJson(actionData.Key, actionData.Value, consumed);
						if (attachment != null)
						{
							attachments.Add(attachment);
						}
					}
				}

				// An empty result comes back as null, so callers see the same value for no
				// attachments as for a parse failure.
				return attachments.Count == 0 ? null : attachments;
			}
			catch (Exception e)
			{
				Logger.LogError("Mailbox", "CreateAttachmentListFromJson failed! - " + e.Message);
			}
			return null;
		}
	}
}
