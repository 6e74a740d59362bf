// Stand-in for AjaxControlToolkit, which NuGet does not serve here: the two extenders that
// dataentryeditcanalmaster.aspx uses, with only the properties that it sets.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    // A click on the popup button (caught on the document before the button's own postback, so that
    // it still works after an UpdatePanel has redrawn the button) opens the browser's date picker
    // beside it; the picked date is written into the target box in Format, and nothing is posted back.
    public class CalendarExtender : Control
    {
        public string TargetControlID { get; set; }
        public string Format { get; set; }
        public string PopupButtonID { get; set; }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            string target = NamingContainer.FindControl(TargetControlID).ClientID;
            string button = NamingContainer.FindControl(PopupButtonID).ClientID;
            Page.ClientScript.RegisterStartupScript(GetType(), ClientID,
                "document.addEventListener('click', function (e) {\n" +
                "  if (e.target.id != '" + button + "') return;\n" +
                "  e.preventDefault();\n" +
                "  e.stopPropagation();\n" +
                "  var d = document.createElement('input'), t = document.getElementById('" + target + "');\n" +
                "  d.type = 'date';\n" +
                "  d.onchange = function () {\n" +
                "    var p = d.value.split('-');\n" +
                "    t.value = '" + Format + "'.replace('yyyy', p[0]).replace('MM', p[1]).replace('dd', p[2]);\n" +
                "    d.parentNode.removeChild(d);\n" +
                "  };\n" +
                "  e.target.parentNode.insertBefore(d, e.target.nextSibling);\n" +
                "  try { d.showPicker(); } catch (x) { d.focus(); }\n" +
                "}, true);\n", true);
        }
    }

    // The watermark text shows in the target box while it is empty.
    public class TextBoxWatermarkExtender : Control
    {
        public string TargetControlID { get; set; }
        public string WatermarkText { get; set; }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ((WebControl)NamingContainer.FindControl(TargetControlID)).Attributes["placeholder"] = WatermarkText;
        }
    }
}
