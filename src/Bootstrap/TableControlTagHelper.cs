/*
 * Renders a sortable HTML table as a Razor tag helper, with hidden inputs that carry the current
 * sort field, the sort direction and the requested new sort field for the enclosing form. Process
 * first builds per-instance ids from Id and emits the hidden inputs through InputTagHelper. It
 * then writes a header cell per column, where each sortable header becomes a button built by
 * CreateSortButton, and one clickable row per Data item. With POST the buttons target the "sort"
 * page handler through FormActionTagHelper; with GET a jQuery onclick fills the hidden inputs
 * before the form submits. Process must set the id fields before CreateSortButton reads them.
 */
using CyveNorUtilitiesNetCore.Extensions;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Mvc.TagHelpers;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Razor.TagHelpers;
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

namespace SyreRa.Bootstrap
{

    /// <summary>
    /// ##Ejemplo
    /// <![CDATA[
    /// <table-control class="bg-default-200" data="@Model.Data" asp-sort-field-for="SortField" asp-sort-direction-for="SortDirection" sort-enabled="true">
    /// </table-control>
    /// ]]>
    /// </summary>
    [HtmlTargetElement("table-control")]
    [RestrictChildren("item")]
    public class TableControlTagHelper : TagHelper
    {
        /// <summary>
        /// Markup attribute names that bind the two ModelExpression properties, so the page passes
        /// model expressions rather than plain strings.
        /// </summary>
        private const string SortFieldForAttributeName = "asp-sort-field-for";
        private const string SortDirectionForAttributeName = "asp-sort-direction-for";


        /// <summary>
        /// Injected services are handed to the inner built-in tag helpers so the hidden inputs and
        /// form actions are generated the same way as standard markup.
        /// </summary>
        private readonly IHtmlGenerator _htmlGenerator;
        private readonly IUrlHelperFactory _urlHelperFactory;

        [ViewContext]
        public ViewContext ViewContext { get; set; }

        /// <summary>
        /// Entrega informacion de la vista.
        /// </summary>
        [ViewContext]
        [HtmlAttributeNotBound]
        public ViewContext viewContext { get; set; }

        /// <summary>
        /// Columnas de la tabla.
        /// </summary>
        public List<TableColumn> Columns { get; set; } = new List<TableColumn>();

        /// <summary>
        /// Entrega la data para ser desplegada.
        /// </summary>
        public List<object> Data { get; set; }

        /// <summary>
        /// Indica si ocuparemos sort.
        /// </summary>
        public bool SortEnabled { get; set; } = false;

        /// <summary>
        /// Indica cual de las columnas queremos ordenar.
        /// </summary>
        [HtmlAttributeName(SortFieldForAttributeName)]
        public ModelExpression SortFieldFor { get; set; }

        /// <summary>
        /// Indica la direccion de ordenamiento.
        /// </summary>
        [HtmlAttributeName(SortDirectionForAttributeName)]
        public ModelExpression SortDirectionFor { get; set; }

        /// <summary>
        /// Es la clase que ocuparemos para crear el boton de sort.
        /// </summary>
        public string SortButtonClass { get; set; }

        /// <summary>
        /// Metodo para el envio del form.
        /// </summary>
        public FormMethod FormMethod { get; set; } = FormMethod.Post;

        /// <summary>
        /// Composite format string for each row's link, filled by string.Format with the escaped
        /// values named in ClickUrlParameters; string.Format throws when this is null, so it must
        /// be set whenever Data has items.
        /// </summary>
        public string ClickUrlFormat { get; set; }

        /// <summary>
        /// Parametros para el click de la tabla.
        /// EJ: 
        /// - ClickUrlFormat = "RegistroInicial?id={0}&anho={1}"
        /// - ClickUrlParameters = {"id","anho"}
        /// </summary>
        public List<string> ClickUrlParameters { get; set; } = new List<string>();

        /// <summary>
        /// When set, prefixes the hidden input ids and the GET handler value, e.g. Id "grid" gives
        /// "grid_newSortField", "grid_handler" and "grid_Sort", so two tables on one page do not
        /// clash.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Index de la linea que se esta procesando
        /// </summary>
        internal int _CurrentProcessingIndex { get; set; } = -1;

        /// <summary>
        /// Per-call state written at the start of Process and read by CreateSortButton's GET
        /// script, so the button must be built after these are set.
        /// </summary>
        private string idPrefix = "";
        private string hiddenNewSortFieldId = "";
        private string hiddenHandlerId = "";
        private string hiddenHandlerValue = "";

        public TableControlTagHelper(IHtmlGenerator htmlGenerator, IUrlHelperFactory urlHelperFactory)
        {
            _htmlGenerator = htmlGenerator;
            _urlHelperFactory = urlHelperFactory;
        }

        /// <summary>
        /// Builds one header button; in POST mode FormActionTagHelper adds a formaction to the
        /// given page handler with a newsortfield route value, and in GET mode an onclick script
        /// copies the field name into the hidden newSortField input and turns the handler input
        /// into a "handler" field before the default submit.
        /// </summary>
        private TagHelperOutput CreateSortButton(string pageHandler, string sortFieldName, string buttonContent)
        {
            var labelTagHelper = new LabelTagHelper(_htmlGenerator) { ViewContext = viewContext };
            var attributes = new TagHelperAttributeList
            {
                { "class", "btn btn-link " + SortButtonClass}
            };
            // The child-content delegate returns empty content because the button text is set
            // directly on output.Content below.
            var output = new TagHelperOutput("button",
                                               attributes,
                                               (cachedResult, encoder) =>
                                                   Task.Factory.StartNew<TagHelperContent>(() =>
                                                                      new DefaultTagHelperContent()));
            var context = new TagHelperContext(new TagHelperAttributeList() { },
                                              new Dictionary<object, object>(),
                                              Guid.NewGuid().ToString());

            output.Content.SetHtmlContent(new HtmlString(buttonContent));

            labelTagHelper.Process(context, output);

            // POST uses the URL in formaction, while GET cannot carry it, so the values travel
            // through hidden inputs instead.
            if (FormMethod == FormMethod.Post)
            {
                var formActionTagHelper = new FormActionTagHelper(_urlHelperFactory) { ViewContext = viewContext };
                formActionTagHelper.PageHandler = pageHandler;
                formActionTagHelper.RouteValues.Add("newsortfield", sortFieldName);

                formActionTagHelper.Process(context, output);
            }
            else
            {
                // Example with Id "grid" and field "Name": sets #grid_newSortField to "Name",
                // renames #grid_handler to name="handler" and gives it "grid_Sort", so the query
                // string selects that handler.
                output.Attributes.Add("onclick", new HtmlString("javascript:$('#" + hiddenNewSortFieldId + "').val('" + sortFieldName + "');$('#" + hiddenHandlerId + "').attr('name','handler');$('#" + hiddenHandlerId + "').val('" + hiddenHandlerValue + "');"));
            }
            return output;
        }

        /// <summary>
        /// Generates a hidden input whose name, id and value come from the given expression,
        /// letting the current sort state round-trip on submit.
        /// </summary>
        private TagHelperOutput CreateHiddenInput(ModelExpression hiddenFor)
        {
            var inputTagHelper = new InputTagHelper(_htmlGenerator) { ViewContext = viewContext };
            inputTagHelper.InputTypeName = "hidden";
            inputTagHelper.For = hiddenFor;

            var attributes = new TagHelperAttributeList
            {
                { "type", "hidden" }
            };

            var output = new TagHelperOutput("input",
                                                new TagHelperAttributeList(),
                                                (cachedResult, encoder) =>
                                                    Task.Factory.StartNew<TagHelperContent>(() =>
                                                                       new DefaultTagHelperContent()));
            var context = new TagHelperContext(attributes,
                                              new Dictionary<object, object>(),
                                              Guid.NewGuid().ToString());

            inputTagHelper.Process(context, output);

            return output;
        }

        public override void Process(TagHelperContext context, TagHelperOutput output)
        {
            this.idPrefix = (this.Id != null ? this.Id + "_" : "");
            hiddenNewSortFieldId = this.idPrefix + "newSortField";
            hiddenHandlerId = this.idPrefix + "handler";
            hiddenHandlerValue = this.idPrefix + "Sort";

            // Explorer over an empty string, used so the GET handler input starts empty and only
            // gets its name and value from the sort button script.
            var explorer = this.SortFieldFor.ModelExplorer.GetExplorerForModel("");

            // Clearing the tag name replaces the table-control element with the generated markup.
            output.TagName = "";
            output.Content.AppendHtml(CreateHiddenInput(SortFieldFor));
            output.Content.AppendHtml(CreateHiddenInput(SortDirectionFor));
            // Named newSortField but built on the sort field's explorer, so it starts holding the
            // current sort field and only a sort button changes it.
            output.Content.AppendHtml(CreateHiddenInput(new ModelExpression(hiddenNewSortFieldId, SortFieldFor.ModelExplorer)));

            if (FormMethod == FormMethod.Get)
            {
                output.Content.AppendHtml(CreateHiddenInput(new ModelExpression(hiddenHandlerId, explorer)));
            }

            // The class written on the tag helper element is moved onto the generated table after
            // the fixed "table" class.
            var tableClass = output.Attributes["class"]?.Value?.ToString() ?? "";
            output.Content.AppendHtml("<table class=\"table " + tableClass + "\"><thead><tr>");
            for (int i = 0; i < this.Columns.Count; i++)
            {
                output.Content.AppendHtml(" <th class=\"text-center align-middle text-nowrap\" scope=\"col\">");
                var title = this.Columns[i].HeaderText;
                if (SortEnabled)
                {
                    // Comparison is case-insensitive, e.g. model value "Name" matches a column
                    // whose FieldName is "name"; SortFieldName takes precedence over FieldName
                    // when both are present.
                    var currentSortField = this.SortFieldFor?.Model?.ToString()?.ToLower();
                    var columnSortField = (this.Columns[i].SortFieldName?.ToLower() ?? this.Columns[i].FieldName?.ToLower());
                    if (currentSortField == columnSortField)
                        title = $"{title} <i class=\"fas {(this.SortDirectionFor?.Model?.ToString()?.ToLower() != "asc" ? "fa-caret-down" : "fa-caret-up")}\"></i>";
                    // The title goes into the button as raw HTML so the icon markup renders,
                    // whereas the unsorted branch below HTML-encodes HeaderText.
                    output.Content.AppendHtml(CreateSortButton("sort", this.Columns[i].SortFieldName ?? this.Columns[i].FieldName, title));
                }
                else
                {
                    output.Content.Append(this.Columns[i].HeaderText);
                }
                output.Content.AppendHtml(" </th>");
            }
            output.Content.AppendHtml("</tr></thead>");
            output.Content.AppendHtml("<tbody>");

            if (Data != null)
            {
                for (int i = 0; i < Data.Count; i++)
                {
                    // Each property value is URL-escaped and a null value stays null, which
                    // string.Format writes as empty; e.g. format "RegistroInicial?id={0}&anho={1}"
                    // with values 7 and "a b" gives "RegistroInicial?id=7&anho=a%20b".
                    var clickUrlParams = new string[ClickUrlParameters.Count];
                    for (var j = 0; j < ClickUrlParameters.Count; j++)
                    {
                        var paramValue = Data[i].GetPropertyValue(ClickUrlParameters[j])?.ToString();
                        clickUrlParams[j] = paramValue != null ? Uri.EscapeDataString(paramValue) : null;
                    }
                    var clickUrl = string.Format(ClickUrlFormat, clickUrlParams);
                    // The URL is JavaScript-encoded for the string literal and then HTML-encoded
                    // for the attribute, in that order so the browser decodes it back correctly.
                    output.Content.AppendHtml("  <tr style=\"cursor: pointer;\" onclick=\"window.location='" + HtmlEncoder.Default.Encode(JavaScriptEncoder.Default.Encode(clickUrl)) + "'\">");
                    for (int j = 0; j < Columns.Count; j++)
                    {
                        // Columns without a FieldName still got a header cell but produce no body
                        // cell, so such rows have fewer cells than the header.
                        if (!string.IsNullOrWhiteSpace(Columns[j].FieldName))
                        {
                            output.Content.AppendHtml("<td class=\"align-middle text-center\">");
                            // Append HTML-encodes the value, and a null property value gives an
                            // empty cell.
                            output.Content.Append(Data[i].GetPropertyValue(Columns[j].FieldName)?.ToString());
                            output.Content.AppendHtml("</td>");
                        }
                    }
                    output.Content.AppendHtml("  </tr>");
                }
            }
            output.Content.AppendHtml("</table>");
        }
    }

    /// <summary>
    /// Describes one column: HeaderText fills the header, FieldName names the property read from
    /// each data item, and SortFieldName, when set, is the value sent for sorting in place of
    /// FieldName.
    /// </summary>
    public class TableColumn
    {
        /// <summary>
        /// Nombre que se despliega en la Columna.
        /// EJ: TH
        /// </summary>
        public string HeaderText { get; set; }

        /// <summary>
        /// Nombre de la propiedad (data).
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// Este es el campo que ocuparemos en el sort 
        /// </summary>
        public string SortFieldName { get; set; }
    }
}
