/*
 * Loads the plug-in and creates its command once, as the host does, then drives the VallaLin
 * command through RhinoApp.RunScript and checks whether its panel is open. Panel state lives in
 * statics shared by both tests, and they may run in either order, so neither test relies on where
 * the panel starts.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using Rhino.UI;
using Xunit;

namespace VallaLin.Tests
{
    /// <summary>The VallaLin command as Rhino runs it: the plug-in loaded, then typed command lines.</summary>
    public class VallaLinCommandTests
    {
        /// <summary>
        /// The panel is identified by the GUID of its host type, the key that the panel list uses.
        /// </summary>
        private static readonly Guid panel = typeof(VallaLinPanelHost).GUID;

        /// <summary>
        /// Runs once for the class; creating the command registers it under its English name so
        /// that RunScript can find it.
        /// </summary>
        static VallaLinCommandTests()
        {
            PlugIn.Load(new VallaLinPlugin());
            new VallaLinCommand();
        }

        [Fact]
        public void InteractiveRunOpensThePanelAndScriptedOptionsHideShowAndToggleIt()
        {
            Assert.Equal(Result.Success, RhinoApp.RunScript("VallaLin"));
            Assert.True(Panels.IsPanelVisible(panel));

            Assert.Equal(Result.Success, RhinoApp.RunScript("-VallaLin Hide"));
            Assert.False(Panels.IsPanelVisible(panel));
            // Repeating Hide or Show leaves the panel as it is; only Toggle flips it.
            RhinoApp.RunScript("-VallaLin Hide");
            Assert.False(Panels.IsPanelVisible(panel));

            RhinoApp.RunScript("-VallaLin Show");
            Assert.True(Panels.IsPanelVisible(panel));
            RhinoApp.RunScript("-VallaLin Show");
            Assert.True(Panels.IsPanelVisible(panel));

            RhinoApp.RunScript("-VallaLin Toggle");
            Assert.False(Panels.IsPanelVisible(panel));
            RhinoApp.RunScript("-VallaLin Toggle");
            Assert.True(Panels.IsPanelVisible(panel));
        }

        [Fact]
        public void ScriptedRunWithNoAnswerCancelsAndLeavesThePanelAsItWas()
        {
            // "-VallaLin" with no word after it leaves the option prompt unanswered, so the
            // command cancels. Visibility is recorded first because the other test may already
            // have changed it.
            bool visible = Panels.IsPanelVisible(panel);

            Assert.Equal(Result.Cancel, RhinoApp.RunScript("-VallaLin"));
            Assert.Equal(visible, Panels.IsPanelVisible(panel));
        }
    }
}
