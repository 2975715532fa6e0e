using Platform.CSR;
using Xunit;
using ReturnType = Platform.CSR.CSRCommandProcessor.CommandResult.ReturnType;

namespace EverClicker.Tests
{
    public class CSRCommandConsoleTests
    {
        private string m_given;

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
                var result = CSRCommandProcessor.ProcessCommand("/testgiveitem \"big sword\" 3");
                Assert.Equal(ReturnType.SUCCESS, result.m_returnType);
                Assert.Equal("big sword x3 stacked", m_given);

                Assert.Equal(ReturnType.SUCCESS, CSRCommandProcessor.ProcessCommand("TestGiveItem shield 2 f").m_returnType);
                Assert.Equal("shield x2 loose", m_given);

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
    }
}
