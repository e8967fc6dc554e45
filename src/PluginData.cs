/*
 * Holds the plugin's input values; Tekla Structures fills each field from the dialog attribute
 * whose name matches its StructuresFieldAttribute string.
 */
namespace WX_PKLDLL
{
    using System.Windows.Forms;
    using Tekla.Structures.Dialog;
    using Tekla.Structures.Model;
    using Tekla.Structures.Model.UI;
    using Tekla.Structures.Plugins;

    public class PluginData
    {
        #region doc.txtにてpluginのデータを呼び出せるサンプル

        /// <summary>
        /// The only integer input; the five fields below all hold doubles, so their dialog
        /// attributes must carry numeric values.
        /// </summary>
        [StructuresFieldAttribute("fx")]
        public int fx;
        [StructuresFieldAttribute("dist1")]
        public double dist1;
        [StructuresFieldAttribute("dist2")]
        public double dist2;
        [StructuresFieldAttribute("dist3")]
        public double dist3;
        [StructuresFieldAttribute("ex1")]
        public double ex1;
        [StructuresFieldAttribute("ex2")]
        public double ex2;
        #endregion


    }
}
