/*
 * Page size and page index, carried by the paged list requests.
 */
namespace GarteLix.MSG
{
    public class PageInfo
    {
        public int PageSize { get; set; }
        public int PageIndex { get; set; }
    }
}
