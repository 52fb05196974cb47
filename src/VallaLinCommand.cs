using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System;

namespace VallaLin
{
    public class VallaLinCommand : Command
    {
        public VallaLinCommand()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            Instance = this;

            // Register panel type, the first parameter should be the plugin's main plugin class.
            Rhino.UI.Panels.RegisterPanel(VallaLinPlugin.Instance, typeof(VallaLinPanelHost), "WelteRaSceneRender", null, PanelType.System);
        }

        ///<summary>The only instance of this command.</summary>
        public static VallaLinCommand Instance { get; private set; }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName => "VallaLin";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("The {0} started.", EnglishName);

            var guid = typeof(VallaLinPanelHost).GUID;
            if (mode == RunMode.Interactive)
            {
                Panels.OpenPanel(guid);
                return Result.Success;
            }

            var isVisible = Panels.IsPanelVisible(guid);
            var result = isVisible ? "Sample panel is visible. New value" : "Sample Manager panel is hidden. New value";
            var go = new GetOption();
            go.SetCommandPrompt(result);
            var hideOption = go.AddOption("Hide");
            var showOption = go.AddOption("Show");
            var toggleOption = go.AddOption("Toggle");

            go.Get();
            if (go.CommandResult() != Result.Success)
                return go.CommandResult();

            var option = go.Option();
            if (option == null)
                return Result.Failure;

            var index = option.Index;
            if (index == hideOption)
            {
                if (isVisible)
                    Panels.ClosePanel(guid);
            }
            else if (index == showOption)
            {
                if (!isVisible)
                    Panels.OpenPanel(guid);
            }
            else if (index == toggleOption)
            {
                if (isVisible)
                    Panels.ClosePanel(guid);
                else
                    Panels.OpenPanel(guid);
            }
            return Result.Success;
        }
    }
}
