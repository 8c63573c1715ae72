/*
 * Turns a select-control element into a plain select with the custom-select class, then hands it
 * to the base select tag helper for the rest of its rendering.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.TagHelpers;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System.Text.Encodings.Web;

namespace SyreRa.Bootstrap
{
    [HtmlTargetElement("select-control")]
    public class DropDownListTagHelper : SelectTagHelper
    {

        public DropDownListTagHelper(IHtmlGenerator generator) : base(generator)
        {
            
        }

        public override void Process(TagHelperContext context, TagHelperOutput output)
        {
            output.Attributes.Add("class", "custom-select");
            // The tag is renamed so the browser receives a standard select element instead of the
            // custom tag name.
            output.TagName = "select";
            base.Process(context, output);
        }
    }
}
