// Stand-in for RhinoCommon (Rhino 3D's SDK; Rhino is the host CAD program and is not on NuGet):
// the application, its command line, plug-ins, commands and panels, with only what the VallaLin plug-in calls.
// Written from the plug-in's calls; RunScript and PlugIn.Load do the host's part for the example and the tests.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Commands;
using Rhino.PlugIns;

namespace Rhino
{
    public static class RhinoApp
    {
        /// <summary>The words of the running command line that its prompts still have to take.</summary>
        internal static Queue<string> CommandLineWords = new Queue<string>();

        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }

        public static void WriteLine(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }

        /// <summary>
        /// Runs a typed command line: "Name" runs the command interactive, "-Name" scripted,
        /// and the words after it answer its prompts.
        /// </summary>
        public static Result RunScript(string script)
        {
            CommandLineWords = new Queue<string>(script.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            string name = CommandLineWords.Count > 0 ? CommandLineWords.Dequeue() : "";
            Command command;
            if (!Command.Commands.TryGetValue(name.TrimStart('-'), out command))
            {
                WriteLine("Unknown command: {0}", name);
                return Result.Failure;
            }
            return command.Run(RhinoDoc.ActiveDoc, name.StartsWith("-") ? RunMode.Scripted : RunMode.Interactive);
        }
    }
}

namespace Rhino.Commands
{
    public enum Result { Success, Cancel, Failure }

    public enum RunMode { Interactive, Scripted }

    public abstract class Command
    {
        internal static readonly Dictionary<string, Command> Commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);

        protected Command()
        {
            Commands[EnglishName] = this;
        }

        public abstract string EnglishName { get; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        internal Result Run(RhinoDoc doc, RunMode mode)
        {
            return RunCommand(doc, mode);
        }
    }
}

namespace Rhino.PlugIns
{
    public enum LoadReturnCode { Success, Error }

    public abstract class PlugIn
    {
        protected virtual LoadReturnCode OnLoad(ref string errorMessage)
        {
            return LoadReturnCode.Success;
        }

        /// <summary>The host's part once it has created a plug-in: lets its OnLoad run.</summary>
        public static LoadReturnCode Load(PlugIn plugIn)
        {
            string errorMessage = "";
            LoadReturnCode code = plugIn.OnLoad(ref errorMessage);
            if (code != LoadReturnCode.Success)
            {
                RhinoApp.WriteLine("Unable to load {0}: {1}", plugIn.GetType().Name, errorMessage);
            }
            return code;
        }
    }
}

namespace Rhino.UI
{
    public enum PanelType { System }

    /// <summary>Keeps which registered panels are open; the panels themselves (WPF) are not created here.</summary>
    public static class Panels
    {
        private static readonly Dictionary<Guid, string> registered = new Dictionary<Guid, string>();
        private static readonly HashSet<Guid> open = new HashSet<Guid>();

        public static void RegisterPanel(PlugIn plugIn, Type panelType, string caption, Icon icon, PanelType type)
        {
            registered[panelType.GUID] = caption;
        }

        public static void OpenPanel(Guid panelId)
        {
            if (registered.ContainsKey(panelId) && open.Add(panelId))
            {
                RhinoApp.WriteLine("Panel {0} opened", registered[panelId]);
            }
        }

        public static void ClosePanel(Guid panelId)
        {
            if (open.Remove(panelId))
            {
                RhinoApp.WriteLine("Panel {0} closed", registered[panelId]);
            }
        }

        public static bool IsPanelVisible(Guid panelId)
        {
            return open.Contains(panelId);
        }
    }
}

namespace Rhino.Input
{
    public enum GetResult { Option, Cancel }
}

namespace Rhino.Input.Custom
{
    public class CommandLineOption
    {
        internal CommandLineOption(int index)
        {
            Index = index;
        }

        public int Index { get; }
    }

    /// <summary>A command-line prompt with options: the next word of the command line answers it.</summary>
    public class GetOption
    {
        private string prompt;
        private readonly List<string> options = new List<string>();
        private CommandLineOption option;

        public void SetCommandPrompt(string prompt)
        {
            this.prompt = prompt;
        }

        public int AddOption(string englishOption)
        {
            options.Add(englishOption);
            return options.Count;
        }

        public Input.GetResult Get()
        {
            string answer = RhinoApp.CommandLineWords.Count > 0 ? RhinoApp.CommandLineWords.Dequeue() : null;
            RhinoApp.WriteLine(string.Format("{0} ( {1} ): {2}", prompt, string.Join(" ", options), answer).TrimEnd());
            int index = options.FindIndex(o => string.Equals(o, answer, StringComparison.OrdinalIgnoreCase));
            option = index < 0 ? null : new CommandLineOption(index + 1);
            return option == null ? Input.GetResult.Cancel : Input.GetResult.Option;
        }

        public Result CommandResult()
        {
            return option == null ? Result.Cancel : Result.Success;
        }

        public CommandLineOption Option()
        {
            return option;
        }
    }
}
