/*
 * Reads back the fields of a WWWForm by decoding its raw body as UTF-8, splitting it into
 * URL-encoded name and value pairs, and optionally turning them into a JSON object.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class WWWForm_Extension {
	public static JObject GetArgsJSON(this WWWForm a_formData) {
		JObject result = new JObject();
		Dictionary<string, string> argsTable = a_formData.GetArgsTable();
		if (!argsTable.IsNullOrEmpty()) {
			foreach(KeyValuePair<string, string> kvp in argsTable) {
				JProperty pro = null;
				// Values beginning with a brace are parsed as nested JSON objects; everything
				// else, including null, is stored as a string property.
				if (kvp.Value != null && kvp.Value.StartsWith("{")) {
					pro = new JProperty(kvp.Key, JObject.Parse(kvp.Value));
				} else {
					pro = new JProperty(kvp.Key, kvp.Value);

				}

				result.Add(pro);
			}
		}

		return result;
	}

	public static String GetArgsString(this WWWForm a_formData) {
		// A null form yields an empty string, which GetArgsTable turns into an empty table.
		if (a_formData == null) {
			return string.Empty;
		}

		return System.Text.Encoding.UTF8.GetString(a_formData.data);
	}

	public static Dictionary<string, string> GetArgsTable(this WWWForm a_formData) {
		Dictionary<string, string> retVal = new Dictionary<string, string>();

		string data = a_formData.GetArgsString();
		if (!String.IsNullOrEmpty(data)) {
			string[] args = data.Split(new[] { '&' });
			if (!args.IsNullOrEmpty()) {
				foreach(string arg in args) {
					// A limit of 2 keeps any further equals signs inside the value, so a=b=c gives
					// key a and value b=c.
					string[] kvp = arg.Split(new char[] { '=' }, 2);
					// A repeated name overwrites the earlier value.
					retVal[WWW.UnEscapeURL(kvp[0])] = WWW.UnEscapeURL(kvp[1]);
				}
			}
		}

		return retVal;
	}
}
