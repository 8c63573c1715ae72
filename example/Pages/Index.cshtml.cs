/*
 * Serves the example page: a fixed list of 23 people, the bound values its form controls show, and
 * the sorting and paging state of its table. GET and plain POST both run Load, which sorts the
 * list and cuts out the rows of CurrentPage. The sort handler first sets the new sort state and
 * clears model state, then runs Load the same way. Load also builds BaseUrl, which carries the
 * sort but no page number.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using SyreRa.Bootstrap;

namespace SyreRa.Example.Pages
{
    public class Person
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Age { get; set; }
    }

    public class IndexModel : PageModel
    {
        private const int PageSize = 5;

        /// <summary>
        /// The initial is 'A' + (i*7)%23 and the age is 20 + (i*13)%50; for i = 4 the age is 20 +
        /// 52 % 50 = 22, the youngest.
        /// </summary>
        private static readonly List<Person> People = Enumerable.Range(1, 23)
            .Select(i => new Person { Id = i, Name = $"{(char)('A' + (i * 7) % 23)}. O'Neil", Age = 20 + (i * 13) % 50 })
            .ToList();

        [BindProperty]
        public string Color { get; set; } = "green";
        public List<SelectListItem> Colors { get; } = new List<SelectListItem>
        {
            new SelectListItem("Red", "red"), new SelectListItem("Green", "green"), new SelectListItem("Blue", "blue")
        };

        [BindProperty]
        public string Name { get; set; } = "Ada";

        [BindProperty]
        public string Range { get; set; } = "20;80";

        [BindProperty]
        public int Tab { get; set; } = 1;

        [BindProperty(SupportsGet = true)]
        public string SortField { get; set; } = "Name";

        [BindProperty(SupportsGet = true)]
        public string SortDirection { get; set; } = "asc";

        [FromQuery(Name = "page")]
        public int CurrentPage { get; set; } = 1;

        /// <summary>
        /// Ceiling division: (23 + 5 - 1) / 5 = 5 pages, the last holding 3 rows.
        /// </summary>
        public int TotalPages => (People.Count + PageSize - 1) / PageSize;
        public List<object> Rows { get; private set; }
        public string BaseUrl { get; private set; }

        public List<TableColumn> Columns { get; } = new List<TableColumn>
        {
            new TableColumn { HeaderText = "Name", FieldName = "Name" },
            new TableColumn { HeaderText = "Age", FieldName = "Age" }
        };

        public void OnGet() => Load();

        public void OnPost() => Load();

        /// <summary>
        /// Clicking the column already sorted ascending turns it to descending; any other click
        /// sorts ascending. ModelState is cleared because inputs render the posted values kept
        /// there before the model's, which would bring the old sort back.
        /// </summary>
        public void OnPostSort([FromQuery] string newsortfield)
        {
            SortDirection = newsortfield == SortField && SortDirection == "asc" ? "desc" : "asc";
            SortField = newsortfield;
            CurrentPage = 1;
            ModelState.Clear();
            Load();
        }

        private void Load()
        {
            // Any SortField other than "Age", null included, sorts by name; any SortDirection
            // other than "asc" sorts descending.
            Func<Person, object> key = SortField == "Age" ? p => p.Age : p => p.Name;
            var sorted = SortDirection == "asc" ? People.OrderBy(key) : People.OrderByDescending(key);
            // Page numbers below 1 read as page 1, and a page past the end gives no rows; page 2
            // skips 5 rows and takes the next 5.
            Rows = sorted.Skip((Math.Max(CurrentPage, 1) - 1) * PageSize).Take(PageSize).Cast<object>().ToList();
            BaseUrl = $"{Request.Scheme}://{Request.Host}{Request.Path}?SortField={SortField}&SortDirection={SortDirection}";
        }
    }
}
