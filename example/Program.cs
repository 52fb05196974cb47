// Plays Rhino's part: loads the VallaLin plug-in as Rhino does (creates the plug-in, lets OnLoad run,
// creates its command), then runs each Rhino command line read from standard input until it ends.
using System;
using Rhino;
using Rhino.PlugIns;

namespace VallaLin.Example
{
    static class Program
    {
        static void Main()
        {
            RhinoDoc.ActiveDoc = new RhinoDoc();
            PlugIn.Load(new VallaLinPlugin());
            new VallaLinCommand();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                {
                    RhinoApp.WriteLine("Result: {0}", RhinoApp.RunScript(line));
                }
            }
        }
    }
}
