/*
 * Drives a simpler console that shows all output in one Text and offers a button for each
 * registered command. Start rebuilds the buttons from CSRCommandProcessor, and a button copies its
 * command name plus a space into the input. OnGUI submits the input when Enter is held while the
 * field is focused. Commands and their results go to the logger under the "CSR" category rather
 * than straight into the text. Messages arrive through OnNewMessage and PopulateCSRLogs, which
 * prefix them and trim the text to m_textLimit characters.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Platform.Logging;
using System;
using System.Text;
using UnityEngine.EventSystems;

namespace Platform.CSR {
    [Obsolete("2017-02-16: Use CSRCommandsView instead")]
    public class CSRGuiBehavior : CSRGui {

        public InputField                       m_inputField;
        public Text                             m_outputText;
        public Scrollbar                        m_scrollbar;
        public GridLayoutGroup                  m_pButtonLayout;
        public Button                           m_pButtonPrefab;
        public List<string>                     m_csrLogs           = new List<string>();
        /// <summary>
        /// Upper bound on output characters; TruncateText removes text from the front until the
        /// output fits.
        /// </summary>
        public int                              m_textLimit         = 10000;

        /// <summary>
        /// Set at start and after each submit; OnGUI clears it once it has refocused the input.
        /// </summary>
        private bool                            m_justSubmitted;

        protected virtual void Start() {

            m_justSubmitted                 = true;

            if (m_pButtonLayout != null && m_pButtonPrefab != null) {

                // Destroy is deferred, so childCount does not shrink inside this loop; each child
                // is visited once by index.
                for (int i = m_pButtonLayout.transform.childCount - 1; i >= 0; --i) {
                    GameObject.Destroy(m_pButtonLayout.transform.GetChild(i).gameObject);
                }

                // Buttons are ordered by command name, not by map key.
                foreach (KeyValuePair<string, CSRCommandProcessor.Command> pCommandPair in CSRCommandProcessor.CommandMap.OrderBy(a_pair => a_pair.Value.CommandName)) {
                    Button  pButton         = GameObject.Instantiate(m_pButtonPrefab);

                    pButton.transform.SetParent(m_pButtonLayout.transform, false);
                    // The lambda captures this iteration's pButton, so each listener reads its own
                    // button's label.
                    pButton.onClick.AddListener(() => OnQuickButton(pButton));

                    Text    pText           = pButton.GetComponentInChildren<Text>();

                    pText.text              = pCommandPair.Value.CommandName;
                }
            }

            StartCoroutine(ScrollToEnd());
        }

        /// <summary>
        /// OnGUI can run several times a frame; submitting clears the text, so the non-empty check
        /// stops repeat submits while Enter is still held.
        /// </summary>
        void OnGUI() {

            if (m_inputField.isFocused && !string.IsNullOrEmpty(m_inputField.text)) {
                if (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter)) {
                    OnTextSubmit();
                    return;
                }
            }

            // On mobile, focus is not forced, but the flag is still cleared so this block runs
            // once.
            if (!m_inputField.isFocused && m_justSubmitted) {
                if (!Application.isMobilePlatform) {
                    EventSystem.current.SetSelectedGameObject(m_inputField.gameObject, null);
                    m_inputField.OnPointerClick(new PointerEventData(EventSystem.current));
                }
                m_justSubmitted             = false;
            }
        }

        /// <summary>
        /// Waits one frame so the rebuilt content has been laid out before the scrollbar is moved
        /// to 0.
        /// </summary>
        private IEnumerator ScrollToEnd() {

            yield return null;

            m_scrollbar.value               = 0;
        }

        /// <summary>
        /// Runs a frame after OnQuickButton focuses the field, so the caret lands after the
        /// trailing space.
        /// </summary>
        private IEnumerator MoveCaretToEnd() {

            yield return null;

            if (m_inputField != null) {
                m_inputField.MoveTextEnd(false);
            }
        }

        public void OnCloseButtonPress() {

            if (OnClose != null) {
                OnClose();
            }
        }

        public void OnInputValueChange() {
        }

        /// <summary>
        /// Uses the button's label as the command name; the trailing space readies the field for
        /// arguments.
        /// </summary>
        public void OnQuickButton(Button a_pButton) {
            m_inputField.text               = a_pButton.GetComponentInChildren<Text>().text + " ";
            Focus();
            StartCoroutine(MoveCaretToEnd());
        }

        public void OnTextSubmit() {
            OnSubmitCommand(m_inputField.text);
            m_inputField.text               = string.Empty;

            m_justSubmitted = true;
        }

        /// <summary>
        /// Logs the command, then logs its result at the level matching the return type; other
        /// return types are not logged.
        /// </summary>
        public void OnSubmitCommand(string a_string) {
            Logging.Logger.LogStatus("CSR", "Excecuting CSR Command: " + a_string);
            CSRCommandProcessor.CommandResult result = CSRCommandProcessor.ProcessCommand(a_string);

            switch (result.m_returnType) {
                case CSRCommandProcessor.CommandResult.ReturnType.SUCCESS: {
                    Logging.Logger.LogStatus("CSR", result.ToString());
                    break;
                }

                case CSRCommandProcessor.CommandResult.ReturnType.WARNING: {
                    Logging.Logger.LogWarning("CSR", result.ToString());
                    break;
                }

                case CSRCommandProcessor.CommandResult.ReturnType.ERROR: {
                    Logging.Logger.LogError("CSR", result.ToString());
                    break;
                }
            }
        }

        public override void OnNewMessage(string a_msg) {
            m_outputText.text               += "> " + a_msg + System.Environment.NewLine;
            TruncateText();
        }

        /// <summary>
        /// Repeatedly drops the text up to the first newline, so the oldest lines go first, until
        /// the length is within m_textLimit.
        /// </summary>
        private void TruncateText() {
            while (m_outputText.text.Length > m_textLimit) {
                int index   = m_outputText.text.IndexOf(System.Environment.NewLine, StringComparison.Ordinal);

                if (index >= 0) {
                    m_outputText.text       = m_outputText.text.Substring(index + 1);
                }
            }
        }

        public void OnErase() {
            m_inputField.text               = string.Empty;
            Focus();
        }

        /// <summary>
        /// A scrollbar size of 1 matches empty output that needs no scrolling.
        /// </summary>
        public void OnClear() {
            m_inputField.text               = string.Empty;
            m_outputText.text               = string.Empty;
            m_scrollbar.size                = 1;

            Focus();
        }

        private void Focus() {
            if (!Application.isMobilePlatform && !m_inputField.isFocused) {
                EventSystem.current.SetSelectedGameObject(m_inputField.gameObject, null);
                m_inputField.OnPointerClick(new PointerEventData(EventSystem.current));
            }
        }
        
		/// <summary>
		/// Replaces the whole output with the given messages, each prefixed as in OnNewMessage,
		/// then trims.
		/// </summary>
		public override void PopulateCSRLogs(IEnumerable<string> a_msgs) {

			StringBuilder   sb	= new StringBuilder();

			foreach (string s in a_msgs) {
				sb.Append("> " + s + System.Environment.NewLine);
			}

			m_outputText.text	= sb.ToString();

			TruncateText();
		}
    }
}
