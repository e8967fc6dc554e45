// Stand-in for the Tekla Structures Open API (Tekla.Structures.Dialog), which needs a running
// Tekla Structures. A plug-in dialog is a Windows Form whose bound controls the host reads on Apply.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Tekla.Structures.Dialog
{
    public class PluginFormBase : Form
    {
        /// <summary>The text of each bound control by its attribute name, as of the last Apply.</summary>
        public Dictionary<string, string> AppliedValues { get; private set; } = new Dictionary<string, string>();

        public void Apply()
        {
            foreach (var control in AllControls(this))
            {
                var name = StructuresExtender.AttributeNameOf(control);
                if (name != null) AppliedValues[name] = control.Text;
            }
        }

        private static IEnumerable<Control> AllControls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));
        }
    }

    public class StructuresExtender
    {
        private static readonly ConditionalWeakTable<object, string> AttributeNames = new ConditionalWeakTable<object, string>();

        /// <summary>Binds the control to the dialog attribute of that name.</summary>
        public void SetAttributeName(object component, string attributeName)
        {
            AttributeNames.Remove(component);
            AttributeNames.Add(component, attributeName);
        }

        internal static string AttributeNameOf(object component)
        {
            string attributeName;
            return AttributeNames.TryGetValue(component, out attributeName) ? attributeName : null;
        }
    }
}
