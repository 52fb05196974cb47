/*
 * Rhino plug-in class that saves its single instance in a static property so other code can pass
 * it to Rhino, and always reports a successful load.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Rhino.UI;

namespace VallaLin
{
    public class VallaLinPlugin : PlugIn
    {
        public VallaLinPlugin()
        {
            Instance = this;
        }

        ///<summary>Gets the only instance of the plug-in.</summary>
        public static VallaLinPlugin Instance { get; private set; }

        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            return LoadReturnCode.Success;
        }
    }
}
