/*
 * Runs single tag helpers outside Razor by building their TagHelperContext and TagHelperOutput by
 * hand, then writes the output with the default HTML encoder and checks the markup. For builds a
 * ModelExpression from a name and a value, so each test picks the bound model directly. Helpers
 * that share one items dictionary can pass state from a parent to its children, as the tab test
 * does. The app from WebApplicationFactory is used only for its services, which the table helper
 * needs.
 */
using System.Text.Encodings.Web;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Razor.TagHelpers;
using Microsoft.Extensions.DependencyInjection;
using SyreRa.Bootstrap;

namespace SyreRa.Tests
{
    /// <summary>
    /// The rules the jobs rest on, where the example's fixed values cannot reach them: each tag
    /// helper is run with its context and output, as the runtime does.
    /// </summary>
    public class RuleTests : IClassFixture<WebApplicationFactory<Program>>
    {
        /// <summary>
        /// Metadata comes from the runtime type alone; no attributes are read.
        /// </summary>
        private static readonly EmptyModelMetadataProvider Metadata = new EmptyModelMetadataProvider();
        private readonly IServiceProvider _services;

        public RuleTests(WebApplicationFactory<Program> factory)
        {
            _services = factory.Services;
        }

        /// <summary>
        /// A null model has no type, so the metadata falls back to object.
        /// </summary>
        private static ModelExpression For(string name, object model) =>
            new ModelExpression(name, Metadata.GetModelExplorerForType(model?.GetType() ?? typeof(object), model));

        /// <summary>
        /// Process runs synchronously here, and child content always resolves to empty. The items
        /// dictionary becomes the context's Items, through which nested helpers share state.
        /// </summary>
        private static TagHelperOutput Run(TagHelper helper, string tagName, Dictionary<object, object> items)
        {
            var context = new TagHelperContext(new TagHelperAttributeList(), items, "id");
            var output = new TagHelperOutput(tagName, new TagHelperAttributeList(),
                (useCachedResult, encoder) => Task.FromResult<TagHelperContent>(new DefaultTagHelperContent()));
            helper.Process(context, output);
            return output;
        }

        private static string Render(TagHelper helper, string tagName = "x", Dictionary<object, object> items = null) =>
            Html(Run(helper, tagName, items ?? new Dictionary<object, object>()));

        private static string Html(TagHelperOutput output)
        {
            using var writer = new StringWriter();
            output.WriteTo(writer, HtmlEncoder.Default);
            return writer.ToString();
        }

        private static string Pager(int currentPage, int totalPages, string baseUrl = "http://h/p")
        {
            return Render(new PagerTagHelper { CurrentPage = currentPage, TotalPages = totalPages, BaseUrl = baseUrl, PageParamName = "page" });
        }

        /// <summary>
        /// Collects the text of each titled link in order, page numbers and "..." alike, such as
        /// "1,...,20,21".
        /// </summary>
        private static string Links(string html) =>
            string.Join(",", Regex.Matches(html, "title=\"[^\"]*\"[^>]*>([^<]*)</a>").Select(m => m.Groups[1].Value));

        /// <summary>
        /// Collects the page numbers that the arrow links point to, meaning links with an
        /// aria-label after the href.
        /// </summary>
        private static string Arrows(string html) =>
            string.Join(",", Regex.Matches(html, "page=(\\d+)\" aria-label").Select(m => m.Groups[1].Value));

        [Fact]
        public async Task DropDownWaitsForItsChildContent()
        {
            // The child content task completes only at SetResult, so ProcessAsync must still be
            // pending until then.
            var childContent = new TaskCompletionSource<TagHelperContent>();
            var output = new TagHelperOutput("drop-down-control", new TagHelperAttributeList(), (useCachedResult, encoder) => childContent.Task);
            var rendering = new DropDownTagHelper().ProcessAsync(new TagHelperContext(new TagHelperAttributeList(), new Dictionary<object, object>(), "id"), output);

            Assert.False(rendering.IsCompleted);
            childContent.SetResult(new DefaultTagHelperContent());
            await rendering;
        }

        [Fact]
        public void PagerShowsTheBlockThatHoldsTheCurrentPage()
        {
            // For page 23 of 35 the expected block runs from 20 to 29, between the first and last
            // pages and the ellipses. The arrows go ten back, one back, one on and ten on: 13, 22,
            // 24, 33.
            var html = Pager(23, 35);
            Assert.Equal("1,...,20,21,22,23,24,25,26,27,28,29,...,35", Links(html));
            Assert.Equal("13,22,24,33", Arrows(html));
            Assert.Contains("<li class=\"page-item active\"><a class=\"page-link\" href=\"http://h:80/p?page=23\"", html);

            // Page 5 lies in the first block, so there is no leading ellipsis.
            html = Pager(5, 35);
            Assert.Equal("1,2,3,4,5,6,7,8,9,10,...,35", Links(html));
        }

        [Fact]
        public void PagerClampsPagesAndArrows()
        {
            // Page 0 is expected to show as page 1, and arrows held inside 1 to 5 give 1, 1, 2, 5.
            // Doubled slashes collapse, and the existing x=1 query is kept with page appended.
            var html = Pager(0, 5, "http://h//a///b?x=1");

            Assert.Equal("1,2,3,4,5", Links(html));
            Assert.Equal("1,1,2,5", Arrows(html));
            Assert.Contains("<li class=\"page-item active\"><a class=\"page-link\" href=\"http://h:80/a/b?x=1&amp;page=1\"", html);
        }

        [Fact]
        public void PagerWithoutPagesOrBaseUrl()
        {
            // With zero pages no list is rendered at all.
            Assert.DoesNotContain("<ul", Pager(1, 0));

            // With an empty BaseUrl, two page links plus four arrows each get an empty href, six
            // in all.
            var html = Pager(1, 2, "");
            Assert.Equal(6, Regex.Matches(html, "href=\"\"").Count);
        }

        /// <summary>
        /// Fixes the bounds at 10 and 100 and binds the given model as Range.
        /// </summary>
        private static string Slider(SliderTagHelper slider, string model)
        {
            slider.Min = 10;
            slider.Max = 100;
            slider.For = For("Range", model);
            return Render(slider);
        }

        [Fact]
        public void SliderIgnoresNonNumericPartsAndKeepsInsideBounds()
        {
            // From "x;150" the non-numeric part is dropped and 150 is held at the max of 100. From
            // falls to the min of 10, and the expected type is single, not double.
            var script = Slider(new SliderTagHelper(), "x;150");

            Assert.Matches(@"type: 'single'\s*,min: '10'\s*,max: '100'\s*,from: '10'\s*,to: '100'", script);
            // Options that are left unset must write no setting at all.
            Assert.DoesNotContain("grid", script);
            Assert.DoesNotContain("drag_interval", script);
            Assert.DoesNotContain("prefix", script);
            Assert.DoesNotContain("onFinish", script);

            // A null model gives the full range from 10 to 100.
            Assert.Matches(@"from: '10'\s*,to: '100'", Slider(new SliderTagHelper(), null));
        }

        [Fact]
        public void SliderTakesMaxForUnsetToAndWritesOptionalSettings()
        {
            // The explicit From of 30 wins over the empty model, and the unset To takes the max of
            // 100. Booleans are written in .NET casing, as 'True'.
            var script = Slider(new SliderTagHelper { From = 30, Grid = true, DragInterval = true, Prefix = "USD ", OnClientChange = "done" }, "");

            Assert.Matches(@"from: '30'\s*,to: '100'", script);
            Assert.Contains(",onFinish: function (data) {done();}", script);
            Assert.Contains(",grid: 'True'", script);
            Assert.Contains(",drag_interval: 'True'", script);
            Assert.Contains(",prefix: 'USD '", script);

            // A dotted name keeps its dot in name but becomes an underscore in the id and in the
            // jQuery selector.
            script = Render(new SliderTagHelper { For = For("Filter.Range", "") });
            Assert.Contains("id=\"Filter_Range\" name=\"Filter.Range\"", script);
            Assert.Contains("$('#Filter_Range').ionRangeSlider", script);
        }

        [Fact]
        public void TabItemMarkedSelectedPutsItsValueInTheHiddenInput()
        {
            var items = new Dictionary<object, object>();
            // The parent must run first so the children find its state in items. Its output is
            // written only after they ran, since the selected child's value 1 replaces the model's
            // 0 in the hidden input.
            var tabs = Run(new TabControl { For = For("Tab", 0) }, "tab-control", items);
            Render(new ChildTabTagHelper { Text = "First", Value = "0" }, "item", items);
            var second = Render(new ChildTabTagHelper { Text = "Second", Value = "1", Selected = true }, "item", items);
            var html = Html(tabs);

            Assert.Contains("<input name=\"Tab\" type=\"hidden\" value=\"1\">", html);
            Assert.Matches("<a class=\"[^\"]*active[^\"]*\"[^>]*value=\"1\">Second</a>", second);

            items.Clear();
            // With a null model and no selected child, nothing is active and the hidden value is
            // empty.
            tabs = Run(new TabControl { For = For("Tab", null) }, "tab-control", items);
            Assert.DoesNotContain("active", Render(new ChildTabTagHelper { Text = "First" }, "item", items));
            Assert.Contains("<input name=\"Tab\" type=\"hidden\" value=\"\">", Html(tabs));
        }

        private TableControlTagHelper Table()
        {
            // Gives the view context request services from the app, empty view data and a form
            // context, so the generator can write inputs.
            var viewContext = new ViewContext
            {
                HttpContext = new DefaultHttpContext { RequestServices = _services },
                ViewData = new ViewDataDictionary(Metadata, new ModelStateDictionary()),
                FormContext = new FormContext()
            };
            // Both ViewContext and viewContext get the same context. The header "<Name>" tests
            // encoding, and the sort state is Name, descending.
            return new TableControlTagHelper(_services.GetRequiredService<IHtmlGenerator>(), _services.GetRequiredService<IUrlHelperFactory>())
            {
                ViewContext = viewContext,
                viewContext = viewContext,
                SortFieldFor = For("SortField", "Name"),
                SortDirectionFor = For("SortDirection", "desc"),
                Columns = new List<TableColumn> { new TableColumn { HeaderText = "<Name>", FieldName = "Name" }, new TableColumn { HeaderText = "Age", FieldName = "Age" } }
            };
        }

        [Fact]
        public void TableWithoutDataOrSortingShowsPlainHeader()
        {
            var html = Render(Table());

            // The header text is encoded, and there are no sort buttons because SortEnabled is
            // left unset.
            Assert.Contains("scope=\"col\">&lt;Name&gt; </th>", html);
            Assert.DoesNotContain("<button", html);
            // With no rows bound, nothing follows the opening tbody except the table's end.
            Assert.EndsWith("</tr></thead><tbody></table>", html);
        }

        [Fact]
        public void TableSortButtonsInGetFormFillPrefixedInputs()
        {
            var table = Table();
            table.SortEnabled = true;
            table.FormMethod = FormMethod.Get;
            table.Id = "orders";
            var html = Render(table);

            // In a GET form the handler input takes the table Id as a prefix and starts empty.
            // Clicking Age sets the new sort field, renames the input to handler and gives it
            // orders_Sort.
            Assert.Contains("<input type=\"hidden\" id=\"orders_handler\" name=\"orders_handler\" value=\"\">", html);
            Assert.Contains("onclick=\"javascript:$('#orders_newSortField').val('Age');$('#orders_handler').attr('name','handler');$('#orders_handler').val('orders_Sort');\">Age</button>", html);
            // A descending sort on Name shows the down caret.
            Assert.Contains("> <i class=\"fas fa-caret-down\"></i>", html);
        }

        [Fact]
        public void FalseFormFieldFlagsAddNothing()
        {
            // With a null constructor argument and no flags set, the input gets no added
            // attributes.
            Assert.Equal("<input></input>", Render(new FormFieldExtensionsTagHelper(null), "input"));
        }
    }
}
