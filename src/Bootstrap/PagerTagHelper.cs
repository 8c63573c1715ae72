/*
 * Renders a pagination list whose links are built from BaseUrl, with the page number attached
 * under PageParamName. Process picks a window of up to MaxLinks page numbers containing the
 * current page. It adds a first-page link with an ellipsis gap before the window and an ellipsis
 * with a last-page link after it, but only when pages lie outside the window. Previous-block,
 * previous, next and next-block arrows surround everything. CreateItem and CreateArrow build the
 * list items and both rely on CreateUrl. The pager tag itself is dropped, so only the ul and its
 * items remain.
 */
using System;
using System.Text.Encodings.Web;
using System.Text.RegularExpressions;
using CyveNorUtilitiesNetCore.Web;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace SyreRa.Bootstrap
{
    [HtmlTargetElement("pager-control", Attributes = "total-pages, current-page, base-url,page-param-name")]
    public class PagerTagHelper : TagHelper
    {
        public int CurrentPage { get; set; } = 1;
        public int TotalPages { get; set; } = 1;
        /// <summary>
        /// Must be positive: it divides CurrentPage when the window start is computed, and it sets
        /// how far the block arrows jump.
        /// </summary>
        public int MaxLinks { get; set; } = 10;
        public bool HideIfEmpty { get; set; } = true;
        public string PageParamName { get; set; }
        public string BaseUrl { get; set; }
        public override void Process(TagHelperContext context, TagHelperOutput output)
        {
            // Renders when there is at least one page, or when HideIfEmpty is false; else nothing is
            // written.
            if (TotalPages > 0 || !HideIfEmpty)
            {
                // Clamped so that values below 1 behave as page 1 for the window, the arrows and
                // the active mark.
                if (CurrentPage < 1) CurrentPage = 1;

                // to remove the auto creation of div
                output.TagName = "";

                // Any class written on the pager element is encoded and appended to the ul's
                // pagination class.
                output.PreContent.SetHtmlContent($"<ul class=\"pagination {HtmlEncoder.Default.Encode(output.Attributes["class"]?.Value?.ToString() ?? "")}\">");

                // The first page of the block that holds the current page.
                var minPageLink = Math.Max(CurrentPage / MaxLinks * MaxLinks, 1);
                // Example with MaxLinks 10 and TotalPages 32: CurrentPage 25 gives 25/10*10 = 20,
                // so the window is 20 to 29. CurrentPage 5 gives 0, which is raised to 1, so the
                // window is 1 to 10.
                var maxPageLink = Math.Min(minPageLink + MaxLinks - 1, TotalPages);

                // Block arrows move MaxLinks pages and single arrows one page, both clamped at 1;
                // with CurrentPage 3 and MaxLinks 10, both point to page 1.
                output.Content.AppendHtml(CreateArrow(Math.Max(CurrentPage - MaxLinks, 1), $"Go to previous set", ArrowTypes.PreviousBlock));
                output.Content.AppendHtml(CreateArrow(Math.Max(CurrentPage - 1, 1), $"Go to previous set", ArrowTypes.Previous));

                if (minPageLink > 1)
                {
                    output.Content.AppendHtml(CreateItem(1, $"Click to go to page {1}"));
                    // Page number 0 marks a gap: CreateItem and CreateLink render it as a disabled
                    // ellipsis with no href.
                    output.Content.AppendHtml(CreateItem(0, ""));
                }

                for (int count = minPageLink; count <= maxPageLink; count++)
                {
                    output.Content.AppendHtml(CreateItem(count, $"Click to go to page {count}"));
                }

                // Example: a window ending at 29 with TotalPages 32 adds a gap and then a link to
                // page 32.
                if (maxPageLink < TotalPages)
                {
                    output.Content.AppendHtml(CreateItem(0, ""));
                    output.Content.AppendHtml(CreateItem(TotalPages, $"Click to go to page {TotalPages}"));
                }

                // Forward targets are clamped to TotalPages, so on page 32 of 32 both next arrows
                // point back to page 32.
                output.Content.AppendHtml(CreateArrow(Math.Min(CurrentPage + 1, TotalPages), $"Go to next set", ArrowTypes.Next));
                output.Content.AppendHtml(CreateArrow(Math.Min(CurrentPage + MaxLinks, TotalPages), $"Go to next set", ArrowTypes.NextBlock));

                output.PostContent.SetHtmlContent("</ul>");

                // remove attributes
                output.Attributes.Clear();
            }
            else
                output.SuppressOutput();
        }

        /// <summary>
        /// Returns an empty string when BaseUrl is blank. A positive page gives BaseUrl with runs
        /// of slashes and of backslashes in its path each collapsed to one, plus the page added
        /// under PageParamName. Zero or less gives BaseUrl with "/#" appended.
        /// </summary>
        private string CreateUrl(int currentPage)
        {
            if (!String.IsNullOrWhiteSpace(BaseUrl))
            {
                UriBuilder uriBuilder;
                if (currentPage > 0)
                {
                    uriBuilder = new UriBuilder(BaseUrl);
                    uriBuilder.Path = Regex.Replace(uriBuilder.Path, "/+", "/");
                    uriBuilder.Path = Regex.Replace(uriBuilder.Path, @"\\+", @"\");
                    uriBuilder.AddParameter(PageParamName, currentPage.ToString());
                }
                else
                    uriBuilder = new UriBuilder(BaseUrl + "/#");

                return uriBuilder.ToString();
            }
            else
                return "";
        }

        private string CreateItem(int pageNumber, string toolTip)
        {
            // Only the current page gets "active". Gap items use 0, and CurrentPage is at least 1,
            // so they never match; they get "disabled" instead.
            var stateClass = pageNumber == CurrentPage ? "active" : (pageNumber > 0 ? "" : "disabled");
            return $"<li class=\"page-item {stateClass}\">"
                                   + CreateLink(pageNumber, toolTip)
                                   + " </li>";
        }

        /// <summary>
        /// Positive pages become a numbered link with an encoded URL; any other value renders "..."
        /// with no href and an onclick that returns false, so clicking the gap does nothing.
        /// </summary>
        private string CreateLink(int pageNumber, string toolTip)
        {
            if (pageNumber > 0)
                return $"<a class=\"page-link\" href=\"{HtmlEncoder.Default.Encode(CreateUrl(pageNumber))}\" title=\"{toolTip}\">{pageNumber}</a>";
            else
                return $"<a class=\"page-link\" title=\"{toolTip}\" onclick=\"return false\">...</a>";
        }

        enum ArrowTypes
        {
            PreviousBlock,
            Previous,
            Next,
            NextBlock
        }

        /// <summary>
        /// Only the symbol depends on arrowType; the target page and the aria label both come from
        /// the caller.
        /// </summary>
        private string CreateArrow(int pageNumber, string toolTip, ArrowTypes arrowType)
        {
            string symbol = "";

            switch (arrowType)
            {
                case ArrowTypes.PreviousBlock: { symbol = "&laquo;"; break; }
                case ArrowTypes.Previous: { symbol = "&lt;"; break; }
                case ArrowTypes.Next: { symbol = "&gt;"; break; }
                case ArrowTypes.NextBlock: { symbol = "&raquo;"; break; }

            }
            return $@"<li class=""page-item"">
                                <a class=""page-link"" href=""{HtmlEncoder.Default.Encode(CreateUrl(pageNumber))}"" aria-label=""{toolTip}"">
                                <span aria-hidden=""true"">{symbol}</span>
                                <span class=""sr-only"">Previous</span>
                                </a>
                            </li>";
        }
    }
}
