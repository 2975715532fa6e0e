/*
 * Tests the command console in two ways. A method tagged with CSRCommand is registered on this
 * instance and run from text lines whose words become typed arguments. The console that GameWorld
 * builds is driven through its button and input field with synthetic key events. Both tests undo
 * their registrations in finally blocks, so later tests find no leftover commands.
 */
using Platform.CSR;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using ReturnType = Platform.CSR.CSRCommandProcessor.CommandResult.ReturnType;

namespace EverClicker.Tests
{
    public class CSRCommandConsoleTests
    {
        /// <summary>
        /// Records the last call to GiveItem, so a test can see whether a command reached the
        /// method and with which converted arguments.
        /// </summary>
        private string m_given;

        /// <summary>
        /// The first two calls below show the name matching regardless of case and with or without
        /// a leading slash; a_stack has a default, so a line may leave it out.
        /// </summary>
        [CSRCommand(m_command = "TestGiveItem", m_description = "TestGiveItem name count {stack}")]
        private void GiveItem(string a_name, int a_count, bool a_stack = true)
        {
            m_given = a_name + " x" + a_count + (a_stack ? " stacked" : " loose");
        }

        [Fact]
        public void TaggedCommandRunsWithTypedArgumentsAndRejectsABadOne()
        {
            Assert.True(CSRCommandProcessor.RegisterCommands(this));
            try
            {
                // The quoted words stay one argument for a_name, 3 converts to int, and the
                // missing a_stack takes true.
                var result = CSRCommandProcessor.ProcessCommand("/testgiveitem \"big sword\" 3");
                Assert.Equal(ReturnType.SUCCESS, result.m_returnType);
                Assert.Equal("big sword x3 stacked", m_given);

                Assert.Equal(ReturnType.SUCCESS, CSRCommandProcessor.ProcessCommand("TestGiveItem shield 2 f").m_returnType);
                Assert.Equal("shield x2 loose", m_given);

                // "lots" does not convert to int, so an ERROR comes back and GiveItem is never
                // called; m_given keeps the previous value.
                result = CSRCommandProcessor.ProcessCommand("TestGiveItem shield lots");
                Assert.Equal(ReturnType.ERROR, result.m_returnType);
                Assert.Contains("Cannot convert arg[lots]", result.m_result);
                Assert.Equal("shield x2 loose", m_given);
            }
            finally
            {
                CSRCommandProcessor.UnregisterCommands(this);
            }
        }

        // The console as GameClient.Initialize creates it: its button opens the menu, and a command
        // typed into the menu's input field runs when Enter ends the edit, its answer in the output.
        [Fact]
        public void CommandTypedIntoTheConsoleRunsAndAnswers()
        {
            using (GameWorld world = new GameWorld())
            {
                EverCurrencyType gold = world.Client.Gold;
                CSRManager manager = CSRManager.Instance;
                try
                {
                    // A synthetic click on the manager's first child opens the menu that holds the
                    // input field and the Output text.
                    ExecuteEvents.Execute(manager.transform.GetChild(0).gameObject, new PointerEventData(null), ExecuteEvents.pointerClickHandler);
                    InputField input = Object.FindObjectOfType<InputField>();
                    Text output = GameObject.Find("Output").GetComponent<Text>();

                    Type(input, "SetGold 500");
                    Assert.Equal("500", gold.Get().ToString());
                    Type(input, "SetGold lots");
                    // The output keeps earlier answers, so the successful SetGold reply is still
                    // there beside the conversion error.
                    Assert.Contains("SetGold - NewValue[500] OldValue[0]", output.text);
                    Assert.Contains("Cannot convert arg[lots] to type[BigInteger]", output.text);
                    Assert.Equal("500", gold.Get().ToString());
                }
                finally
                {
                    // Destroying the singleton's object and clearing every command lets the next
                    // test build a fresh console.
                    Object.DestroyImmediate(manager.gameObject);
                    CSRCommandProcessor.UnregisterAllCommands();
                }
            }
        }

        /// <summary>
        /// Focuses the field, sends each character as a key event and a return key to end the edit,
        /// then runs two frames so the submitted command has run before the caller checks.
        /// </summary>
        private static void Type(InputField a_input, string a_line)
        {
            a_input.OnPointerClick(new PointerEventData(null));
            foreach (char c in a_line + "\n")
            {
                a_input.ProcessEvent(Event.KeyboardEvent(c == '\n' ? "return" : c.ToString()));
            }
            GameRig.RunFrames(2);
        }
    }
}
