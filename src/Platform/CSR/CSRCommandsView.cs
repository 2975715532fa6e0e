/*
 * Runs an in-game command console with two tabs that share one scroll rect: a grid with one button
 * per registered command, and a log of submitted lines, results and incoming messages. Awake loads
 * saved history and starts a coroutine that, one frame later, sizes the grid columns, builds the
 * buttons and opens the commands tab. Typing filters the buttons by name, and when exactly one
 * stays visible it is remembered in m_lastFilteredSingleLogEntry. SubmitInput then uses that entry
 * to complete the command name before handing the line to CSRCommandProcessor. Submitted lines go
 * into a history list that the up and down buttons walk, and whose newest entries are kept in
 * PlayerPrefs.
 */
using Platform;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Platform.CSR {
	public class CSRCommandsView : CSRGui {

		/// <summary>
		/// PlayerPrefs key and separator for saved history; only the first character of the
		/// delimiter is used when splitting on load.
		/// </summary>
		private const               string  CSR_HISTORY_KEY     = "CSR_hist";
		private const               string  CSR_HISTORY_DELIM   = "\r";
		/// <summary>
		/// Only this many of the newest history entries are written out; the in-memory list is not
		/// trimmed.
		/// </summary>
		private const               int     MAX_COUNT_TO_SAVE   = 20;

		[SerializeField, Tooltip("ScrollRect for the containers.")]
								ScrollRect	m_logsScrollRect;
		[SerializeField, Tooltip("Input tab container.")]
								RectTransform	m_contentLogs;
		[SerializeField, Tooltip("Prefab containing the input tab entries.")]
								GameObject	m_csrLogEntryPrefab;

		[SerializeField, Tooltip("Minimum button width.")]
								int         m_minButtonWidth	    = 300;
		[SerializeField, Tooltip("Command tab container.")]
								RectTransform	m_contentCommands;
		[SerializeField, Tooltip("Prefab containing the commands tab entries.")]
								GameObject	m_csrCommandEntryPrefab;
		[SerializeField, Tooltip("Scrollbar for log scroll rect.")]
								Scrollbar   m_logsScrollBar         = null;
		[SerializeField, Tooltip("Argument feedback field.")]
								Text        m_argInfoField          = null;
		[SerializeField, Tooltip("Input field.")]
								InputField	m_inputField;
		[SerializeField, Tooltip("Input field text box.")]
								Text        m_textInput             = null;
		
		/// <summary>
		/// The command entry left visible when the filter matched exactly one button, or the one
		/// last clicked; null when none or several match.
		/// </summary>
		private                 CSRCommandEntry	m_lastFilteredSingleLogEntry;
		
		/// <summary>
		/// Oldest first, without duplicates, because a resubmitted line is moved to the end.
		/// </summary>
		private readonly        List<string>    m_commandHistory	= new List<string>();
		/// <summary>
		/// While true, typing does not refilter the command list; WaitForEntry sets it back to
		/// false after typing into the field.
		/// </summary>
		private                 bool	    	    m_listClicked;
		/// <summary>
		/// Browse position for the up and down buttons; a value equal to the history count means
		/// past the newest entry, shown as an empty field.
		/// </summary>
		private                 int		        m_commandHistoryIndex;

		/// <summary>
		/// History must be loaded before any submit; everything else waits a frame in
		/// NextFrameRoutine.
		/// </summary>
		private void Awake()
		{
			LoadHistory();

			StartCoroutine(NextFrameRoutine());
		}
		
		/// <summary>
		/// Fits as many columns of at least m_minButtonWidth as the width beside the scrollbar
		/// allows, then stretches the cells to fill it. Example: a container 1000 wide, a scrollbar
		/// 20 wide, a minimum of 300 and spacing of 10 give 980, three columns, 980 − 20 = 960, so
		/// cells 320 wide. Any missing reference leaves the grid unchanged.
		/// </summary>
		private void ResizeColumns() {

			if (m_contentCommands == null || m_logsScrollBar == null) { return; }

			RectTransform containerRect	        = m_contentCommands.transform as RectTransform;

			if (containerRect == null) { return; }

			RectTransform scrollbarRect	        = m_logsScrollBar.transform as RectTransform;

			if (scrollbarRect == null) { return; }

			GridLayoutGroup gridLayoutGroup     = m_contentCommands.GetComponent<GridLayoutGroup>();

			if (gridLayoutGroup == null) { return; }

			if (m_minButtonWidth <= 0) { return; }

            float	containerWidth              = containerRect.rect.width - scrollbarRect.rect.width;
            // Keeps at least one column even when the area is narrower than the minimum.
            int		numColumns	                = Math.Max(1, (int)(containerWidth / m_minButtonWidth));
            float	newCellWidth                = containerWidth - ((numColumns - 1) * gridLayoutGroup.spacing.x);

            gridLayoutGroup.cellSize	        = new Vector2(newCellWidth / numColumns, gridLayoutGroup.cellSize.y);

		}

		/// <summary>
		/// Waits one frame so RectTransform sizes are computed before column widths are derived,
		/// then builds the buttons and opens the commands tab, which also focuses the input.
		/// </summary>
		private IEnumerator NextFrameRoutine() {

			yield return null;

			ResizeColumns();

			if (m_inputField != null) {
				m_inputField.Select();
			}

			CreateCommandsList();

			OnCommandsTabButton();
		}

		private void CreateCommandsList() {
			// Buttons are created in key order, so the grid is alphabetical by map key.
			foreach (KeyValuePair<string, CSRCommandProcessor.Command> kvp in CSRCommandProcessor.CommandMap.OrderBy(a_kvp => a_kvp.Key)) {
				CreateCommandObject(kvp.Value);
			}
		}

		/// <summary>
		/// Instantiates one command button, fills its entry and description through SetInfoField,
		/// and wires the click to remember this entry, show its usage in the argument field and
		/// copy the name into the input.
		/// </summary>
		private void CreateCommandObject(CSRCommandProcessor.Command a_command) {

            GameObject	pObject                 = Instantiate(m_csrCommandEntryPrefab);

			if (pObject == null) { return; }

            // The object name is what FilterCommandList matches typed text against.
            pObject.name                            = a_command.CommandName;
            RectTransform	pCommandTransform       = pObject.transform as RectTransform;

			if (pCommandTransform == null) { return; }

            CSRCommandEntry	entry				    = pObject.GetComponentInChildren<CSRCommandEntry>();
            string	infoString                      = SetInfoField(a_command, entry);

			Button pButton                          = pCommandTransform.GetComponentInChildren<Button>();

			if (pButton) {

				Text	pButtonText                 = pButton.gameObject.GetComponentWithName<Text>("Text", false);

				pButtonText.text                    = a_command.CommandName;

				pButton.onClick.AddListener(() => {
					m_lastFilteredSingleLogEntry    = entry;
					if (m_argInfoField != null) {
						m_argInfoField.text         = entry.Info;
					}
                    
					OnCommandButton(a_command);
				});
			}

            Text    textDescription                 = pButton.gameObject.GetComponentWithName<Text>("text_description", false);

            if (textDescription != null) {
                textDescription.text = infoString;
            }

			pCommandTransform.SetParent(m_contentCommands);
			pCommandTransform.localScale            = new Vector3(0.95f, 0.95f, 1f);
		}

		/// <summary>
		/// Returns the command's description with a leading copy of the command name and a
		/// following colon stripped, so "Spawn: creates a unit" becomes "creates a unit" for
		/// command Spawn. When an entry is given, it also stores the name, the command and a usage
		/// line in it.
		/// </summary>
		private static string SetInfoField(CSRCommandProcessor.Command a_command, CSRCommandEntry a_entry) {

            string	attributeDescription            = (a_command.m_attribute != null && a_command.m_attribute.m_description != null) ? a_command.m_attribute.m_description.Trim() : string.Empty;

			if (attributeDescription.StartsWith(a_command.CommandName, StringComparison.CurrentCultureIgnoreCase)) {
				attributeDescription	            = attributeDescription.Remove(0, a_command.CommandName.Length).Trim();
			}

			if (attributeDescription.StartsWith(":")) {
				attributeDescription	            = attributeDescription.Remove(0, 1).Trim();
			}

			if (a_entry != null) {
				a_entry.Name		= a_command.CommandName;
				a_entry.Command		= a_command;

                StringBuilder   sb = new StringBuilder(199);

				// Builds the parameter part of the usage line: the first parameter follows " : "
				// and the rest follow ", ", optional ones go in braces and a_ prefixes are
				// dropped. A method (int a_count, string a_tag = null) gives " : Int32::count,
				// {String::tag}".
				foreach (ParameterInfo param in a_command.m_methodInfo.GetParameters()) {
					sb.Append(sb.Length != 0 ? ", " : " : ");

					if (param.IsOptional) {
						sb.Append("{");
					}

					sb.Append(param.ParameterType.Name)
						.Append("::")
						.Append(!param.Name.StartsWith("a_") ? param.Name : param.Name.Remove(0, 2));

					if (param.IsOptional) {
						sb.Append("}");
					}
				}

				a_entry.Info	= a_command.CommandName + sb + (!string.IsNullOrEmpty(attributeDescription) ? " : " + attributeDescription : string.Empty);
			}

			return attributeDescription;
		}

		public void CloseWindow() {
			// Unity's overloaded null check also catches an object that has already been
			// destroyed.
			if (this.gameObject == null) {
				return;
			}

			ClearTransform(m_contentLogs);
			ClearTransform(m_contentCommands);

			GameObject.Destroy(this.gameObject);

			// OnClose runs after Destroy is requested; Unity destroys the object at the end of the
			// frame, so listeners still see it alive.
			if (OnClose != null) {
				OnClose();
			}
		}

		/// <summary>
		/// A lone whitespace character, such as a space typed into an empty field, clears the field
		/// instead of filtering.
		/// </summary>
		public void OnInputValueChanged(string a_input) {
			if (a_input.Length == 1 && char.IsWhiteSpace(a_input[0])) {
				OnEraseButton();
			} else if (!m_listClicked) {
				FilterCommandList(a_input);
			}
		}

		/// <summary>
		/// End edit also fires when focus is lost, so input is submitted only while Return or
		/// keypad Enter is held.
		/// </summary>
		public void OnInputEndEdit(string a_input) {
			if (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter)) {
				SubmitInput(m_inputField.text);
				OnEraseButton();
			}
		}

		/// <summary>
		/// Echoes the line, moves it to the end of history and saves, then runs it and logs the
		/// colored result. If a single filtered entry is remembered and the first word differs from
		/// its name, the name replaces that word: with only SetLevel matching, "sl 5" runs as
		/// "SetLevel 5". History keeps the text as typed.
		/// </summary>
		public void SubmitInput(string a_input) {
			if (string.IsNullOrEmpty(a_input)) {
				return;
			}

			CreateLogEntry("--> " + a_input);

			// Remove then Add moves a repeated command to the newest slot instead of duplicating
			// it.
			m_commandHistory.Remove(a_input);
			m_commandHistory.Add(a_input);
			m_commandHistoryIndex	        = m_commandHistory.Count;

			SaveHistory();

			string[] splitInput	= a_input.Split(new[] { ' ' }, 2);

			if (m_lastFilteredSingleLogEntry != null && !splitInput[0].Equals(m_lastFilteredSingleLogEntry.Name, StringComparison.CurrentCultureIgnoreCase)) {
				a_input	        = m_lastFilteredSingleLogEntry.Name + (splitInput.Length != 1 ? " " + splitInput[1] : string.Empty);
			}

            CSRCommandProcessor.CommandResult result	= CSRCommandProcessor.ProcessCommand(a_input);

			CreateLogEntry(GetResultTest(result));

			// Holding left Shift on success keeps the current tab so several commands can be run
			// from the list; otherwise the log tab is shown.
			if (Input.GetKey(KeyCode.LeftShift) && result.m_returnType == CSRCommandProcessor.CommandResult.ReturnType.SUCCESS) {
				return;
			}

			OnInputTabButton();
		}

		/// <summary>
		/// Prefixes the result text with a rich-text label colored by return type; unlisted types
		/// show as a blue Unknown.
		/// </summary>
		private static string GetResultTest(CSRCommandProcessor.CommandResult a_result) {

            string  label;

			switch (a_result.m_returnType) {
				case CSRCommandProcessor.CommandResult.ReturnType.SUCCESS: {
						label = "<color=green>[Success]</color>";
					}
					break;
				case CSRCommandProcessor.CommandResult.ReturnType.WARNING: {
						label = "<color=yellow>[Warning]</color>";
					}
					break;
				case CSRCommandProcessor.CommandResult.ReturnType.ERROR: {
						label = "<color=red>[Error]</color>";
					}
					break;
				default: {
						label = "<color=blue>[Unknown]</color>";
					}
					break;
			}

			return label + " " + a_result.m_result;
		}

		/// <summary>
		/// Adds one text line to the log container and schedules a scroll to the bottom; returns
		/// null if the prefab has no RectTransform.
		/// </summary>
		public GameObject CreateLogEntry(string a_text) {

            GameObject pObject = Instantiate(m_csrLogEntryPrefab);

			if (pObject == null) {
				return null;
			}

            RectTransform    logTransform = pObject.transform as RectTransform;

			if (logTransform == null) {
				return null;
			}

			Text	text		= logTransform.GetComponentInChildren<Text>();
			text.text		    = a_text;
			
			// Passing false keeps the prefab's local layout values instead of preserving its world
			// position.
			logTransform.SetParent(m_contentLogs, false);

			StartCoroutine(ScrollLogsToEnd());

			return pObject;
		}
		
		/// <summary>
		/// Selects the input and simulates a click to open it for typing; skipped on mobile
		/// platforms and when the field is already focused.
		/// </summary>
		private void Focus() {
			if (!Application.isMobilePlatform && !m_inputField.isFocused) {
				EventSystem.current.SetSelectedGameObject(m_inputField.gameObject, null);
				m_inputField.OnPointerClick(new PointerEventData(EventSystem.current));
			}
		}

		/// <summary>
		/// Waits a frame so the layout includes new entries, then scrolls to the bottom, but only
		/// while the log tab is the scroll rect's content.
		/// </summary>
		private IEnumerator ScrollLogsToEnd() {

			yield return null;

			if (m_logsScrollRect.content == m_contentLogs) {
				m_logsScrollRect.normalizedPosition	= Vector2.zero;
			}
		}

		/// <summary>
		/// Shows a command button only if the characters typed before the first space appear in its
		/// name in order, ignoring case, with each search starting at the previous match's
		/// position. For "sl", SetLevel stays visible (S at 0, L at 3) while Spawn is hidden. Empty
		/// or null input shows every button.
		/// </summary>
		private void FilterCommandList(string a_input) {

            CSRCommandEntry lastSingleEntry = m_lastFilteredSingleLogEntry;
			
			m_lastFilteredSingleLogEntry	= null;
			
			int     numActive               = 0;

			foreach (RectTransform entry in m_contentCommands.transform) {

                GameObject  go              = entry.gameObject;

				int     i	                = 0;
				bool    initState           = go.activeSelf;

				if (a_input != null) {
					foreach (char c in a_input) {

						if (char.IsWhiteSpace(c)) {
							break;
						}

						i		            = go.name.IndexOf(c.ToString(), i, StringComparison.CurrentCultureIgnoreCase);

						if (i < 0) {
							break;
						}
					}
				}

				bool active	                = i >= 0;

				if (active != initState) {
					go.SetActive(active);
				}

				if (active) {
					numActive++;
					// A second match resets this to null, and later matches keep it null because
					// numActive is past 1.
					m_lastFilteredSingleLogEntry	= (numActive == 1) ? go.GetComponent<CSRCommandEntry>() : null;
				}
			}

			// The argument help is rewritten only when the single match changed, so a clicked
			// entry's info survives typing that keeps it the sole match.
			if (m_argInfoField != null && lastSingleEntry != m_lastFilteredSingleLogEntry) {
				m_argInfoField.text		        = (m_lastFilteredSingleLogEntry != null) ? m_lastFilteredSingleLogEntry.Info : string.Empty;
			}
		}

		/// <summary>
		/// Drops everything up to and including a "] CSR " or "] CSR: " marker found after the
		/// first character, so "x] CSR: done" is logged as "done".
		/// </summary>
		public override void OnNewMessage(string a_msg) {

			if (string.IsNullOrEmpty(a_msg)) {
				return;
			}

			int     index   = a_msg.IndexOf("] CSR ", StringComparison.CurrentCultureIgnoreCase);

			if (index > 0) {
				a_msg		= a_msg.Remove(0, index + "] CSR ".Length).Trim();
			}

			index           = a_msg.IndexOf("] CSR: ", StringComparison.CurrentCultureIgnoreCase);

			if (index > 0) {
				a_msg		= a_msg.Remove(0, index + "] CSR: ".Length).Trim();
			}

			CreateLogEntry(a_msg);
		}
		
		/// <summary>
		/// Replays earlier messages through OnNewMessage, then schedules one more scroll to the
		/// bottom.
		/// </summary>
		public override void PopulateCSRLogs(IEnumerable<string> a_msgs) {
            foreach (string s in a_msgs) {
                OnNewMessage(s);
            }
            StartCoroutine(ScrollLogsToEnd());
		}

		/// <summary>
		/// Rebuilds the history from PlayerPrefs, skipping empty pieces, and places the browse
		/// index past the newest entry.
		/// </summary>
		private void LoadHistory() {

			m_commandHistory.Clear();

            string  history = PlayerPrefs.GetString(CSR_HISTORY_KEY, string.Empty) ?? string.Empty;

            foreach (string cmd in history.Split(CSR_HISTORY_DELIM[0])) {
                if (!string.IsNullOrEmpty(cmd)) {
                    m_commandHistory.Add(cmd);
                }
            }

			m_commandHistoryIndex       = m_commandHistory.Count;
		}

		/// <summary>
		/// Joins at most the last MAX_COUNT_TO_SAVE entries with the delimiter, so with 25 entries
		/// indices 5 to 24 are saved. When the start index is above zero the text begins with a
		/// delimiter, which LoadHistory drops as an empty piece.
		/// </summary>
		private void SaveHistory() {

			StringBuilder	sb = new StringBuilder(999);

			for (int i = Math.Max(0, m_commandHistory.Count - MAX_COUNT_TO_SAVE); i < m_commandHistory.Count; i++) {
				sb.Append(i != 0 ? CSR_HISTORY_DELIM : string.Empty).Append(m_commandHistory[i]);
			}

			PlayerPrefs.SetString(CSR_HISTORY_KEY, sb.ToString());
			PlayerPrefs.Save();
		}

		public void OnInputTabButton() {
			SetTab(m_contentLogs);
			StartCoroutine(ScrollLogsToEnd());
		}

		public void OnCommandsTabButton() {
			SetTab(m_contentCommands);
		}

		/// <summary>
		/// Activates only the given container, points the shared scroll rect at it and refocuses
		/// the input.
		/// </summary>
		private void SetTab(RectTransform a_tab) {

			m_contentLogs.gameObject.SetActive(m_contentLogs.Equals(a_tab));
			m_contentCommands.gameObject.SetActive(m_contentCommands.Equals(a_tab));
			m_logsScrollRect.content = a_tab;

			Focus();
		}

		public void OnCloseButton() {

			CloseWindow();
		}

		public void OnEraseButton() {

			m_inputField.text									= string.Empty;
			m_commandHistoryIndex								= m_commandHistory.Count;

			Focus();
		}

		/// <summary>
		/// Steps the history index toward older entries and stops at 0. With history [a, b, c] and
		/// the index at 3, successive presses show c, b, a, then a again.
		/// </summary>
		public void OnUpButton() {

			m_inputField.text									= string.Empty;

			if (m_commandHistory.Count > 0) {

				m_commandHistoryIndex						    = Math.Min(m_commandHistory.Count, Math.Max(--m_commandHistoryIndex, 0));

				if (m_commandHistoryIndex < m_commandHistory.Count) {
					m_inputField.text							= m_commandHistory[m_commandHistoryIndex];
				}
			}

			Focus();
		}

		/// <summary>
		/// Steps toward newer entries, capped at the count; reaching the count leaves the field
		/// empty, so from c at index 2 one press clears it.
		/// </summary>
		public void OnDownButton() {

			m_inputField.text									= string.Empty;

			if (m_commandHistory.Count > 0) {

				m_commandHistoryIndex						    = Math.Min(m_commandHistory.Count, Math.Max(++m_commandHistoryIndex, 0));

				if (m_commandHistoryIndex < m_commandHistory.Count) {
					m_inputField.text							= m_commandHistory[m_commandHistoryIndex];
				}
			}

			Focus();
		}


		/// <summary>
		/// Empties the in-memory history and the log; PlayerPrefs keep the old history until the
		/// next submit saves the cleared list.
		/// </summary>
		public void OnClearButton() {

			m_commandHistory.Clear();
			m_commandHistoryIndex								= 0;
			ClearTransform(m_contentLogs);
			OnEraseButton();
			OnCommandsTabButton();
		}
		
		/// <summary>
		/// Destroy is deferred, so the children disappear at the end of the frame while this loop
		/// walks them.
		/// </summary>
		private static void ClearTransform(Component a_component) {

			if (a_component != null) {
				foreach (Transform command in a_component.transform) {
					Destroy(command.gameObject);
				}
			}
		}

		/// <summary>
		/// Same path as pressing Enter: submit, then clear the field and reset the history index.
		/// </summary>
		public void OnSubmitButton() {
			SubmitInput(m_inputField.text);
			OnEraseButton();
		}

		/// <summary>
		/// Only fills the input with the name; the command runs on submit.
		/// </summary>
		public void OnCommandButton(CSRCommandProcessor.Command a_command) {
			m_inputField.text	= a_command.CommandName;
		}
		
		/// <summary>
		/// One frame later it activates the field, then on the next frame types the command one key
		/// event at a time. It adds a space for arguments, mirrors the text and re-enables
		/// filtering.
		/// </summary>
		private IEnumerator WaitForEntry(string a_command) {
			yield return null;

			m_inputField.Select();
			m_inputField.ActivateInputField();

			yield return null;

			foreach(char c in a_command) {
				m_inputField.ProcessEvent(Event.KeyboardEvent(c.ToString()));
			}

			m_inputField.ProcessEvent(Event.KeyboardEvent(" "));
			m_textInput.text	= m_inputField.text;
			m_listClicked		= false;
		}
	}
}
