/*
 * A heading and the list of advice filed under it.
 */
namespace PackageAdvicesService.Entities
{
    using System.Collections.Generic;

    public class FindAdviceResult
    {
        public string HeaderText { get; set; }
        public List<Advice> Tips { get; set; }
    }
}
