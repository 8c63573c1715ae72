/*
 * Renders a text input named after the asp-for property and a script that turns it into an
 * ionRangeSlider control, using the tag's min, max, step, skin and type settings. The starting
 * handle positions come from the attributes unless the model holds two values separated by ';'.
 * Both positions are then clamped to Min and Max. The grid, drag interval, prefix and change
 * callback options are added to the script only when set.
 */
using CyveNorUtilitiesNetCore.Extensions;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.Text.Encodings.Web;
using static SyreRa.Bootstrap.SliderTagHelper;

namespace SyreRa.Bootstrap
{
    /// <summary>
    /// FROM CODE
    /// $("#range").ionRangeSlider({
    ///    type: 'double',
    ///    skin: 'flat',
    ///    min: 0,
    ///    max: 600,
    ///    from: 200,
    ///    step: 200
    /// });
    /// </summary>
    [HtmlTargetElement("slider-control", Attributes = "min,max,asp-for")]
    public class SliderTagHelper : TagHelper
    {

        private const string ForAttributeName = "asp-for";

        public double Min { get; set; } = 1;
        public double Max { get; set; } = 100;

        [HtmlAttributeName(ForAttributeName)]
        public ModelExpression For { get; set; }
        public SliderTypes Type { get; set; } = SliderTypes.singleSlider;
        /// <summary>
        /// Raised to Min in Process whenever it is below it, so the default 0 becomes 1 under the
        /// default Min.
        /// </summary>
        public double From { get; set; } = 0;
        /// <summary>
        /// double.MinValue means the attribute was not given; Process then replaces it with Max.
        /// </summary>
        public double To { get; set; } = double.MinValue;
        public double Step { get; set; } = 1;
        public Skins Skin { get; set; } = Skins.round;
        public bool Grid { get; set; }
        public bool DragInterval { get; set; }
        public string Prefix { get; set; }
        public string OnClientChange { get; set; }

        public override void Process(TagHelperContext context, TagHelperOutput output)
        {

            // An empty tag name drops the slider-control tag itself, leaving only the input and
            // the script.
            output.TagName = "";

            TagBuilder inputElem = new TagBuilder("input");
            inputElem.Attributes.Add("type", "text");
            inputElem.Attributes.Add("name", For.Name);
            // The id is sanitized from the name with '_' as the replacement character, e.g.
            // Filter.Price becomes Filter_Price; the script selects the input by this id.
            inputElem.GenerateId(For.Name, "_");
            inputElem.AddCssClass("js-range-slider");
            output.PreContent.AppendHtml(inputElem.RenderStartTag()).AppendHtml("\r\n");

            if (To == double.MinValue) To = Max;

            // Splitting a string that contains ';' always yields at least two parts, so slider[1]
            // exists. Each part replaces From or To only when IsNumeric accepts it; e.g. a model
            // value "200;400" gives From 200 and To 400.
            if (!String.IsNullOrWhiteSpace(For.Model?.ToString()) && For.Model.ToString().IndexOf(";") > -1)
            {
                var slider = For.Model.ToString().Split(";");
                if (slider[0].IsNumeric())
                    From = slider[0].ToInt();

                if (slider[1].IsNumeric())
                    To = slider[1].ToInt();
            }

            // Clamping runs after the model is read, so model values outside the range are pulled
            // back as well.
            if (From < Min) From = Min;
            if (To > Max) To = Max;

            // Skin is written by its enum member name, so renaming a member changes the generated
            // script. Type is written as ion.rangeSlider's 'single' or 'double'.
            var script = $@"<script type='text/javascript'>
                                 $('#{inputElem.Attributes["id"]}').ionRangeSlider({{
                                 type: '{(Type == SliderTypes.doubleSlider ? "double" : "single")}'
                                ,min: '{Min}'
                                ,max: '{Max}'
                                ,from: '{From}'
                                ,to: '{To}'
                                ,step: '{Step}' 
                                ,skin: '{Skin}'";


            // OnClientChange is treated as a function name and called without arguments from the
            // slider's onFinish callback.
            if (!String.IsNullOrWhiteSpace(OnClientChange)) script += ",onFinish: function (data) {" + OnClientChange + "();}";

            // The bool is written through string interpolation, so the option value is the quoted
            // string 'True'.
            if (Grid)
                script += $",grid: '{Grid}'";

            if (DragInterval)
                script += $",drag_interval: '{DragInterval}'";

            if (!String.IsNullOrWhiteSpace(Prefix))
                script += ",prefix: '" + JavaScriptEncoder.Default.Encode(Prefix) + "'";

            script += "                            });\r\n";
            script += "</script>";
            output.PostElement.AppendHtml(script).AppendHtml("\r\n");

            // Clears the tag's own attributes (min, max, asp-for and the others) so none of them
            // are written with the output.
            output.Attributes.Clear();


        }
        /// <summary>
        /// doubleSlider makes the script use the 'double' type; any other value uses 'single'.
        /// </summary>
        public enum SliderTypes
        {
            singleSlider, doubleSlider
        }

        public enum Skins
        {
            flat, round, big, modern, sharp, square
        }
    }
}
