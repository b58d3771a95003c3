/*
 * Contract for filters that clear their selections, optionally refreshing the view, and that check
 * single products or whole lists.
 */
namespace evranex.com.magic.interfaces
{
    using evranex.com.magic.vm;
    using System.Collections.Generic;

    public interface IFilter
    {
        void DeselectAllFilters(bool bUpdateView);
        void FilterProduct(ProductViewModel objProduct);
        void FilterList(IEnumerable<ProductViewModel> objListToFilter);
    }
}
