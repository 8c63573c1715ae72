/*
 * Adds boolean switches to input, select and button elements that carry asp-for. Setting
 * asp-is-disabled, asp-is-autofocus or asp-is-required to true writes the matching HTML attribute.
 * Process overrides the base input helper's and does not call it, so this helper only adds these
 * attributes.
 */
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.TagHelpers;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace SyreRa
{
    [HtmlTargetElement("input", Attributes = ForAttributeName)]
    [HtmlTargetElement("select", Attributes = ForAttributeName)]
    [HtmlTargetElement("button", Attributes = ForAttributeName)]
    public class FormFieldExtensionsTagHelper : InputTagHelper
    {
        private const string ForAttributeName = "asp-for";

        [HtmlAttributeName("asp-is-disabled")]
        public bool IsDisabled { get; set; }

        [HtmlAttributeName("asp-is-autofocus")]
        public bool IsAutofocus { get; set; }

        [HtmlAttributeName("asp-is-required")]
        public bool IsRequired { get; set; }

        public FormFieldExtensionsTagHelper(IHtmlGenerator generator) : base(generator)
        {

        }
        public override void Process(TagHelperContext context, TagHelperOutput output)
        {
            // Each attribute takes its own name as value, e.g. disabled="disabled". A false switch
            // removes nothing, so an attribute already written in markup stays.
            if (IsDisabled)
                output.Attributes.Add("disabled", "disabled");

            if (IsAutofocus)
                output.Attributes.Add("autofocus", "autofocus");

            if (IsRequired)
                output.Attributes.Add("required", "required");
        }
    }
}
