/*
 * Renders a button-triggered dropdown menu whose entries come from item children of
 * drop-down-control. The parent stores itself in context.Items under "Parent" and then awaits its
 * child content. Each child reads the parent's SelectedIndex and ItemTextClass from there and
 * advances the parent's shared counter. The item whose zero-based position equals SelectedIndex
 * gets the active class.
 */
using System;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.TagHelpers;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace SyreRa.Bootstrap
{
    [HtmlTargetElement("drop-down-control")]
    [RestrictChildren("item")]
    public class DropDownTagHelper : TagHelper
    {
        /// <summary>
        /// Starts at -1, so the first child's increment yields index 0; each drop-down-control
        /// instance counts its own items.
        /// </summary>
        internal int _CurrentProcessingIndex { get; set; } = -1;
        public string Text { get; set; }
        /// <summary>
        /// Zero-based position of the item to mark active; the default 0 marks the first item.
        /// </summary>
        public int SelectedIndex { get; set; }
        public string ItemTextClass { get; set; }
        public string Style { get; set; }

        public async override Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            output.TagName = "div";
            output.Attributes.Add("class", "dropdown");

            output.PreContent.AppendHtml($@"<button class=""btn btn-secondary dropdown-toggle"" style=""{(Style == null ? "" : HtmlEncoder.Default.Encode(Style))}"" type=""button"" id=""dropdownMenuButton"" data-toggle=""dropdown"" aria-haspopup=""true"" aria-expanded=""false"">");
            output.PreContent.AppendHtml(Text);
            output.PreContent.AppendHtml($@"</button>");

            output.PreContent.AppendHtml($@"<div class=""dropdown-menu"" aria-labelledby=""dropdownMenuButton"">");
            output.PostElement.AppendHtml($@"</div>");

            // Children find their parent through this entry, so it has to be set before the child
            // content runs below.
            context.Items["Parent"] = this;
            // Awaiting here runs the item helpers now, after the parent entry is in place, so
            // their counter increments happen in document order.
            await output.GetChildContentAsync();

        }

    }

    [HtmlTargetElement("item", ParentTag = "drop-down-control")]
    public class ChildDropDownTagHelper : TagHelper
    {
        public string Text { get; set; }
        public bool Selected { get; set; }

        public override void Process(TagHelperContext context, TagHelperOutput output)
        {
            // ParentTag guarantees this item sits directly inside drop-down-control, whose helper
            // stored itself under "Parent".
            DropDownTagHelper parent = (DropDownTagHelper)context.Items["Parent"];
            parent._CurrentProcessingIndex++;

            var css = "dropdown-item";

            output.TagName = "a";
            output.Attributes.Add("class", css + " " + parent.ItemTextClass);
            output.Attributes.Add("href", "#");
            output.Content.Append(Text);

            // Example: with SelectedIndex 2, the counter reaches 0, 1, 2 on the first three items,
            // so only the third gets active.
            if (parent.SelectedIndex == parent._CurrentProcessingIndex)
                output.AddClass("active", HtmlEncoder.Default);

            // Forces an explicit closing tag, so a self-closed item still renders as a full anchor
            // around its text.
            output.TagMode = TagMode.StartTagAndEndTag;
        }
    }
}
