/*
 * Builds a fixed-size modal form with a label and a text box for each attribute name, binds each
 * box to that name through StructuresExtender, and adds OK and Cancel buttons. OK applies the
 * boxes' text and then ends the dialog with DialogResult.OK; Cancel, Escape or closing the window
 * ends it without calling Apply.
 */
using System;
using System.Windows.Forms;
using Tekla.Structures.Dialog;

namespace WX_PKLDLL
{
    /// <summary>
    /// The plug-in's dialog: one box for each PluginData field, bound by its attribute name. OK
    /// applies the typed values, which Tekla Structures then puts into PluginData by those names.
    /// </summary>
    public class WX_PKL : PluginFormBase
    {
        #region Fields
        /// <summary>
        /// These must equal the StructuresField names of PluginData, because the applied values are
        /// looked up by them; their order is the rows' top-to-bottom order.
        /// </summary>
        private static readonly string[] AttributeNames = { "fx", "dist1", "dist2", "dist3", "ex1", "ex2" };
        private readonly StructuresExtender structuresExtender = new StructuresExtender();
        #endregion
        #region Constructor
        public WX_PKL()
        {
            Text = "WX_PKL";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new System.Drawing.Size(220, 40 + AttributeNames.Length * 28);
            for (int i = 0; i < AttributeNames.Length; i++)
            {
                Controls.Add(new Label { Text = AttributeNames[i], Left = 10, Top = 13 + i * 28, Width = 60 });
                var box = new TextBox { Name = AttributeNames[i], Left = 80, Top = 10 + i * 28, Width = 130 };
                structuresExtender.SetAttributeName(box, AttributeNames[i]);
                Controls.Add(box);
            }
            var top = 10 + AttributeNames.Length * 28;
            var ok = new Button { Text = "OK", Left = 50, Top = top, Width = 75 };
            var cancel = new Button { Text = "Cancel", Left = 135, Top = top, Width = 75 };
            ok.Click += OkClicked;
            cancel.Click += (sender, e) => Close();
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }
        #endregion
        #region Event handlers
        private void OkClicked(object sender, EventArgs e)
        {
            // Apply comes first so the values are recorded before the form closes and the caller
            // reads them.
            Apply();
            DialogResult = DialogResult.OK;
            Close();
        }
        #endregion
    }
}
