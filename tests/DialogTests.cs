/*
 * One xUnit test fills the WX_PKL dialog's controls by control name, clicks its accept button and
 * expects AppliedValues to equal exactly the typed name-to-text map, empty ex2 included.
 */
using System.Collections.Generic;
using Xunit;

namespace WX_PKLDLL.Tests
{
    public class DialogTests
    {
        [Fact]
        public void OkAppliesTheTypedValuesByFieldName()
        {
            var typed = new Dictionary<string, string>
            {
                { "fx", "1" }, { "dist1", "500" }, { "dist2", "400" }, { "dist3", "30" }, { "ex1", "300" }, { "ex2", "" },
            };
            var dialog = new WX_PKL();
            dialog.Show();
            foreach (var pair in typed) dialog.Controls[pair.Key].Text = pair.Value;

            dialog.AcceptButton.PerformClick();

            Assert.Equal(typed, dialog.AppliedValues);
        }
    }
}
