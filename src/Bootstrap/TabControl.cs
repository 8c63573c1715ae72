/*
 * Renders a Bootstrap tab strip whose item children become nav links, and keeps a selected value
 * in a hidden input named after the asp-for property. TabControl writes that hidden input, a
 * script that copies the shown tab's value attribute into it, and the ul wrapper. It then stores
 * itself in context.Items under "Parent". Each ChildTabTagHelper reads that parent and advances
 * its shared counter. An item is marked active when the model equals its zero-based position or
 * when Selected is set, and a Selected item also overwrites the hidden input's value.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.Text.Encodings.Web;

namespace SyreRa.Bootstrap
{
    [HtmlTargetElement("tab-control", Attributes = ForAttributeName)]
    [RestrictChildren("item")]

    public class TabControl : TagHelper
    {
        private const string ForAttributeName = "asp-for";
        /// <summary>
        /// Starts at -1 so the first item's increment yields 0, matching the zero-based model
        /// values items compare against.
        /// </summary>
        internal int _CurrentProcessingIndex { get; set; } = -1;
        /// <summary>
        /// Created only when asp-for names a property; ChildTabTagHelper writes a Selected item's
        /// Value into it.
        /// </summary>
        internal TagBuilder hidden;
        [HtmlAttributeName(ForAttributeName)]
        public ModelExpression For { get; set; }

        public string ItemTextClass { get; set; }
        public string SelectedItemStyle { get; set; }
        public string Style { get; set; }
        public string Id { get; set; }

        public override void Process(TagHelperContext context, TagHelperOutput output)
        {
            output.TagName = "div";

            if (For != null && !String.IsNullOrWhiteSpace(For.Name))
            {
                hidden = new TagBuilder("input");
                hidden.Attributes.Add("type", "hidden");
                hidden.Attributes.Add("name", For.Name);
                // Seeds the hidden value from the model, e.g. 2 when the model is 2, before any
                // Selected item replaces it.
                hidden.Attributes.Add("value", For.Model?.ToString());
                output.PreContent.AppendHtml(hidden.RenderStartTag()).AppendHtml("\r\n");

                // On Bootstrap's shown.bs.tab event, copies the shown link's value attribute into
                // the hidden input; links are matched by the tab-name attribute the items add.
                var script = $@"<script type=""text/javascript"">
                                    $('a[data-toggle=""tab""][tab-name=""{For.Name}""]').on('shown.bs.tab', function (e) {{
                                        $('input[name=\'{For.Name}\']').val(e.target.attributes[""value""].value);
                                    }});
                                </script>";
                output.PostElement.AppendHtml(script).AppendHtml("\r\n");
            }

            TagBuilder tabList = new TagBuilder("ul");
            tabList.AddCssClass("nav nav-tabs");
            tabList.Attributes.Add("style", Style);
            tabList.Attributes.Add("role", "tablist");
            output.PreContent.AppendHtml(tabList.RenderStartTag());
            output.PostContent.AppendHtml(tabList.RenderEndTag());
            
            // Item helpers cast this entry back to TabControl to reach For, the counter and the
            // hidden input.
            context.Items["Parent"] = this;
        }
    }

    [HtmlTargetElement("item", ParentTag = "tab-control")]
    public class ChildTabTagHelper : TagHelper
    {
        public string Text { get; set; }
        public string Value { get; set; }
        public bool Selected { get; set; }
        public string Url { get; set; }

        public override void Process(TagHelperContext context, TagHelperOutput output)
        {
            TabControl parent = (TabControl)context.Items["Parent"];
            // Advanced before the active check, so the first item compares as position 0.
            parent._CurrentProcessingIndex++;
            output.TagName = "li";
            output.Attributes.Add("class", "nav-item");

            TagBuilder anchor = new TagBuilder("a");
            var cssClass = "nav-link";


            // parent.For is always set here, because tab-control is only matched when asp-for is
            // present.
            if (parent.For.Model != null && !String.IsNullOrWhiteSpace(parent.For.Name))
            {
                // tab-name ties the link to this control's script; it is only added when the model
                // is non-null, so with a null model the script's selector matches none of the
                // links.
                anchor.Attributes.Add("tab-name", parent.For.Name);
            }

            // Written once per item, so a control with three items emits the same style block
            // three times.
            if (!String.IsNullOrWhiteSpace(parent.SelectedItemStyle))
                output.PreContent.AppendHtml("<style> .active{" + parent.SelectedItemStyle + "}</style>");

            // The model must be an int, or null for no active item. An item is active when the
            // model equals its zero-based position.
            if ((int?)parent.For.Model == parent._CurrentProcessingIndex)
            {
                cssClass += " active";
            }

            anchor.AddCssClass(cssClass + " " + parent.ItemTextClass);
            anchor.Attributes.Add("data-toggle", $"tab");
            anchor.Attributes.Add("role", $"tab");

            // The value attribute is what the shown.bs.tab script copies into the hidden input.
            if (!String.IsNullOrWhiteSpace(Value))
                anchor.Attributes.Add("value", Value);

            if (String.IsNullOrWhiteSpace(Url))
                anchor.Attributes.Add("href", "#");
            else
                anchor.Attributes.Add("href", Url);

            // Selected adds active independently of the model comparison; the last Selected item
            // processed sets the hidden input's value.
            if (Selected)
            {
                anchor.AddCssClass("active");
                parent.hidden.Attributes["value"] = Value;
            }

            anchor.InnerHtml.Append(Text);
            // Places the anchor inside the li, replacing whatever child content the item tag had.
            output.Content.SetHtmlContent(anchor);
            // Forces an explicit closing tag, so a self-closed item still renders as a complete
            // li.
            output.TagMode = TagMode.StartTagAndEndTag;
        }
    }
}
